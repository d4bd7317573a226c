/*
 * All logger instances and the static LogError overloads go through Write, which formats one line
 * and appends it to a single file under a process-wide lock. Static field initializers read the
 * level and the path once from app settings, before first use. Instances differ only in the module
 * name printed on each line. Debug, Info and the other methods write whatever the level is; only
 * the Is...Enabled properties reflect the setting.
 */
using System;
using System.Configuration;
using System.IO;

namespace Zentevik.GALNENIA.SpeechExec.Internal.Logging
{
    /// <summary>
    /// Writes log lines to one text file per process. The app setting "SpeechService.LogFile" names the
    /// file (default SpeechService.log in the application base folder); "SpeechService.LogLevel" is
    /// Off, Error, Warn, Info (default) or Debug.
    /// </summary>
    public class Logger : ILog
    {
        /// <summary>
        /// Ordered by verbosity, so comparing with &gt;= gives the enabled levels: Info enables
        /// Info, Warn and Error but not Debug.
        /// </summary>
        private enum Level { Off, Error, Warn, Info, Debug }

        private static readonly object _fileLock = new object();
        /// <summary>
        /// Static initializers run in textual order, _level before _filePath, and both stay fixed
        /// for the life of the process.
        /// </summary>
        private static readonly Level _level = ReadLevel();
        private static readonly string _filePath = ReadFilePath();

        private readonly string _moduleName;

        private Logger(string moduleName)
        {
            _moduleName = moduleName;
        }

        public static ILog GetLogger(string moduleName)
        {
            return new Logger(moduleName);
        }

        public static void LogError(string message)
        {
            // Static calls are logged under the module name "(shared)".
            Write("(shared)", "ERROR", message);
        }

        public static void LogError(Exception exception)
        {
            Write("(shared)", "ERROR", ExceptionManagement.ExceptionManager.ExceptionString(exception));
        }

        public bool IsDebugEnabled => _level >= Level.Debug;
        public bool IsInfoEnabled => _level >= Level.Info;
        public bool IsWarnEnabled => _level >= Level.Warn;
        public bool IsErrorEnabled => _level >= Level.Error;
        /// <summary>
        /// The usage log follows the Info level.
        /// </summary>
        public bool IsUsageLogEnabled => _level >= Level.Info;

        public void Debug(string message) { Write(_moduleName, "DEBUG", message); }
        public void Info(string message) { Write(_moduleName, "INFO", message); }
        public void Warn(string message) { Write(_moduleName, "WARN", message); }
        public void Error(string message) { Write(_moduleName, "ERROR", message); }
        public void Fatal(string message) { Write(_moduleName, "FATAL", message); }
        public void UsageLog(string message) { Write(_moduleName, "USAGE", message); }

        private static void Write(string module, string level, string message)
        {
            // Each line holds the local time to the millisecond, the managed thread id in
            // brackets, the level, the module, a colon and the message.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, module, message, Environment.NewLine);
            try
            {
                // The lock orders writes only among threads of this process; other processes
                // appending to the same file are not coordinated.
                lock (_fileLock)
                {
                    File.AppendAllText(_filePath, line);
                }
            }
            catch
            {
                // A log that cannot be written must not break the caller.
            }
        }

        private static Level ReadLevel()
        {
            Level level;
            // Parsing ignores case, so "debug" gives Debug; a missing, empty or unknown value
            // falls back to Info.
            return Enum.TryParse(ReadSetting("SpeechService.LogLevel"), true, out level) ? level : Level.Info;
        }

        private static string ReadFilePath()
        {
            string path = ReadSetting("SpeechService.LogFile");
            if (string.IsNullOrEmpty(path))
            {
                path = "SpeechService.log";
            }
            // Environment variables are expanded first; Path.Combine keeps a rooted setting as it
            // is and puts a relative one under the base folder.
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(path));
            try
            {
                // If the folder cannot be created, nothing is reported here; later appends then
                // throw, and Write swallows those errors.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            catch
            {
            }
            return path;
        }

        private static string ReadSetting(string key)
        {
            try
            {
                // A broken configuration file makes AppSettings throw, and that is treated as a
                // missing setting.
                return ConfigurationManager.AppSettings[key];
            }
            catch
            {
                return null;
            }
        }
    }
}
