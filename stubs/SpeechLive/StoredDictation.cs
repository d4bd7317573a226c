// A stand-in for the SpeechLive cloud: a dictation uploaded to it.
using SpeechService.Common.Service.WebDriveServer;
using System;
using System.Collections.Generic;

namespace SpeechLive.StandIn
{
    /// <summary>
    /// The files' TransferId is the name of their (encrypted) blob.
    /// </summary>
    public class StoredDictation
    {
        public Guid ID { get; set; }
        public int SubscriptionId { get; set; }
        public Guid FolderId { get; set; }
        public int State { get; set; }
        public string TransJobID { get; set; }
        public WebDriveFileInfoWithDictationId DictationFile { get; set; }
        public List<WebDriveFileInfoWithHash> OtherFiles { get; set; }
        public WebDriveFileInfoWithHash Attachment { get; set; }
    }
}
