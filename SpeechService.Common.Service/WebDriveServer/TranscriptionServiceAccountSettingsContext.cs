/*
 * Data contract for an account's transcription settings: whether transcription and multi-speaker
 * transcription are enabled, and the default language code, all serialized under the SELive common
 * types namespace.
 */
using System;
using System.Runtime.Serialization;

namespace SpeechService.Common.Service.WebDriveServer
{
    /// <summary>
    /// The transcription service settings of the account.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public class TranscriptionServiceAccountSettingsContext
    {
        [DataMember]
        public bool IsTranscriptionServiceEnabled { get; set; }
        [DataMember]
        public bool IsMultiSpeakerTranscriptionEnabled { get; set; }
        [DataMember]
        public string DefaultTranscriptionServiceLanguageCode { get; set; }
    }
}
