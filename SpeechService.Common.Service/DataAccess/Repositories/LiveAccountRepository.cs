/*
 * Wraps the LIVEACCOUNTs set of an Entities context. Lookups and inserts act on that context, and
 * the caller calls SaveChanges to write pending inserts.
 */
using System.Linq;
using SpeechService.Common.Service.Model.Data;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.DataAccess.Repositories
{
    /// <summary>
    /// Reads and adds LIVEACCOUNT rows in the given context; nothing is stored before SaveChanges.
    /// </summary>
    public class LiveAccountRepository
    {
        private readonly Entities _context;

        public LiveAccountRepository(Entities context)
        {
            _context = context;
        }

        public LIVEACCOUNT GetAccount(int liveAccountID)
        {
            Trace.LogEnter(nameof(LiveAccountRepository), nameof(GetAccount));
            // SingleOrDefault gives null when no row has the ID and throws if more than one does.
            return _context.LIVEACCOUNTs.SingleOrDefault(a => a.LiveAccountID == liveAccountID);
        }

        public void InsertAccount(LIVEACCOUNT account)
        {
            Trace.LogEnter(nameof(LiveAccountRepository), nameof(InsertAccount));
            // Add only marks the entity for insertion; it reaches the database at SaveChanges.
            _context.LIVEACCOUNTs.Add(account);
        }

        public void SaveChanges()
        {
            _context.SaveChanges();
        }
    }
}
