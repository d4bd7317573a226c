namespace Zentevik.GALNENIA.SpeechExec.Internal
{
    /// <summary>
    /// Display scaling, for the startup block of the log.
    /// </summary>
    public static class DpiHelper
    {
        /// <summary>
        /// The services run without a desktop, so the scale is the system default of 96 DPI (1.0).
        /// </summary>
        public static float GetScaleFactor(bool perMonitor)
        {
            return 1.0f;
        }
    }
}
