using System.IO;
using Zentevik.GALNENIA.SpeechExec;

namespace SEEConfigServiceForIIS.Helpers
{
    /// <summary>
    /// File system checks on the SpeechExec Enterprise root folder.
    /// </summary>
    public class DirectoryHelper
    {
        /// <summary>
        /// True when the file exists and can be seen by the service; access errors count as missing.
        /// </summary>
        public bool CommonFastFileExists(string fileSpec)
        {
            Trace.LogEnter(nameof(DirectoryHelper), nameof(CommonFastFileExists), "{0}", fileSpec);

            try
            {
                return !string.IsNullOrEmpty(fileSpec) && new FileInfo(fileSpec).Exists;
            }
            catch (System.Exception ex)
            {
                Trace.LogError(ex);
                return false;
            }
        }
    }
}
