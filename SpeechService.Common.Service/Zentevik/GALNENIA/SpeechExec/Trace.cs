/*
 * Routes this library's diagnostic output into one module logger named after its own assembly. The
 * static constructor obtains that logger and builds a startup banner describing the entry
 * assembly, OS, machine, user and DPI scaling. The logging methods check that the logger exists
 * and that their level is enabled. Before writing, they call innerLogStartupInfo, which uses the
 * shared StartupTimeLogFlag to write the banner once, ahead of the first message. Error methods
 * fall back to the static Logger.LogError when the module logger is absent or Error output is off,
 * and exceptions are rendered through ExceptionManager.ExceptionString.
 */
using Zentevik.GALNENIA.SpeechExec.Internal;
using Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;
using Zentevik.GALNENIA.SpeechExec.Internal.SELogging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zentevik.GALNENIA.SpeechExec
{
    [ExcludeFromCodeCoverage]
    internal class Trace
    {
        // the following work arround is required because when the shared DLLs are
        // signed under 64 bit builds, 32 bit code is unable to load the Sharpdevelop
        // logger code within the shared DLL.
        // therefore, this class can be inheritted or included in the proper context
        // to redirect logging into the proper logging container. That could be a
        // aplication class (executable) or another library.
        // ====

        // Logger for the current module.
        private static ILog ModuleLogger = null;
        /// <summary>
        /// Startup banner text; it keeps its initial value if building it in the static constructor
        /// throws, and that value is what innerLogStartupInfo then writes.
        /// </summary>
        private static string m_sStartupInfo = "";

        /// <summary>
        /// Static constructor
        /// </summary>
        static Trace()
        {
            // Initialize logging
            ModuleLogger = Logger.GetLogger(typeof(Trace).Assembly.GetName().Name);

            // Load information regarding assemblies, OS, workstation, user, etc.
            try
            {
                // The logger is assigned before this try, so a failure while gathering banner
                // details is swallowed by the empty catch and logging still works, only without
                // the banner text.
                Assembly asm = Assembly.GetEntryAssembly();
                // GetEntryAssembly returns null when there is no managed entry point, so the
                // executing assembly, this library's own, is described instead.
                if (asm == null)
                {
                    // Unit testing, for example.
                    asm = System.Reflection.Assembly.GetExecutingAssembly();
                }

                if (asm != null)
                {
                    AssemblyName an = asm.GetName();
                    // Example: a scale factor of 1.25 becomes (int)(1.25 * 100) = 125 and prints
                    // as "DPI scaling   : 125%"; the cast truncates, so 1.257 also gives 125.
                    m_sStartupInfo =
                        Environment.NewLine +
                            "*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-"
                            + Environment.NewLine
                            + "Entry assembly: " + an.Name
                            + Environment.NewLine
                            + "File version  : " + an.Version.ToString()
                            + string.Format("{0}OS            : {1}, {2}", Environment.NewLine, Environment.OSVersion, OSFriendlyNameHelper.FriendlyName)
                            + GetSensitiveInformation()
                            + string.Format("{0}DPI scaling   : {1}%", Environment.NewLine, (int)(DpiHelper.GetScaleFactor(false) * 100))
                            + Environment.NewLine +
                            "*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-\n";
                }
            }
            catch
            {
            }
        }

        private static string GetSensitiveInformation()
        {
            return Environment.NewLine + "Workstation   : " + Environment.MachineName
                            + Environment.NewLine + "User name     : " + Environment.UserDomainName + @"\" + Environment.UserName;
        }

        #region Logging used from different parts of TRS_Backend

        /// <summary>
        /// Logs the specified informational message
        /// </summary>
        /// <param name="message">Message to log</param>
        internal static void Log(string message)
        {
            // Checking IsInfoEnabled first means neither the banner nor the message is produced
            // while Info output is off.
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
            {
                innerLogStartupInfo();
                innerLogInfo(message);
            }
        }


        /// <summary>
        /// CallerMemberName fills functionName at compile time; a call from Upload with "done" logs
        /// "Upload - done".
        /// </summary>
        internal static void LogC(string message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
            {
                innerLogStartupInfo();
                innerLogInfo(functionName + " - " + message);
            }
        }

        /// <summary>
        /// Writes "&lt;caller&gt; - BEGIN" at Info level, pairing with LogCEnd to bracket a method
        /// in the log.
        /// </summary>
        internal static void LogCBegin([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
            {
                innerLogStartupInfo();
                innerLogInfo(functionName + " - BEGIN");
            }
        }

        internal static void LogCEnd([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
            {
                innerLogStartupInfo();
                innerLogInfo(functionName + " - END");
            }
        }

        /// <summary>
        /// Any T is rendered by string interpolation, so null prints as nothing; a call from
        /// GetCount with 5 logs "GetCount return value: 5".
        /// </summary>
        internal static void LogCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
            {
                innerLogStartupInfo();
                innerLogInfo($"{functionName} return value: {message}");
            }
        }

        /// <summary>
        /// Same text as LogCWithReturnValuePrefix, but gated on and written at Debug level.
        /// </summary>
        internal static void LogDebugCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();
                innerLogDebug($"{functionName} return value: {message}");
            }
        }

        private static void innerLogStartupInfo()
        {
            // The flag lives outside this class and is set before the write, so the banner is
            // attempted at most once even if the write throws.
            if (StartupTimeLogFlag.AssemblyInfoHasBeenLogged)
            {
                return;
            }
            StartupTimeLogFlag.AssemblyInfoHasBeenLogged = true;
            if (ModuleLogger != null)
            {
                // The banner goes through Fatal, whatever level the triggering message uses.
                ModuleLogger.Fatal(m_sStartupInfo);
            }
        }

        private static void innerLogInfo(String message)
        {
            if (ModuleLogger != null)
            {
                ModuleLogger.Info(message);
            }
        }

        private static void innerLogDebug(String message)
        {
            if (ModuleLogger != null)
            {
                ModuleLogger.Debug(message);
            }
        }

        /// <summary>
        /// Logs a usage message
        /// </summary>
        /// <param name="message">Message to log</param>
        internal static void LogUsage(string message)
        {
            // Usage messages have their own switch, IsUsageLogEnabled, independent of the Info
            // level.
            if (ModuleLogger != null
                && ModuleLogger.IsUsageLogEnabled)
            {
                innerLogStartupInfo();
                ModuleLogger.UsageLog(message);
            }
        }

        /// <summary>
        /// Reports only the Info level; Debug, Warn and Error gating is checked separately by the
        /// methods that use them.
        /// </summary>
        internal static bool IsLogEnabled()
        {
            if (ModuleLogger != null
                && ModuleLogger.IsInfoEnabled)
                return true;
            return false;
        }

        /// <summary>
        /// Logs the specified warning message
        /// </summary>
        /// <param name="message">Message to log</param>
        internal static void LogWarning(string message)
        {
            // Unlike the other writers, this one does not call innerLogStartupInfo, so a warning
            // written first appears without the banner before it.
            if (ModuleLogger != null
                && ModuleLogger.IsWarnEnabled)
            {
                ModuleLogger.Warn(message);
            }
        }

        internal static void LogErrorC(Exception exception, [CallerMemberName] string functionName = "")
        {
            // With a null exception, the placeholder text is logged and no exception details
            // follow.
            LogErrorC(exception?.Message ?? "<no error message provided>", exception, functionName);
        }

        internal static void LogErrorC(string message, Exception exception = null, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();

                // The caller-prefixed message comes first, and the formatted exception, when
                // given, follows as a second Error entry.
                ModuleLogger.Error(functionName + " - " + message);
                if (exception != null)
                    ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
            }
            else
            {
                // Fallback path: only the bare message reaches Logger.LogError, and the function
                // name and exception are not passed on.
                Logger.LogError(message);
            }
        }

        /// <summary>
        /// Logs the specified error message
        /// </summary>
        /// <param name="message">Message to log</param>
        internal static void LogError(string message, Exception exception = null)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();

                ModuleLogger.Error(message);
                if (exception != null)
                    ModuleLogger.Error(ExceptionManager.ExceptionString(exception));
            }
            else
            {
                // Same fallback as LogErrorC: only the message is forwarded, not the exception.
                Logger.LogError(message);
            }
        }

        /// <summary>
        /// Is Error logging enable
        /// </summary>
        internal static bool IsLogErrorEnabled()
        {
            // Lets callers skip building error text when Error output is off.
            if (ModuleLogger != null
                && ModuleLogger.IsErrorEnabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs the specified exception
        /// </summary>
        /// <param name="ex">Exception to log</param>
        internal static void LogError(Exception ex)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();

                ModuleLogger.Error(ExceptionManager.ExceptionString(ex));
            }
            else
            {
                // Here the fallback receives the exception itself rather than a message.
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Logs that a function has been entered
        /// </summary>
        /// <param name="ClassName">The class name</param>
        /// <param name="functionName">The function</param>
        internal static void LogEnter(string ClassName, string functionName, string argumentFormat, params object[] args)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();
                string messageText = "";

                try
                {
                    // A null format counts as empty. A mismatch such as "{0},{1}" with one
                    // argument throws FormatException, which is printed to the console and leaves
                    // the text empty, giving "Class.Func()".
                    messageText = String.Format(argumentFormat ?? "", args);
                }
                catch (Exception e)
                {
                    // Happens if some of the passed parameters cannot be logged - ie. throws an exception during logging.
                    System.Console.WriteLine(e.ToString());
                }

                try
                {
                    // Errors raised by the logger itself are swallowed, so entry tracing cannot
                    // break the traced method.
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + messageText + ")");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The caller supplies the parameter text as-is; with ClassName left at its default the
        /// entry reads ".Func(...)", because the dot is always added.
        /// </summary>
        internal static void LogEnterC(string loggedParameterInfo = "", string ClassName = "", [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();

                try
                {
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + loggedParameterInfo + ")");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Logs that a function has been entered
        /// </summary>
        /// <param name="ClassName">The class name</param>
        /// <param name="functionName">The function</param>
        internal static void LogEnter(string ClassName, string functionName)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();

                // Not wrapped in try/catch, unlike the formatted overload, so an exception from
                // the logger reaches the caller.
                ModuleLogger.Debug(ClassName + "." + functionName + "()");
            }
        }

        /// <summary>
        /// Logs that a function has been completed
        /// </summary>
        /// <param name="ClassName">The class name</param>
        /// <param name="functionName">The function</param>
        internal static void LogReturn(string ClassName, string functionName, string argumentFormat = null, params object[] args)
        {
            // Just log that this function is exiting
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();

                try
                {
                    string messageText = "";
                    try
                    {
                        // With argumentFormat left null the entry is "Class.Func()"; format errors
                        // are handled as in LogEnter.
                        messageText = String.Format(argumentFormat ?? "", args);
                    }
                    catch (Exception e)
                    {
                        // Happens if some of the passed parameters cannot be logged - ie. throws an exception during logging.
                        System.Console.WriteLine(e.ToString());
                    }
                    ModuleLogger.Debug(ClassName + "." + functionName + "(" + messageText + ")");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Logs debug string
        /// </summary>
        /// <param name="format">Formatted string to log</param>
        /// <param name="args">Arguments</param>
        internal static void LogDebug(string format, params object[] args)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();
                // Without arguments the text is logged verbatim, so braces such as "{x}" are not
                // parsed as format items.
                if (args.Length == 0)
                {
                    ModuleLogger.Debug(format);
                }
                else
                {
                    ModuleLogger.Debug(String.Format(format, args));
                }
            }
        }

        internal static void LogDebug(Exception ex)
        {
            if (ModuleLogger != null
                && ModuleLogger.IsDebugEnabled)
            {
                innerLogStartupInfo();
                // Writes the full exception rendering at Debug level, after the banner.
                ModuleLogger.Debug(ExceptionManager.ExceptionString(ex));
            }
        }

        #endregion // Logging used from different parts of TRS_Backend

        #region Publish exception used from different parts of TRS_Backend

        internal static void PublishException(Exception exception)
        {
            // Hands the exception to ExceptionManager.Publish directly, without any level check or
            // startup banner.
            ExceptionManager.Publish(exception);
        }

        #endregion // Publish exception used from different parts of TRS_Backend
    }
}
