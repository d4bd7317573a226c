/*
 * Builds the temporary root path by joining the running account's user profile folder with a fixed
 * subfolder name; nothing is checked or created on disk.
 */
using System;
using System.IO;

namespace SpeechService.SpeechLiveServiceConnector.Helpers
{
    public class DictationFileNameHelper
    {
        public string GetSpeechServiceTempRootPath()
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(DictationFileNameHelper), nameof(GetSpeechServiceTempRootPath));

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"SEE_ESS");
        }
    }
}
