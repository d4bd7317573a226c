/*
 * Reads a named entry from the application's appSettings configuration and parses it as an
 * integer, falling back to a caller-supplied default whenever that is not possible.
 */
using System.Configuration;

namespace SpeechService.Impl.Helpers
{
    /// <summary>
    /// Helper methods to handle the summary section of the service configuration file.
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Gets an integer based setting from the Summary section of the configuration file. Returns fallbackValue if the value is missing.
        /// </summary>
        /// <param name="settingName">The name of the setting.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns>
        /// The value assigned to the setting or the fallback value.
        /// </returns>
        public static int GetSettingIntValue(string settingName, int fallbackValue)
        {
            int ret = fallbackValue;

            try
            {
                // Any failure is swallowed and ret keeps the fallback: a missing key (int.Parse
                // throws on null), non-numeric text or a value outside int range. For example,
                // "abc" with fallback 30 yields 30.
                ret = int.Parse(ConfigurationManager.AppSettings[settingName]);
            }
            catch { }

            return ret;
        }
    }
}
