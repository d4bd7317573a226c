/*
 * Web API controller that queues dictations for Speech Live processing and withdraws them,
 * coordinating three stores: the dictation's management XML file, the service database, and the
 * group and global account settings. Both actions validate the input, authenticate the caller,
 * then hold the XML open with FileShare.None for the whole update so no other process can touch it
 * meanwhile. Every rejection goes through CreateErrorResponse, which throws an
 * HttpResponseException carrying a JSON result. The outer handlers rethrow those unchanged and
 * turn any other exception into 406 Not Acceptable. Neither action returns a body on success, only
 * a status code.
 */
using Enterprise.ServiceCommon.Authentication;
using Enterprise.ServiceCommon.Data;
using Enterprise.ServiceCommon.Helper;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Shared;
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Data;
using SpeechService.Common.Enums;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Helpers;
using SpeechService.Common.Service.LiveAccountManagement;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Impl.Properties;
using SpeechService.Impl.Startup;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SpeechService.Impl.RestControllers.Dictations
{
    [CheckStartup]
    public class DictationsControllerImpl : ApiController
    {
        /// <summary>
        /// Add a new dictation
        /// </summary>
        /// <param name="value">Dictation to add</param>
        [HttpPost]
        public HttpResponseMessage AddDictation([FromBody] NewSpeechServiceDictation value)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(AddDictation));

            try
            {
                // Validation runs before authentication, so malformed input yields 400 even for an
                // unauthenticated caller. CreateErrorResponse throws, so nothing below runs after
                // a failure, and the validity name is embedded in the message text.
                NewSpeechServiceDictationValidity newDictationValidity = IsNewDictationValid(value);
                if (newDictationValidity != NewSpeechServiceDictationValidity.Ok)
                {
                    CreateErrorResponse(HttpStatusCode.BadRequest, string.Format(NonLocalizedResource.ErrorInvalidNewDictation, newDictationValidity.ToString()), SpeechServiceDictationErrorCode.InvalidNewDictation);
                }

                // The same helper instance later supplies the Windows user name for the settings
                // lookup, the XML properties and the DB record, so authentication has to succeed
                // first.
                ADAuthenticationHelper authHelper = new ADAuthenticationHelper();
                if (!authHelper.AuthenticateUser())
                {
                    CreateErrorResponse(HttpStatusCode.Unauthorized, NonLocalizedResource.ErrorUserUnauthorized, SpeechServiceDictationErrorCode.UserUnauthorized);
                }

                string dictationMgmtXmlHashInBase64 = null;
                using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                {
                    DictationRepository dictationRepository = new DictationRepository(dbContext);
                    SettingRepository settingRepository = new SettingRepository(dbContext);

                    // The SEE root folder comes from the service setting table.
                    // SEERootSettingsRetriever combines it with the caller's name and role to load
                    // the group configuration that ValidateSpeechLiveServiceSettings checks
                    // further down.
                    string seeRootUncPath = settingRepository.GetSettingValue("Service.SEERootFullFolderSpec");

                    // validate SEE root UNC path, additionally also creating the Zentevik_SpeechWorkflowSubFolders if they doesn't exist already
                    enWorklistUserRoleEnum userRole = GetClientUserRole(value.ClientType); //  should open the subfolder as a power user otherwise the speech service cannot create missing custom Zentevik_SpeechWorkflowSubFolders on Secomnd Capture.                  
                    SEERootSettingsRetriever seeHelper = new SEERootSettingsRetriever(seeRootUncPath, authHelper.GetWindowsUserName(), userRole);
                    SpeechServiceSettings groupConfigSettings = seeHelper.GetSpeechServiceSettings(authHelper.GetWindowsUserName(), userRole);

                    // dictation is null when the DB has no row for this ID yet. That case skips
                    // the resubmit shortcut below, and the row is written by
                    // InsertOrUpdateDictationInDB.
                    DICTATION dictation = dictationRepository.GetAndLockDictation(value.DictationID);
                    // The management XML path is the client-supplied dictation URI with ".xml"
                    // appended; for example, URI X gives X.xml.
                    string dictationMgmtXmlName = value.DictationUri + ".xml";
                    FileStream dictationMgmtXmlRowFileStream = null;
                    try
                    {
                        // Try to lock the dictation
                        dictationMgmtXmlRowFileStream = new FileStream(dictationMgmtXmlName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch
                    {
                        // Opening with FileShare.None fails if any other process has the file
                        // open, and this is reported as 400 DictationFileNotAccessible. Because
                        // CreateErrorResponse throws inside this catch, the try/finally below is
                        // never entered with a null stream.
                        CreateErrorResponse(HttpStatusCode.BadRequest, NonLocalizedResource.ErrorDictationFileNotAccessible, SpeechServiceDictationErrorCode.DictationFileNotAccessible);
                    }
                    try
                    {
                        dictationMgmtXmlHashInBase64 = FileHelper.ComputeHash(dictationMgmtXmlRowFileStream).ToBase64();

                        // The client's LocalHashInBase64 must equal the hash of the XML as it is
                        // on disk now. A client working from a stale copy is therefore rejected
                        // with 400 DictationXmlHashMismatch before anything is changed.
                        if (!StringHelper.compare(dictationMgmtXmlHashInBase64, value.LocalHashInBase64, true))
                        {
                            CreateErrorResponse(HttpStatusCode.BadRequest, NonLocalizedResource.ErrorDictationXmlHashMismatch, SpeechServiceDictationErrorCode.DictationXmlHashMismatch);
                        }

                        // get the up to date dictation xml from disk
                        DictationInformation dictationInformation = new DictationInformation(dictationMgmtXmlRowFileStream);
                        // Encrypted dictations are refused before any field is modified or
                        // written.
                        if (dictationInformation.Encrypted)
                        {
                            CreateErrorResponse(HttpStatusCode.BadRequest, SpeechService.Common.Service.Resources.NonLocalizedStrings.ErrorQueueProcessingDictationIsEncrypted, SpeechServiceDictationErrorCode.DictationIsEncrypted);
                        }

                        // validate if language and #speakers is inside entitlement AND requested state is supported
                        SpeechLiveServiceRejectItem rejectItem = ValidateSpeechLiveServiceSettings(settingRepository, groupConfigSettings, value);
                        // A settings rejection is recorded in the XML itself: the error code and
                        // text are saved to disk before the 400 is thrown. The rejection reason
                        // therefore stays with the dictation, while the DB is left untouched.
                        if (rejectItem != null)
                        {
                            dictationInformation.SELiveLastDictationErrorCode = (int)rejectItem.ErrorCode;
                            dictationInformation.SELiveLastDictationErrorText = rejectItem.ErrorText;
                            dictationInformation.Save();
                            CreateErrorResponse(HttpStatusCode.BadRequest, rejectItem.ErrorText, SpeechServiceDictationErrorCode.DictationSELiveSettingError);
                        }

                        // For a dictation in the queue, resaving the same xml does not change the local queue state and
                        // keeps the queue position, even if dictation mgmt. xml data changed. In that way the client
                        // can update any notes or other data, without losing the queue position
                        if (dictation != null)
                        {
                            // Shortcut for a repeated submission. If the row is already Queued,
                            // its stored hash equals the client's hash and the file already has
                            // the requested state, the method answers 201 without writing the file
                            // or the DB. The finally block still releases the file.
                            if (dictation.LocalQueueState == (int)SpeechServiceQueueState.Queued &&
                                StringHelper.compare(dictation.LocalXmlFileHashInBase64, value.LocalHashInBase64, true) &&
                                (int)dictationInformation.State == value.RequestedState)
                            {
                                return new HttpResponseMessage(HttpStatusCode.Created);
                            }
                        }

                        // The SpeechServiceDictationStates are defined according to the DictationState values in SEE!
                        enDictationState state = (enDictationState)value.RequestedState;
                        dictationInformation.State = state;

                        // the dictation type is going to be asynchronous or realtime since FR53151
                        if (state == enDictationState.WaitingForTranscriptionExpectingAnswers)
                        {
                            dictationInformation.DictationType = DictationType.Asynchronous;
                        }
                        else if (state == enDictationState.WaitingForTranscriptionExpectingOptionalReply)
                        {
                            dictationInformation.DictationType = DictationType.AsynchronousSemiBlocking;
                        }

                        // The last user name is cleared on queueing, whereas DequeueDictation sets
                        // it to the caller's Windows name.
                        dictationInformation.LastUserName = "";

                        // Save the Speech Enterprise Live settings
                        dictationInformation.SELiveLanguageCode6Char = value.LanguageCode6Char;
                        dictationInformation.NumberOfSpeakers = value.NumberOfSpeakers;

                        try
                        {
                            // A failure writing these three Enterprise properties is only logged,
                            // and queueing continues without them.
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseGroupName, seeHelper.GetInitializedUsersEnterpriseGroupName());
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserLogin, authHelper.GetWindowsUserName());
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserFriendlyName, authHelper.GetFriendlyNameFromUserPrincipal());
                        }
                        catch (Exception ex)
                        {
                            // No need to stop in case of exceptions, it can go silently
                            Trace.LogError("Failed to add Enterprise only dictation properties!,", ex);
                        }

                        // No more writes to the DictationMgmt.XML because that will be prohibited by the ADSpeechService user
                        // The local DB will be updated with the xml file hash, so that SEE will recognize that the state of the dictation
                        // is being changed again by the other user. The hash is that of the content saved below.
                        dictationMgmtXmlHashInBase64 = FileHelper.ComputeHash(new MemoryStream(dictationInformation.GetXmlContent())).ToBase64();

                        // The record is inserted or updated under the authenticated Windows user
                        // name, together with the hash computed above.
                        DictationDBHelper.InsertOrUpdateDictationInDB(dictationRepository, value, authHelper.GetWindowsUserName(), dictationMgmtXmlHashInBase64);

                        // Saving the DictationMgmt.XML to disk so that wfsmanager can be informed about the new state via the foreign key watcher.
                        dictationInformation.Save();
                    }
                    finally
                    {
                        // Unlock the dictation
                        dictationMgmtXmlRowFileStream.Close();
                        // Closing the stream releases the exclusive hold taken above. This runs on
                        // success, on the early 201 return and on every error thrown after the
                        // file was opened.
                        dictationMgmtXmlRowFileStream.Dispose();
                    }
                }
            }
            catch (HttpResponseException ex)
            {
                Trace.LogError(ex);
                // Errors already shaped by CreateErrorResponse, or thrown directly as
                // HttpResponseException, are logged and rethrown as they are. Their status and
                // JSON body therefore reach the client unchanged.
                throw;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Anything else becomes 406 Not Acceptable with the exception message as its text.
                // Examples are DB or I/O errors, a null request body, or the unknown-client-type
                // exception from GetClientUserRole. The OK below is reached only when no exception
                // occurred.
                CreateErrorResponse(HttpStatusCode.NotAcceptable, ex.Message);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Dequeue dictation
        /// </summary>
        /// <param name="id">Dictation Id to dequeue</param>
        [HttpDelete]
        public HttpResponseMessage DequeueDictation(string id)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(DequeueDictation));

            try
            {
                Guid dictationId = Guid.Empty;
                try
                {
                    // Guid.Parse throws on null or malformed text such as "abc", and this is
                    // mapped to 400 InvalidDictationID. Execution never continues with Guid.Empty,
                    // because CreateErrorResponse throws.
                    dictationId = Guid.Parse(id);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    CreateErrorResponse(HttpStatusCode.BadRequest, NonLocalizedResource.ErrorInvalidDictationID, SpeechServiceDictationErrorCode.InvalidDictationID);
                }

                ADAuthenticationHelper authHelper = new ADAuthenticationHelper();
                if (!authHelper.AuthenticateUser())
                {
                    CreateErrorResponse(HttpStatusCode.Unauthorized, NonLocalizedResource.ErrorUserUnauthorized, SpeechServiceDictationErrorCode.UserUnauthorized);
                }

                using (Entities dbContext = new ModelHelper().GetDBContext(DbContextCallOrigin.Service))
                {
                    DictationRepository dictationRepository = new DictationRepository(dbContext);
                    DICTATION dictation = dictationRepository.GetAndLockDictation(dictationId);

                    if (dictation == null)
                    {
                        // An unknown dictation gives a bare 404 with no JSON body, unlike the
                        // CreateErrorResponse errors. The outer catch rethrows it unchanged.
                        throw new HttpResponseException(HttpStatusCode.NotFound);
                    }

                    // Only a dictation whose local queue state is still Queued can be withdrawn.
                    // Any other state is reported as 400 DictationAlreadyProcessed.
                    if (dictation.LocalQueueState != (int)SpeechServiceQueueState.Queued)
                    {
                        CreateErrorResponse(HttpStatusCode.BadRequest, NonLocalizedResource.ErrorDictationAlreadyProcessed, SpeechServiceDictationErrorCode.DictationAlreadyProcessed);
                    }

                    // Here the XML path comes from the stored LocalFullFileSpec rather than from
                    // the client, so the request needs only the ID.
                    string dictationMgmtXmlName = dictation.LocalFullFileSpec + ".xml";
                    FileStream dictationMgmtXmlRowFileStream = null;
                    try
                    {
                        // Try to lock the dictation
                        dictationMgmtXmlRowFileStream = new FileStream(dictationMgmtXmlName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch
                    {
                        CreateErrorResponse(HttpStatusCode.BadRequest, NonLocalizedResource.ErrorDictationFileNotAccessible, SpeechServiceDictationErrorCode.DictationFileNotAccessible);
                    }
                    try
                    {
                        DictationInformation dictationInformation = new DictationInformation(dictationMgmtXmlRowFileStream);
                        dictationInformation.State = enDictationState.AwaitingForDelete;
                        dictationInformation.LastUserName = authHelper.GetWindowsUserName();

                        // Dequeueing puts the XML into AwaitingForDelete. Either asynchronous type
                        // set by AddDictation is turned back to RealTime, while any other type is
                        // left as it is.
                        if (dictationInformation.DictationType == DictationType.Asynchronous ||
                            dictationInformation.DictationType == DictationType.AsynchronousSemiBlocking)
                        {
                            dictationInformation.DictationType = DictationType.RealTime;
                        }

                        // reset the dictation to default values
                        dictationInformation.NumberOfSpeakers = 1;
                        dictationInformation.SELiveLanguageCode6Char = "";
                        dictationInformation.SELiveLastDictationErrorCode = 0;
                        dictationInformation.SELiveLastDictationErrorText = "";
                        dictationInformation.DPMKeywordContent4 = "";

                        try
                        {
                            // Reset Enterprise only properties
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseGroupName, "");
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserLogin, "");
                            dictationInformation.SetPropertyValue(EnterpriseSpecificXMLPropertyNameConstants.EnterpriseQueuedByUserFriendlyName, "");
                        }
                        catch (Exception ex)
                        {
                            // No need to stop in case of exceptions, it can go silently
                            Trace.LogError("Failed to add Enterprise only dictation properties!,", ex);
                        }

                        // Remove the dictation from the Speech Service DB
                        DictationDBHelper.RemoveDictationFromDB(dictationRepository, dictation);

                        // Informing the Standard speech service through the DictationMgmt.xml (FKW)
                        dictationInformation.Save();
                    }
                    finally
                    {
                        // Unlock the dictation
                        dictationMgmtXmlRowFileStream.Close();
                        dictationMgmtXmlRowFileStream.Dispose();
                    }
                }
            }
            catch (HttpResponseException ex)
            {
                Trace.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                CreateErrorResponse(HttpStatusCode.NotAcceptable, ex.Message);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        #region Privates

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned. A request with both a bad
        /// URI and an empty ID, for example, reports only InvalidDictationUri. newDict is
        /// dereferenced without a null check, so a missing body throws here and AddDictation
        /// answers 406.
        /// </summary>
        private NewSpeechServiceDictationValidity IsNewDictationValid(NewSpeechServiceDictation newDict)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(IsNewDictationValid));

            if (!Enum.IsDefined(typeof(SpeechServiceDictationType), newDict.DictationType))
            {
                return NewSpeechServiceDictationValidity.InvalidDictationType;
            }

            if (!Enum.IsDefined(typeof(SpeechServiceDictationReferenceType), newDict.DictationReferenceType))
            {
                return NewSpeechServiceDictationValidity.InvalidReferenceType;
            }

            // The URI must be non-empty and accepted by DirectoryHelper.validateUNCPath; the
            // null/empty test comes first, so the UNC check never sees null.
            if (string.IsNullOrEmpty(newDict.DictationUri) || !DirectoryHelper.validateUNCPath(newDict.DictationUri))
            {
                return NewSpeechServiceDictationValidity.InvalidDictationUri;
            }

            if (newDict.DictationID == Guid.Empty)
            {
                return NewSpeechServiceDictationValidity.InvalidDictationID;
            }

            // Only the two waiting-for-transcription states may be requested; any other number,
            // including values not defined in the enum, gives InvalidRequestedState.
            if (newDict.RequestedState != (int)enDictationState.WaitingForTranscriptionExpectingOptionalReply &&
                newDict.RequestedState != (int)enDictationState.WaitingForTranscriptionExpectingAnswers)
            {
                return NewSpeechServiceDictationValidity.InvalidRequestedState;
            }

            // For the optional-reply state, the language code must be exactly seven characters
            // with a hyphen at index 3. For example, "abc-def" passes while "ab-cd" fails on
            // length. The expecting-answers state skips this check.
            if (newDict.RequestedState == (int)enDictationState.WaitingForTranscriptionExpectingOptionalReply)
            {
                // specified language supported by Speech Live
                if (string.IsNullOrEmpty(newDict.LanguageCode6Char) ||
                    newDict.LanguageCode6Char.Length != 7 ||
                    newDict.LanguageCode6Char[3] != '-')
                {
                    return NewSpeechServiceDictationValidity.InvalidLanguageCode6Char;
                }
            }

            // The speaker count must be a defined NumberOfSpeakers value only for the
            // expecting-answers state. For the optional-reply state, any number passes this
            // method.
            if (newDict.RequestedState == (int)enDictationState.WaitingForTranscriptionExpectingAnswers &&
                !Enum.IsDefined(typeof(NumberOfSpeakers), newDict.NumberOfSpeakers))
            {
                return NewSpeechServiceDictationValidity.InvalidNumberOfSpeakers;
            }

            // The hash is only required to be present here. Its value is compared with the file's
            // actual hash once the file is locked in AddDictation.
            if (string.IsNullOrEmpty(newDict.LocalHashInBase64))
            {
                return NewSpeechServiceDictationValidity.InvalidHash;
            }

            // All OK!
            return NewSpeechServiceDictationValidity.Ok;
        }

        private enWorklistUserRoleEnum GetClientUserRole(SpeechServiceClientType clientType)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(GetClientUserRole), "clientType: {0}", clientType);

            // Mobile app, pathology and undefined clients get the standard user role, and desktop
            // client and workflow clients get the power user role. Any value not listed throws a
            // plain Exception, which AddDictation turns into 406.
            switch (clientType)
            {
                case SpeechServiceClientType.Undefined:
                case SpeechServiceClientType.SpeechMobileApp:
                    return enWorklistUserRoleEnum.StandardUser;

                case SpeechServiceClientType.SpeechClient:
                case SpeechServiceClientType.SpeechWorkflow:
                    return enWorklistUserRoleEnum.PowerUser;

                case SpeechServiceClientType.PathologyConnect:
                    return enWorklistUserRoleEnum.StandardUser;

                default:
                    throw new Exception("Unknown SpeechServiceClientType enum value");
            }
        }

        /// <summary>
        /// Returns null when both levels allow the request, otherwise the reject item for the first
        /// level that fails. The group configuration is checked first, passing true. Only if it is
        /// valid are the global settings read from the setting table and checked, passing false.
        /// </summary>
        private SpeechLiveServiceRejectItem ValidateSpeechLiveServiceSettings(SettingRepository settingRepository, SpeechServiceSettings speechServiceSettingsFromGroupConfig, NewSpeechServiceDictation dictation)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(ValidateSpeechLiveServiceSettings));
            AccountSettingValidator validator = new AccountSettingValidator();

            // check if group allows the settings
            SpeechService.Common.Service.Common.AccountSettingValidity validity = validator.IsValid(speechServiceSettingsFromGroupConfig, true, (enDictationState)dictation.RequestedState, (NumberOfSpeakers)dictation.NumberOfSpeakers, dictation.LanguageCode6Char);

            // check if global allows the settings
            if (validity == SpeechService.Common.Service.Common.AccountSettingValidity.Valid)
            {
                SpeechServiceSettings globalSettings = settingRepository.GetSpeechServiceSettings();
                validity = validator.IsValid(globalSettings, false, (enDictationState)dictation.RequestedState, (NumberOfSpeakers)dictation.NumberOfSpeakers, dictation.LanguageCode6Char);
                if (validity != SpeechService.Common.Service.Common.AccountSettingValidity.Valid)
                {
                    return validity.ToSpeechLiveServiceRejectItem();
                }
            }
            else
            {
                return validity.ToSpeechLiveServiceRejectItem();
            }

            return null;
        }

        /// <summary>
        /// Never returns normally: it always throws an HttpResponseException, and callers rely on
        /// that throw to abort. The response has the given status, the message as reason phrase,
        /// and a JSON SpeechServiceDictationResult body. That body holds the numeric status as
        /// ResultCode (e.g. 400), the sub code as ResultSubCode (None when omitted) and a freshly
        /// created incident number.
        /// </summary>
        private void CreateErrorResponse(HttpStatusCode errorCode, string errorMessage, SpeechServiceDictationErrorCode errorSubCode = SpeechServiceDictationErrorCode.None)
        {
            Trace.LogEnter(nameof(DictationsControllerImpl), nameof(CreateErrorResponse));

            SpeechServiceDictationResult newDictResult = new SpeechServiceDictationResult()
            {
                ResultCode = (int)errorCode,
                ResultSubCode = (int)errorSubCode,
                ResultText = errorMessage,
                IncidentNumber = IncidentHelper.CreateIncidentNumber(),
            };

            HttpResponseMessage resp = new HttpResponseMessage(errorCode);
            resp.Content = new StringContent(JsonConvert.SerializeObject(newDictResult));
            resp.ReasonPhrase = errorMessage;
            // StringContent defaults to text/plain, so the content type is replaced to mark the
            // body as JSON.
            resp.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            throw new HttpResponseException(resp);
        }

        #endregion
    }
}
