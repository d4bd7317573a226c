using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Enterprise.ServiceCommon.Data;
using SEEConfigServiceForIIS.Enums;
using SEEConfigServiceForIIS.Helpers;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace Enterprise.ServiceCommon.Helper
{
    /// <summary>
    /// Reads a user's enterprise group and its speech service settings from the group files
    /// (Groups\&lt;group name&gt;.xml) of the SpeechExec Enterprise root folder:
    /// &lt;EnterpriseGroup&gt;&lt;Members&gt;&lt;Member&gt;DOMAIN\user&lt;/Member&gt;&lt;/Members&gt;
    /// &lt;SpeechService Enabled="true" TranscriptionService="true" MultiSpeakerTranscriptionService="false"
    /// SpeechRecognition="true"&gt;&lt;SRLanguage&gt;eng-USA&lt;/SRLanguage&gt;&lt;WorkflowSubFolder&gt;Transcription&lt;/WorkflowSubFolder&gt;
    /// &lt;/SpeechService&gt;&lt;/EnterpriseGroup&gt;
    /// </summary>
    public class SEERootSettingsRetriever
    {
        private readonly string _seeRootPath;
        private readonly string _usersGroupName;

        /// <summary>
        /// Validates the root folder and finds the group of the user; throws when the user is in none.
        /// </summary>
        public SEERootSettingsRetriever(string seeRootPath, string userName, enWorklistUserRoleEnum userRole)
        {
            Trace.LogEnter(nameof(SEERootSettingsRetriever), nameof(SEERootSettingsRetriever), "{0}, {1}, {2}", seeRootPath, userName, userRole);

            new SEERootDirHelper().ValidateSEERootDirectoryElement(seeRootPath, SEERootDirElementEnum.EntireStructure, 0);
            _seeRootPath = seeRootPath;
            _usersGroupName = Path.GetFileNameWithoutExtension(GetGroupFilePath(userName));

            // Only a power user may create the group's missing speech workflow subfolders in the root.
            if (userRole == enWorklistUserRoleEnum.PowerUser)
            {
                foreach (XElement subFolder in XDocument.Load(GetGroupFilePath(userName)).Root.Elements("SpeechService").Elements("WorkflowSubFolder"))
                {
                    Directory.CreateDirectory(Path.Combine(seeRootPath, subFolder.Value.Trim()));
                }
            }
        }

        /// <summary>
        /// The name of the enterprise group found for the user given to the constructor.
        /// </summary>
        public string GetInitializedUsersEnterpriseGroupName()
        {
            return _usersGroupName;
        }

        /// <summary>
        /// The speech service settings of the user's enterprise group; missing attributes are false.
        /// </summary>
        public SpeechServiceSettings GetSpeechServiceSettings(string userName, enWorklistUserRoleEnum userRole)
        {
            Trace.LogEnter(nameof(SEERootSettingsRetriever), nameof(GetSpeechServiceSettings), "{0}, {1}", userName, userRole);

            XElement speechService = XDocument.Load(GetGroupFilePath(userName)).Root.Element("SpeechService");
            if (speechService == null)
            {
                return new SpeechServiceSettings();
            }

            return new SpeechServiceSettings
            {
                IsSpeechServiceEnabled = (bool?)speechService.Attribute("Enabled") ?? false,
                IsTSEnabled = (bool?)speechService.Attribute("TranscriptionService") ?? false,
                IsMultiSpeakerTSEnabled = (bool?)speechService.Attribute("MultiSpeakerTranscriptionService") ?? false,
                IsSREnabled = (bool?)speechService.Attribute("SpeechRecognition") ?? false,
                AllowedSRLanguageCodes = speechService.Elements("SRLanguage").Select(e => e.Value.Trim()).ToList()
            };
        }

        private string GetGroupFilePath(string userName)
        {
            string groupsFolder = Path.Combine(_seeRootPath ?? string.Empty, SEERootDirHelper.GroupsFolderName);
            foreach (string groupFile in Directory.GetFiles(groupsFolder, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                XDocument group = XDocument.Load(groupFile);
                if (group.Root.Elements("Members").Elements("Member").Any(m => string.Equals(m.Value.Trim(), userName, StringComparison.OrdinalIgnoreCase)))
                {
                    return groupFile;
                }
            }

            throw new InvalidOperationException($"The user {userName} is in no enterprise group of the SEE root folder.");
        }
    }
}
