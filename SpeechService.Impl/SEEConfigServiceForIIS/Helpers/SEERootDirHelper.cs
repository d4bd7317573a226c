using System;
using System.IO;
using System.Threading;
using SEEConfigServiceForIIS.Enums;
using Zentevik.GALNENIA.SpeechExec;

namespace SEEConfigServiceForIIS.Helpers
{
    /// <summary>
    /// Validates the SpeechExec Enterprise root folder: its identification file, the DictationProperties
    /// folder with the dictation property configuration and the Groups folder of enterprise group files.
    /// </summary>
    public class SEERootDirHelper
    {
        public const string IdentificationFileName = "SEERoot.id";
        public const string DictationPropertiesFolderName = "DictationProperties";
        public const string DictationPropConfigurationFileName = "GALNENIA.SpeechExec.DictationPropConfiguration.xml";
        public const string GroupsFolderName = "Groups";

        /// <summary>
        /// Checks the element, trying again once a second up to retryCount times; throws an
        /// IOException naming what is missing.
        /// </summary>
        public void ValidateSEERootDirectoryElement(string seeRootPath, SEERootDirElementEnum element, uint retryCount)
        {
            Trace.LogEnter(nameof(SEERootDirHelper), nameof(ValidateSEERootDirectoryElement), "{0}, {1}, {2}", seeRootPath, element, retryCount);

            if (string.IsNullOrWhiteSpace(seeRootPath))
            {
                throw new ArgumentException("The SEE root folder is not specified.");
            }

            for (uint attempt = 0; ; attempt++)
            {
                string missing = FindMissing(seeRootPath, element);
                if (missing == null)
                {
                    return;
                }

                if (attempt >= retryCount)
                {
                    throw new IOException($"The SEE root folder {seeRootPath} has no {missing}.");
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The first missing part of the element, or null when all are there.
        /// </summary>
        private static string FindMissing(string seeRootPath, SEERootDirElementEnum element)
        {
            if (!Directory.Exists(seeRootPath))
            {
                return "folder";
            }

            if (!File.Exists(Path.Combine(seeRootPath, IdentificationFileName)))
            {
                return IdentificationFileName;
            }

            bool all = element == SEERootDirElementEnum.EntireStructure;
            if (all && !File.Exists(Path.Combine(seeRootPath, DictationPropertiesFolderName, DictationPropConfigurationFileName)))
            {
                return Path.Combine(DictationPropertiesFolderName, DictationPropConfigurationFileName);
            }

            if (all && !Directory.Exists(Path.Combine(seeRootPath, GroupsFolderName)))
            {
                return GroupsFolderName;
            }

            return null;
        }
    }
}
