/*
 * Copies a dictation file into a folder through the SpeechExec dictation file manager, taking care
 * when a file of the same name is already there. The constructor loads the dictation property
 * configuration from the given root folder and takes the file manager from it, so a controller
 * must be built before Copy is called. When the target exists, Copy first moves it into a fresh
 * subfolder, then copies the source in, and then deletes the moved file and its folder.
 */
using System.IO;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface;
using Zentevik.GALNENIA.SpeechExec;

namespace SpeechService.SpeechLiveServiceConnector.Controllers
{
    public class DictationController
    {
        private DictationPropertyControl _dictPropControl ;
        /// <summary>
        /// Filled by the property control in the constructor and used for every move, copy and
        /// delete in Copy.
        /// </summary>
        private IDictationFileManager _dictFileMananager ;

        public DictationController(string seeRootPath)
        {
            Trace.LogEnter(nameof(DictationController), nameof(DictationController));
            // For a root of C:\SEE this gives
            // C:\SEE\DictationProperties\GALNENIA.SpeechExec.DictationPropConfiguration.xml.
            string configurationFilePath = Path.Combine(seeRootPath, "DictationProperties", "GALNENIA.SpeechExec.DictationPropConfiguration.xml");
            _dictPropControl = new DictationPropertyControl();
            _dictPropControl.InitializeWithMasterDataPropertiesInjected(configurationFilePath);
            _dictPropControl.GetDictationFileManager(ref _dictFileMananager);
            // Lets the manager remove read-only files, which the delete of the moved-aside file in
            // Copy may meet.
            _dictFileMananager.CanDeleteReadOnlyFiles = true;
        }

        /// <summary>
        /// The file keeps its name: copying C:\in\a.wav to C:\out ends with C:\out\a.wav.
        /// </summary>
        public void Copy(string sourceFilePath, string targetDir)
        {
            Trace.LogEnter(nameof(DictationController), nameof(Copy), "sourceFilePath: {0}, targetDir: {1}", sourceFilePath, targetDir);
            string filename = Path.GetFileName(sourceFilePath);
            string targetFilePath = Path.Combine(targetDir, filename);

            if (DirectoryHelper.CommonFastFileExists(targetFilePath))
            {
                //workaround to handle read only files that failes sometimes to be overwritten
                var tempDirPath = Path.Combine(targetDir, System.Guid.NewGuid().ToString());
                // A GUID-named subfolder of the target folder keeps the moved file from clashing
                // with any other name there.
                DirectoryHelper.createDirectory(tempDirPath);
                var tempFilePath = Path.Combine(tempDirPath, filename);
                bool copied = false;
                try
                {
                    // If the existing file cannot be moved aside, nothing has changed yet, so the
                    // error is logged and rethrown with nothing to roll back.
                    _dictFileMananager.Move(targetFilePath, tempFilePath);
                }
                catch
                {
                    Trace.LogError("#1 DictationFileManager.Move failed, source: " + targetFilePath + ", target: " + tempFilePath);
                    throw;
                }
                try
                {
                    try
                    {
                        _dictFileMananager.Copy(sourceFilePath, targetDir);
                        copied = true;
                    }
                    catch
                    {
                        Trace.LogError("#1 DictationFileManager.Copy failed, source: " + sourceFilePath + ", target: " + targetDir);
                        throw;
                    }
                    try
                    {
                        // Runs only after a good copy; if it fails, copied is already true, so the
                        // outer handler leaves the new file in place and rethrows.
                        _dictFileMananager.Delete(tempFilePath);
                    }
                    catch
                    {
                        Trace.LogError("#1 DictationFileManager.Delete failed, path: " + tempFilePath);
                        throw;
                    }
                }
                catch
                {
                    try
                    {
                        // A failed copy moves the saved file back, so the target holds its previous
                        // contents; after a good copy the target keeps it. The original error is
                        // then rethrown.
                        if (!copied)
                            _dictFileMananager.Move(tempFilePath, targetFilePath);
                    }
                    catch
                    {
                        Trace.LogError("#2 DictationFileManager.Move failed, source: " + tempFilePath + ", target: " + targetFilePath);
                        throw;
                    }

                    throw;
                }

                try
                {
                    // Removing the temporary folder is best effort: a failure is logged and Copy
                    // still succeeds.
                    DirectoryHelper.deleteDirectory(tempDirPath);
                }
                catch
                {
                    Trace.LogError("#1 DirectoryHelper.deleteDirectory failed, path: " + tempDirPath);
                }
            }
            else
            {
                try
                {
                    // With no existing target a plain copy is enough; its errors are logged and
                    // rethrown.
                    _dictFileMananager.Copy(sourceFilePath, targetDir);
                }
                catch
                {
                    Trace.LogError("#2 DictationFileManager.Copy failed, source: " + sourceFilePath + ", target: " + targetDir);
                    throw;
                }
            }
        }

    }
}
