using System;
using System.IO;
using System.Linq;

namespace Zentevik.GALNENIA.SpeechExec.Internal
{
    /// <summary>
    /// Readable name of the operating system, for the startup block of the log.
    /// </summary>
    public static class OSFriendlyNameHelper
    {
        public static string FriendlyName
        {
            get
            {
                try
                {
                    // Linux names its distribution in /etc/os-release (PRETTY_NAME="...").
                    if (File.Exists("/etc/os-release"))
                    {
                        string line = File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
                        if (line != null)
                        {
                            return line.Substring("PRETTY_NAME=".Length).Trim('"');
                        }
                    }
                }
                catch
                {
                }
                return Environment.OSVersion.VersionString;
            }
        }
    }
}
