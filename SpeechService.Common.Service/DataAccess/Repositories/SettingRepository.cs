using System.Collections.Generic;
using System.Linq;
using Enterprise.ServiceCommon.Data;
using Newtonsoft.Json;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Common.Service.DataAccess.Repositories
{
    /// <summary>
    /// Reads and writes SETTING rows (values are plain text or JSON) in the given context; nothing
    /// is stored before SaveChanges.
    /// </summary>
    public class SettingRepository
    {
        private readonly Entities _context;

        public SettingRepository(Entities context)
        {
            _context = context;
        }

        /// <summary>
        /// The stored value, or null when the setting does not exist.
        /// </summary>
        public string GetSettingValue(string settingName)
        {
            Trace.LogEnter(nameof(SettingRepository), nameof(GetSettingValue), "settingName: {0}", settingName);
            return FindSetting(settingName)?.SettingValue;
        }

        /// <summary>
        /// The stored value read as JSON (so "true", "30" and objects all work), or defaultValue when
        /// the setting is missing or empty.
        /// </summary>
        public T GetSettingValueAsObject<T>(string settingName, T defaultValue)
        {
            string value = GetSettingValue(settingName);
            return string.IsNullOrEmpty(value) ? defaultValue : JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Updates the setting, or adds it when it does not exist yet.
        /// </summary>
        public void SetSettingValue(string settingName, string settingValue)
        {
            Trace.LogEnter(nameof(SettingRepository), nameof(SetSettingValue), "settingName: {0}", settingName);
            SETTING setting = FindSetting(settingName);
            if (setting == null)
            {
                _context.SETTINGs.Add(new SETTING { SettingName = settingName, SettingValue = settingValue });
            }
            else
            {
                setting.SettingValue = settingValue;
            }
        }

        /// <summary>
        /// Broker address ("SpeechLive.BrokerUrl") and connection timeout
        /// ("SpeechLive.ConnectionTimeoutSeconds", 30 when not set).
        /// </summary>
        public SpeechLiveDBSettings GetSpeechLiveSettings()
        {
            return new SpeechLiveDBSettings
            {
                BrokerUrl = GetSettingValue("SpeechLive.BrokerUrl"),
                ConnectionTimeoutSeconds = GetSettingValueAsObject("SpeechLive.ConnectionTimeoutSeconds", 30)
            };
        }

        /// <summary>
        /// The service wide switches and allowed SR languages; the service itself is enabled.
        /// </summary>
        public SpeechServiceSettings GetSpeechServiceSettings()
        {
            return new SpeechServiceSettings
            {
                IsSpeechServiceEnabled = true,
                IsTSEnabled = GetSettingValueAsObject("Service.AllowTranscriptionService", false),
                IsMultiSpeakerTSEnabled = GetSettingValueAsObject("Service.AllowTranscriptionServiceMultiSpeaker", false),
                IsSREnabled = GetSettingValueAsObject("Service.AllowNDEVSr", false),
                AllowedSRLanguageCodes = GetSettingValueAsObject("Service.NDEVSrLanguageAllowances", new List<NdevLanguage>())
                    .Where(l => l.IsAllowed).Select(l => l.LanguageCode).ToList()
            };
        }

        public void SaveChanges()
        {
            _context.SaveChanges();
        }

        /// <summary>
        /// Looks at settings added but not yet saved too, so setting a value twice adds one row.
        /// </summary>
        private SETTING FindSetting(string settingName)
        {
            return _context.SETTINGs.Local.FirstOrDefault(s => s.SettingName == settingName)
                ?? _context.SETTINGs.SingleOrDefault(s => s.SettingName == settingName);
        }
    }
}
