/*
 * Reads, inserts, updates and deletes DICTATION records. GetDictationFromDB opens its own context
 * and repository for a single lookup. The insert and remove helpers work on a repository the
 * caller supplies, and they save it themselves. UpdateDictationInDB only changes the entity in
 * memory and stamps its last-changed times, and it calls no save. The caller must therefore save
 * through the repository that tracks the entity.
 */
using SpeechService.Common.Data;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using System;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Common.Service.Helpers
{
    public class DictationDBHelper
    {
        public static DICTATION GetDictationFromDB(Guid dictationID)
        {
            Trace.LogEnter($"{nameof(DictationDBHelper)}", $"{nameof(GetDictationFromDB)}");

            // The context is disposed when this method returns, so the returned entity cannot be
            // saved through it.
            using (Entities modelContext = new ModelHelper().GetDBContext(DbContextCallOrigin.SpeechLiveWebService))
            {
                DataAccess.Repositories.DictationRepository dictationRepository = new DataAccess.Repositories.DictationRepository(modelContext);
                return dictationRepository.GetDictation(dictationID);
            }
        }

        public static void InsertOrUpdateDictationInDB(DataAccess.Repositories.DictationRepository dictationRepository, NewSpeechServiceDictation dict, string author, string dictationXmlFileHashInBase64)
        {
            Trace.LogEnter($"{nameof(DictationDBHelper)}", $"{nameof(InsertOrUpdateDictationInDB)}");

            // The lookup uses the incoming dictation ID. An existing row is re-queued, while a
            // missing one is created.
            DICTATION dictationInDB = dictationRepository.GetDictation(dict.DictationID);

            if (dictationInDB != null)
            {
                // Re-queuing resets the queue state and both queue times but leaves
                // LocalXmlFileHashInBase64 and LivePseudoHierarchy unchanged. The hash argument
                // therefore only affects new rows.
                dictationInDB.LocalFullFileSpec = dict.DictationUri;
                dictationInDB.LocalQueuedByUserName = author;
                dictationInDB.LocalQueueState = (int)SpeechServiceQueueState.Queued;
                dictationInDB.QueuedAtLocalTime = DateTime.Now;
                dictationInDB.QueuedAtUtc = DateTime.UtcNow;
            }
            else
            {
                DICTATION newDictation = new DICTATION();
                newDictation.LiveDictationID = dict.DictationID;
                newDictation.LocalFullFileSpec = dict.DictationUri;
                newDictation.LocalXmlFileHashInBase64 = dictationXmlFileHashInBase64;
                newDictation.LocalQueuedByUserName = author;
                // Each new row gets a fresh random GUID as its pseudo hierarchy.
                newDictation.LivePseudoHierarchy = Guid.NewGuid();
                newDictation.LocalQueueState = (int)SpeechServiceQueueState.Queued;
                newDictation.QueuedAtLocalTime = DateTime.Now;
                newDictation.QueuedAtUtc = DateTime.UtcNow;
                dictationRepository.InsertDictation(newDictation);
            }

            // One save covers both branches. The update branch relies on the repository tracking
            // the entity it returned from GetDictation.
            dictationRepository.SaveChanges();
        }        
        
        /// <summary>
        /// Also set value for LastChanged...
        /// </summary>
        /// <param name="dictation"></param>
        /// <param name="updateAction"></param>
        public static void UpdateDictationInDB(DICTATION dictation, Action<DICTATION> updateAction)
        {
            Trace.LogEnter($"{nameof(DictationDBHelper)}", $"{nameof(UpdateDictationInDB)}");

            try
            {
                // updateAction runs before the timestamps are set, so these stamps overwrite any
                // last-changed values it assigns. If it throws, the timestamps are left untouched.
                updateAction.Invoke(dictation);
                dictation.LastChangedLocalTime = DateTime.Now;
                dictation.LastChangedUtc = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                // The ?. guard lets the log line be written even when dictation is null. The
                // exception is then passed on to the caller.
                Trace.LogError($"An error occured when updating the dictation {dictation?.LocalFullFileSpec}.");
                throw ex;
            }
        }
        public static void RemoveDictationFromDB(DataAccess.Repositories.DictationRepository dictationRepository, DICTATION dictation)
        {
            Trace.LogEnter($"{nameof(DictationDBHelper)}", $"{nameof(RemoveDictationFromDB)}");

            try
            {
                // Delete and save run together, so the row is removed at once. Any failure in
                // either step is logged and rethrown.
                dictationRepository.DeleteDictation(dictation);
                dictationRepository.SaveChanges();
            }
            catch (Exception ex)
            {
                Trace.LogError($"An error occured when removing the dictation {dictation?.LocalFullFileSpec} from DB.");
                throw ex;
            }
        }
    }
}
