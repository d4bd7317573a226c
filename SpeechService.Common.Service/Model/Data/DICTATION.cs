/*
 * An EF entity for one queued dictation: its account link, local file, queue state, and the
 * counters and timestamps of upload and receive attempts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SpeechService.Common.Service.Model.Data
{
    /// <summary>
    /// A queued dictation (table DICTATION); LocalQueueState holds a SpeechServiceQueueState.
    /// </summary>
    [Table("DICTATION")]
    public class DICTATION : IWorkerObject
    {
        /// <summary>
        /// With DatabaseGeneratedOption.None the database creates no key, so the caller must set a
        /// unique Guid before inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid LiveDictationID { get; set; }
        public Guid LivePseudoHierarchy { get; set; }
        public int? LiveAccountID { get; set; }
        public string LiveTSJobID { get; set; }
        public string LocalFullFileSpec { get; set; }
        public string LocalXmlFileHashInBase64 { get; set; }
        public string LocalQueuedByUserName { get; set; }
        /// <summary>
        /// Stored as an int, so the column holds the numeric value of the queue state.
        /// </summary>
        public int LocalQueueState { get; set; }
        public DateTime QueuedAtLocalTime { get; set; }
        public DateTime QueuedAtUtc { get; set; }
        public DateTime? LastChangedLocalTime { get; set; }
        public DateTime? LastChangedUtc { get; set; }
        /// <summary>
        /// Each attempt time is kept twice, as local time and as UTC.
        /// </summary>
        public int UploadAttemptCounter { get; set; }
        public DateTime? UploadLastAttemptLocalTime { get; set; }
        public DateTime? UploadLastAttemptUtc { get; set; }
        public int ReceiveAttemptCounter { get; set; }
        public DateTime? ReceiveLastAttemptLocalTime { get; set; }
        public DateTime? ReceiveLastAttemptUtc { get; set; }
    }
}
