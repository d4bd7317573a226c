namespace SpeechService.Common.Settings
{
    /// <summary>
    /// A new SpeechExec Enterprise root folder and the name of the file that identifies it.
    /// </summary>
    public class SEERootSettings
    {
        public string SEERootPath { get; set; }
        public string IdentificationFileName { get; set; }
    }
}
