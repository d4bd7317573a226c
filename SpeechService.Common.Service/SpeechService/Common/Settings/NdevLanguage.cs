namespace SpeechService.Common.Settings
{
    /// <summary>
    /// A speech recognition language and whether the service allows it.
    /// </summary>
    public class NdevLanguage
    {
        public string LanguageCode { get; set; }
        public bool IsAllowed { get; set; }
    }
}
