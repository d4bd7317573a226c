using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using SpeechService.Common.Service.Common;

namespace SpeechService.Common.Service.Model.Data
{
    /// <summary>
    /// The service database. The schema comes from the SpeechService_initial script, so EF creates
    /// or migrates nothing.
    /// </summary>
    [DbConfigurationType(typeof(EntitiesConfiguration))]
    public class Entities : DbContext
    {
        static Entities()
        {
            Database.SetInitializer<Entities>(null);
        }

        public Entities(DbConnection connection) : base(connection, true)
        {
        }

        public DbSet<DICTATION> DICTATIONs { get; set; }
        public DbSet<LIVEACCOUNT> LIVEACCOUNTs { get; set; }
        public DbSet<SETTING> SETTINGs { get; set; }
        public DbSet<VERSION> VERSIONs { get; set; }

        /// <summary>
        /// Takes the dictation ready for receiving that was queued first and whose receive was not
        /// yet started, or last started before timedOutBeforeUtc: its receive attempt time is set
        /// and saved at once, so the next call does not hand it out again. Gives no or one dictation.
        /// </summary>
        public IEnumerable<DICTATION> GetFirstNotYetStartedOrTimedOutDownloadJob(DateTime timedOutBeforeUtc)
        {
            int readyForReceiving = (int)SpeechServiceQueueState.ReadyForReceiving;
            DICTATION job = DICTATIONs
                .Where(d => d.LocalQueueState == readyForReceiving && (d.ReceiveLastAttemptUtc == null || d.ReceiveLastAttemptUtc < timedOutBeforeUtc))
                .OrderBy(d => d.QueuedAtUtc)
                .FirstOrDefault();
            if (job == null)
            {
                return new DICTATION[0];
            }

            job.ReceiveLastAttemptLocalTime = DateTime.Now;
            job.ReceiveLastAttemptUtc = DateTime.UtcNow;
            SaveChanges();
            return new[] { job };
        }
    }
}
