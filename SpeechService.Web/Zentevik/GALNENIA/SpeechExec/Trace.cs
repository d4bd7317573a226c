/*
 * Writes this module's log lines through one module logger, named after the assembly that holds
 * this class. Each public method first checks that the logger exists and that its level is on, and
 * only then does any formatting. The first call that passes its level check also writes a startup
 * banner once at Fatal level. The static constructor builds that banner, and a flag in
 * Internal.SELogging.StartupTimeLogFlag records that it has been written. Calls that end with C
 * take the calling member's name through CallerMemberName, so callers leave that argument out.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

// Trace is needed in SpeechService modules

namespace Zentevik.GALNENIA.SpeechExec
{
    /// <summary>
    /// Every member is static, so the one logger and the startup banner are shared by all callers
    /// in this assembly.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class Trace
    {
        /// <summary>
        /// This stays null only if GetLogger returns null, and in that case every level check makes
        /// the method return or fall back.
        /// </summary>
        private static Internal.Logging.ILog ModuleLogger = null;
        /// <summary>
        /// This starts empty, so if building the banner throws, the one-time banner write logs an
        /// empty string.
        /// </summary>
        private static string m_sStartupInfo = "";

        #region CLASS_CONSTRUCTORS


        static Trace()
        {
            // The logger is fetched outside the try, so a failure here is not swallowed by the
            // catch below.
            ModuleLogger = Internal.Logging.Logger.GetLogger(typeof(Trace).Assembly.GetName().Name);
            try
            {
                // GetEntryAssembly can return null when the code is hosted, for example under
                // ASP.NET, so the executing assembly is used instead.
                var lib = System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly();

                if (lib != null)
                {

                    var name = lib.GetName();
                    // The DPI line scales the factor to a percentage, so a factor of 1.25 becomes
                    // (int)125f, shown as 125%.
                    m_sStartupInfo =
                        $"{System.Environment.NewLine}*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-" +
                        $"{System.Environment.NewLine}Entry assembly: " +
                        $"{name.Name}" +
                        $"{System.Environment.NewLine}File version  : " +
                        $"{name.Version.ToString()}" +
                        $"{System.Environment.NewLine}OS            : {System.Environment.OSVersion}, {Internal.OSFriendlyNameHelper.FriendlyName}" +
                        GetSensitiveInformation() +
                        $"{System.Environment.NewLine}DPI scaling   : {((int)(Internal.DpiHelper.GetScaleFactor(false) * 100f))}%" +
                        $"{System.Environment.NewLine}*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-*-{System.Environment.NewLine}\n";
                }
            }
            catch (System.Exception)
            {
                // This is an executing environment snapshot, so any exception here
                // should not impact anything else than startup logging statistics.
                // Therefore it is safe to suppress this exception and let the system continue its run.
            }
        }

        private static string GetSensitiveInformation()
        {
            return $"{System.Environment.NewLine}Workstation   : {System.Environment.MachineName}" +
                         $"{System.Environment.NewLine}User name     : {System.Environment.UserDomainName}\\{System.Environment.UserName}";
        }

        #endregion
        #region CLASS_METHODS




        internal static void Log(string message)
        {
            if (ModuleLogger == null || !ModuleLogger.IsInfoEnabled)
                return;
            // The banner is written before the message, so it always comes ahead of the first
            // gated log line.
            innerLogStartupInfo();
            innerLogInfo(message);
        }

        internal static void LogC(string message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null || !ModuleLogger.IsInfoEnabled)
                return;
            innerLogStartupInfo();
            innerLogInfo(functionName + " - " + message);

        }

        internal static void LogCBegin([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null || !ModuleLogger.IsInfoEnabled)
                return;
            innerLogStartupInfo();
            innerLogInfo(functionName + " - " + "BEGIN");
        }

        internal static void LogCEnd([CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null || !ModuleLogger.IsInfoEnabled)
                return;
            innerLogStartupInfo();
            innerLogInfo(functionName + " - " + "END");
        }

        /// <summary>
        /// The value is joined by string concatenation, so a method Load returning 5 logs "Load
        /// return value: 5", and a null value leaves nothing after the colon.
        /// </summary>
        internal static void LogCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null || !ModuleLogger.IsInfoEnabled)
                return;
            innerLogStartupInfo();
            innerLogInfo(functionName + " return value: " + message);
        }


        internal static void LogDebugCWithReturnValuePrefix<T>(T message, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null || !ModuleLogger.IsDebugEnabled)
                return;
            innerLogStartupInfo();
            innerLogDebug(functionName + " return value: " + message);
        }

        /// <summary>
        /// The flag is read and then set in two separate steps, and only the first caller that sees
        /// it false writes the banner.
        /// </summary>
        private static void innerLogStartupInfo()
        {
            // ignore if we already have logged startup info
            if (Internal.SELogging.StartupTimeLogFlag.AssemblyInfoHasBeenLogged) return;

            // flag startup info printed to log
            Internal.SELogging.StartupTimeLogFlag.AssemblyInfoHasBeenLogged = true;
            ModuleLogger?.Fatal(m_sStartupInfo);
        }

        private static void innerLogInfo(string message)
        {
            ModuleLogger?.Info(message);
        }

        private static void innerLogDebug(string message)
        {
            ModuleLogger?.Debug(message);
        }


        /// <summary>
        /// This is gated by IsUsageLogEnabled rather than by the Info level, so usage lines can
        /// appear while Info is off.
        /// </summary>
        internal static void LogUsage(string message)
        {
            if (ModuleLogger == null || !ModuleLogger.IsUsageLogEnabled)
                return;

            innerLogStartupInfo();
            ModuleLogger.UsageLog(message);
        }


        /// <summary>
        /// Reports only the Info level; IsLogErrorEnabled reports the Error level.
        /// </summary>
        internal static bool IsLogEnabled()
        {
            return ModuleLogger == null ? false : ModuleLogger.IsInfoEnabled;
        }

        /// <summary>
        /// Unlike the other writers, this one never triggers the startup banner.
        /// </summary>
        internal static void LogWarning(string message)
        {
            if (ModuleLogger == null || !ModuleLogger.IsWarnEnabled)
                return;
            ModuleLogger.Warn(message);
        }

        /// <summary>
        /// A null exception is logged as the placeholder text with no exception details. The
        /// caller's name is passed through explicitly, because the overload would otherwise record
        /// this method's name.
        /// </summary>
        internal static void LogErrorC (Exception exception, [CallerMemberName] string functionName = "")
        {
            string message = exception?.Message ?? "<no error message provided>";
            LogErrorC(message, exception, functionName);
        }

        /// <summary>
        /// When the module logger is null or Error is off, only the message goes to the shared
        /// Logger.LogError. In that case the exception and the function name are not written.
        /// </summary>
        internal static void LogErrorC (string message, Exception exception = null, [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger != null && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();
                ModuleLogger.Error($"{functionName} - {message}");
                if (exception != null)
                    ModuleLogger.Error(Internal.ExceptionManagement.ExceptionManager.ExceptionString(exception));
            }
            else
                Internal.Logging.Logger.LogError(message);
        }


        /// <summary>
        /// This matches LogErrorC but adds no caller-name prefix to the message.
        /// </summary>
        internal static void LogError(string message, Exception exception = null)
        {
            if (ModuleLogger != null && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();
                ModuleLogger.Error(message);
                if (exception != null)
                    ModuleLogger.Error(Internal.ExceptionManagement.ExceptionManager.ExceptionString(exception));
            }
            else
                Internal.Logging.Logger.LogError(message);
        }

        internal static bool IsLogErrorEnabled()
        {
            return ModuleLogger == null ? false : ModuleLogger.IsErrorEnabled;
        }

        /// <summary>
        /// The fallback passes the exception itself to Logger.LogError, while the string overloads
        /// pass only the message.
        /// </summary>
        internal static void LogError(Exception ex)
        {
            if (ModuleLogger != null && ModuleLogger.IsErrorEnabled)
            {
                innerLogStartupInfo();
                ModuleLogger.Error(Internal.ExceptionManagement.ExceptionManager.ExceptionString(ex));
            }
            else
                Internal.Logging.Logger.LogError(ex);
        }

        /// <summary>
        /// If String.Format throws, for example with "{0},{1}" and only one argument, the error
        /// goes to the console and the line is logged with empty parentheses, such as "Cls.Fn()".
        /// </summary>
        internal static void LogEnter(string ClassName, string functionName, string argumentFormat, params Object[] args)
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();

            var sMsg = "";
            try
            {
                sMsg = String.Format(argumentFormat ?? "", args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // if something goes wrong when formatting strings, we do not fix it
            }
            try
            {
                ModuleLogger.Debug(ClassName + "." + functionName + "(" + sMsg + ")");
            }
            catch
            {
                // if cannot even write the trace, there is nothing we can do anyway
            }
        }
        /// <summary>
        /// The class name defaults to empty, so a call without it logs ".Caller(info)".
        /// </summary>
        internal static void LogEnterC(string loggedParameterInfo = "", string ClassName = "", [CallerMemberName] string functionName = "")
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();
            try
            {
                ModuleLogger.Debug($"{ClassName}.{functionName}({loggedParameterInfo})");
            }
            catch
            {
                // if something goes wrong with writing the Trace, we can do nothing about it here anyway
            }
        }
        /// <summary>
        /// This has no try block, so an exception from Debug reaches the caller.
        /// </summary>
        internal static void LogEnter(String ClassName, String functionName)
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();
            ModuleLogger.Debug(ClassName + "." + functionName + "()");
        }

        /// <summary>
        /// The format defaults to null, and null is treated as empty. Both the formatting and the
        /// write are wrapped, so this method never throws from logging.
        /// </summary>
        internal static void LogReturn(string ClassName, string functionName, string argumentFormat = null, params Object[] args)
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();

            try
            {
                var sMsg = "";
                try
                {
                    sMsg = String.Format(argumentFormat ?? "", args);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // if something goes wrong when formatting strings, we do not fix it
                }

                ModuleLogger.Debug(ClassName + "." + functionName + "(" + sMsg + ")");
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no arguments the text is logged as it is, so braces such as "{x}" are not parsed as
        /// format items.
        /// </summary>
        internal static void LogDebug(string format, params object[] args)
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();
            if (args.Length > 0)
                ModuleLogger.Debug(string.Format(format, args));
            else
                ModuleLogger.Debug(format);
        }

        /// <summary>
        /// Writes the text from ExceptionManager.ExceptionString at Debug level.
        /// </summary>
        internal static void LogDebug(Exception ex)
        {
            if (ModuleLogger == null) return;
            if (!ModuleLogger.IsDebugEnabled) return;
            innerLogStartupInfo();
            ModuleLogger.Debug(Internal.ExceptionManagement.ExceptionManager.ExceptionString(ex));
        }

        /// <summary>
        /// This runs no logger or level check, so the exception is published whatever the log
        /// configuration is.
        /// </summary>
        internal static void PublishException(Exception exception)
        {
            // Publish the error to the DataCollector.
            Internal.ExceptionManagement.ExceptionManager.Publish(exception);
        }

        #endregion //CLASS_METHODS
    }
}
