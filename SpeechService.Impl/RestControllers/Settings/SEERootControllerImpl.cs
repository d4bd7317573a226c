using System.Net;
using System.Net.Http;
using System.IO;
using SpeechService.Common.Communication.Responses;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Settings;
using SpeechService.Impl.Startup;
using SEEConfigServiceForIIS.Helpers;
using SEEConfigServiceForIIS.Enums;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.Impl.RestControllers.Settings
{
    [CheckStartup]
    public class SEERootControllerImpl : ESSControllerImplBase<SEERootSettings>
    {
        public SEERootControllerImpl()
        {
            _AllowedHTTPMethods.Add(HttpMethod.Put);
            _ConfigurationSetting = ConfigurationSetting.SEERootSetting;
        }

        protected override HttpResponseMessage AfterPut(SEERootSettings seeRootSettings)
        {
            //check if new SEERootDir can state that it is a healthy directory
            string fileSpecToSearchFor = Path.Combine(seeRootSettings.SEERootPath, seeRootSettings.IdentificationFileName);

            // Rejects identification file names that resolve outside the root, for example "..\x".
            // Path.Combine also returns the file name alone when it is rooted.
            if (!IsWithinFolder(seeRootSettings.SEERootPath, fileSpecToSearchFor))
            {
                return CreateCustomErrorHttpResponse(new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.ErrorSEERootValidationFailed, "SEERoot identification file name is invalid!"));
            }

            DirectoryHelper directoryHelper = new DirectoryHelper();
            if (!directoryHelper.CommonFastFileExists(fileSpecToSearchFor))
            {
                return CreateCustomErrorHttpResponse(new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.ErrorSEERootValidationFailed, "SEERoot identification file cannot be found by the service!"));
            }

            //identification file has been found; 
            //the file is being deleted before the validation of the SEERoot directory is done
            try
            {
                // The file is deleted so that SpeechExec has to see it appear again during
                // validation. A failed delete is only logged.
                File.Delete(fileSpecToSearchFor);
            }
            catch (System.Exception e)
            {
                Trace.LogError(e);
            }

            SEERootDirHelper seeRootDirHelper = new SEERootDirHelper();

            try
            {
                //SpeechExec will poll for a period for the identification file to appear on the new SEERoot
                seeRootDirHelper.ValidateSEERootDirectoryElement(seeRootSettings.SEERootPath, SEERootDirElementEnum.IdentificationFile,
                    3u);
            }
            catch (System.Exception e)
            {
                Trace.LogError(e);

                //IO Exception, SpeechExec did not see the actual existence of the file
                //decided to return an error upon write of SEERoot, 
                //situation might be an AV scanner that prevents SpeechExec of finding the file and thus that no updates will be active on this new root
                return CreateCustomErrorHttpResponse(new SpeechServiceErrorResponse(SpeechServiceCommonConfigurationErrorCodes.ErrorSEERootValidationFailed, e.Message));
            }

            // The root path is stored only after the identification file has been validated.
            using (var ctx = new ModelHelper().GetDBContext(DbContextCallOrigin.SE_WSI))
            {
                var settingRepository = new SettingRepository(ctx);

                //persist SEERoot value                    
                settingRepository.SetSettingValue("Service.SEERootFullFolderSpec", seeRootSettings.SEERootPath);

                //persist to BD, even if the setting above was an existing setting not a new setting and hence save was not done in DB for that setting
                settingRepository.SaveChanges();
            }

            return CreateSuccessResponse(HttpStatusCode.OK, null);
        }

        private static bool IsWithinFolder(string folder, string path)
        {
            try
            {
                // The trailing separator stops a sibling folder such as "C:\root2" from matching
                // "C:\root". An empty folder is resolved against the current directory.
                string rootFullPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fileFullPath = Path.GetFullPath(path);
                return fileFullPath.StartsWith(rootFullPath, System.StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception e)
            {
                Trace.LogError(e);
                // Any path that cannot be resolved counts as outside the folder.
                return false;
            }
        }
    }
}
