using System;
using System.Linq;
using SpeechService.Common.Service.Model.Data;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.DataAccess.Repositories
{
    /// <summary>
    /// Reads and changes DICTATION rows in the given context; nothing is stored before SaveChanges.
    /// </summary>
    public class DictationRepository
    {
        private readonly Entities _context;

        public DictationRepository(Entities context)
        {
            _context = context;
        }

        public DICTATION GetDictation(Guid liveDictationID)
        {
            Trace.LogEnter(nameof(DictationRepository), nameof(GetDictation));
            return _context.DICTATIONs.SingleOrDefault(d => d.LiveDictationID == liveDictationID);
        }

        /// <summary>
        /// Reads the row again from the database for an update. SQLite has no row locks: the
        /// database is locked for writing only while SaveChanges runs.
        /// </summary>
        public DICTATION GetAndLockDictation(Guid liveDictationID)
        {
            Trace.LogEnter(nameof(DictationRepository), nameof(GetAndLockDictation));
            DICTATION dictation = GetDictation(liveDictationID);
            if (dictation != null)
            {
                _context.Entry(dictation).Reload();
            }
            return dictation;
        }

        public DICTATION GetFirstDictation()
        {
            Trace.LogEnter(nameof(DictationRepository), nameof(GetFirstDictation));
            return _context.DICTATIONs.FirstOrDefault();
        }

        public void InsertDictation(DICTATION dictation)
        {
            Trace.LogEnter(nameof(DictationRepository), nameof(InsertDictation));
            _context.DICTATIONs.Add(dictation);
        }

        public void DeleteDictation(DICTATION dictation)
        {
            Trace.LogEnter(nameof(DictationRepository), nameof(DeleteDictation));
            _context.DICTATIONs.Remove(dictation);
        }

        public void SaveChanges()
        {
            _context.SaveChanges();
        }
    }
}
