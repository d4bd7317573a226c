/*
 * Serves a configuration self-test over GET, behind an authorization attribute configured by two
 * setting names. Three checks run in order through TestHelper: whether the database config file
 * exists, whether a context can read the version table, and whether the root folder named in
 * settings has its complete expected structure. If any result is a failure, the failure response
 * is returned, otherwise the success response, both labelled with the service name.
 */
namespace SpeechService.Impl.Testing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using Common.Service;
    using Common.Service.DataAccess;
    using Common.Service.DataAccess.Repositories;
    using Common.Service.Model;
    using Enterprise.ServiceCommon.Authentication;
    using Enterprise.ServiceCommon.ConfigurationTest;
    using Zentevik.GALNENIA.SpeechExec;
    using SEEConfigServiceForIIS;
    using SEEConfigServiceForIIS.Enums;
    using SEEConfigServiceForIIS.Helpers;

    /// <summary>
    /// Rest API Controller for Test page.
    /// </summary>
    [AuthorizeWithGroupNamesWithDisableOption("TestingRoutes.AuthorizedADGroups", "TestingRoutes.DisableAuthorization")]
    public class TestControllerImpl : ApiController
    {
        private const string ServiceName = nameof(SpeechService);

        private const string StepIDDbConnectionStringIsSpecified = "001_SQLConnectionStringSpecified";
        private const string StepIDCanConnectToDatabase = "005_SQLConnectionEstablished";
        private const string StepIDSEERootStructureCorrect = "015_SEERootStructureCorrect";

        /// <summary>
        /// Gets test result.
        /// </summary>
        /// <returns>
        /// The HTTP response message.
        /// </returns>
        public HttpResponseMessage Get()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(Get));

            try
            {
                // The two database-reading steps catch their own exceptions and return a failed
                // result, so their failures appear in the report with a message instead of
                // aborting the whole test.
                var testResults = TestHelper.ValidateConfiguration(new List<TestStep>
                {
                    new TestStep(StepIDDbConnectionStringIsSpecified, this.ValidateDbConnectionStringExistance, true),
                    new TestStep(StepIDCanConnectToDatabase, this.ValidateDatabaseConnection, true),
                    new TestStep(StepIDSEERootStructureCorrect, this.ValidateSEERootStructure, true)
                });

                return testResults.Any(r => r.StepResult == TestStepResult.Fail)
                    ? TestHelper.GetFailureResponse(testResults, ServiceName)
                    : TestHelper.GetSuccessResponse(testResults, ServiceName);
            }
            catch (Exception ex)
            {
                // Anything escaping the steps or the response building is logged and reported only
                // as a bare 500, without step details.
                Trace.LogError(ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }

        private TestStepResult ValidateDbConnectionStringExistance()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(this.ValidateDbConnectionStringExistance));

            // Only the file's presence at the configured path is checked; an empty or malformed
            // file still passes this step.
            var isSpecified = System.IO.File.Exists(DbConfigFileManager.I.DbConfigFilePath);
            var description = isSpecified ? Properties.NonLocalizedResource.StepIDDbConnectionStringSpecifiedSuccessDescription : Properties.NonLocalizedResource.StepIDDbConnectionStringSpecifiedFailureDescription;

            return new TestStepResult(isSpecified, description);
        }

        private TestStepResult ValidateDatabaseConnection()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(this.ValidateDatabaseConnection));

            try
            {
                // Opens a context for the web application origin rather than from an explicit
                // string, then reads the version and discards it, so any readable value passes,
                // including one that DbConnectionTester would call incompatible.
                using (var dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.WebApplication))
                {
                    var versionRepository = new VersionRepository(dbContext);
                    versionRepository.GetDbVersion();
                }
            }
            catch (Exception e)
            {
                // Any exception type counts as failure here, and its message is inserted into the
                // description format string.
                return new TestStepResult(false, string.Format(Properties.NonLocalizedResource.StepIDCanConnectToDatabaseFailedDescription, e.Message));
            }

            return new TestStepResult(true, Properties.NonLocalizedResource.StepIDCanConnectToDatabaseSuccessDescription);
        }

        private TestStepResult ValidateSEERootStructure()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(this.ValidateSEERootStructure));

            try
            {
                using (var dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.WebApplication))
                {
                    SettingRepository settingRepository = new SettingRepository(dbContext);
                    // The stored folder path is handed unchanged to the validator, which is asked
                    // to check the entire structure; any exception from the lookup or the
                    // validator becomes a failed step carrying its message.
                    string seeRootFullFolderSpec = settingRepository.GetSettingValue("Service.SEERootFullFolderSpec");
                    SEERootDirHelper seeRootDirHelper = new SEERootDirHelper();
                    seeRootDirHelper.ValidateSEERootDirectoryElement(seeRootFullFolderSpec, SEERootDirElementEnum.EntireStructure, 0);
                }
            }
            catch (Exception e)
            {
                return new TestStepResult(false, string.Format(Properties.NonLocalizedResource.StepIDSEERootStructureCorrectFailureDescription, e.Message));
            }

            return new TestStepResult(true, Properties.NonLocalizedResource.StepIDSEERootStructureCorrectSuccessDescription);
        }
    }
}
