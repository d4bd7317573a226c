using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SpeechService.Common.Service.Model.Data
{
    /// <summary>
    /// A connected SpeechLive account with its encrypted login (table LIVEACCOUNT); a ValidUntil in
    /// the past means disconnected.
    /// </summary>
    [Table("LIVEACCOUNT")]
    public class LIVEACCOUNT
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int LiveAccountID { get; set; }
        public string LiveAccountUserEmailEnc { get; set; }
        public string LiveAccountUserPwdEnc { get; set; }
        public DateTime CreatedOnDateTimeUtc { get; set; }
        public DateTime? ValidUntilDateTimeUtc { get; set; }
        public DateTime? LastModifiedOnDateTimeUtc { get; set; }
    }
}
