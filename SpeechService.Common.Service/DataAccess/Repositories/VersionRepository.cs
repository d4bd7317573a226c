using System.Linq;
using SpeechService.Common.Service.Model.Data;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.DataAccess.Repositories
{
    public class VersionRepository
    {
        private readonly Entities _context;

        public VersionRepository(Entities context)
        {
            _context = context;
        }

        /// <summary>
        /// The version the database schema has, or null when the VERSION table is empty.
        /// </summary>
        public string GetDbVersion()
        {
            Trace.LogEnter(nameof(VersionRepository), nameof(GetDbVersion));
            return _context.VERSIONs.Select(v => v.DbVersion).FirstOrDefault();
        }
    }
}
