/*
 * Reads one integer setting from the database and returns fallbackValue whenever the read throws;
 * when the caller passes no context, it opens and disposes a service database context of its own.
 */
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;

namespace SpeechService.SpeechLiveServiceConnector.Helpers
{
    public class ConfigurationHelper
    {
        public static int GetSettingIntValue(string settingID, int fallbackValue, Entities context=null)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.LogEnter(nameof(ConfigurationHelper), nameof(GetSettingIntValue));
            try
            {
                if (context == null)
                {
                    // The using disposes only a context created here; a context passed in by the
                    // caller is used as is and left open.
                    using (context = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                        return new SettingRepository(context).GetSettingValueAsObject<int>(settingID, fallbackValue);
                }
                else
                {
                    return new SettingRepository(context).GetSettingValueAsObject<int>(settingID, fallbackValue);
                }
            }
            catch
            {
            }
            return fallbackValue;
        }

    }
}
