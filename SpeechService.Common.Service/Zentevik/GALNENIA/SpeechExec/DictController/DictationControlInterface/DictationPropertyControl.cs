/*
 * InitializeWithMasterDataPropertiesInjected must run first: it loads the configuration XML into
 * _configuration. Until that has succeeded, GetDictationFileManager throws
 * InvalidOperationException; after that, each call returns a new DictationFileManager through its
 * ref argument.
 */
using System;
using System.Xml;

namespace Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface
{
    /// <summary>
    /// Loads the dictation property configuration of a SpeechExec Enterprise root and hands out the
    /// dictation file manager.
    /// </summary>
    public class DictationPropertyControl
    {
        private XmlDocument _configuration;

        public void InitializeWithMasterDataPropertiesInjected(string configurationFilePath)
        {
            Trace.LogEnter(nameof(DictationPropertyControl), nameof(InitializeWithMasterDataPropertiesInjected), "configurationFilePath: {0}", configurationFilePath);

            XmlDocument configuration = new XmlDocument();
            // With no resolver set, external DTDs and entities the file refers to are not fetched.
            configuration.XmlResolver = null;
            configuration.Load(configurationFilePath);
            // Assigned only after Load succeeds, so a failed load keeps the previous state.
            _configuration = configuration;
        }

        public void GetDictationFileManager(ref IDictationFileManager dictationFileManager)
        {
            Trace.LogEnter(nameof(DictationPropertyControl), nameof(GetDictationFileManager));

            if (_configuration == null)
            {
                throw new InvalidOperationException("The dictation property control is not initialized.");
            }
            dictationFileManager = new DictationFileManager();
        }
    }
}
