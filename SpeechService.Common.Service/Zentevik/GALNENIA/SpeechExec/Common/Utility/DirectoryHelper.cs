using System;
using System.IO;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// File and folder helpers for dictation paths.
    /// </summary>
    public static class DirectoryHelper
    {
        public static bool CommonFastFileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool directoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void createDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public static void deleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }

        /// <summary>
        /// The path without its last extension ("a.dss.xml" gives "a.dss").
        /// </summary>
        public static string getFullFileNameWithoutExtension(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>
        /// True for a UNC path (\\server\share\...) or, where the machine has no UNC paths, an absolute path.
        /// </summary>
        public static bool validateUNCPath(string path)
        {
            Uri uri;
            if (path.StartsWith(@"\\") && Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsUnc)
            {
                return true;
            }
            return Path.DirectorySeparatorChar == '/' && Path.IsPathRooted(path) && path.StartsWith("/");
        }
    }
}
