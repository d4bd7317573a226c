/*
 * Copies, moves or deletes a dictation together with the companion files that GetDictationFiles
 * gathers. Those are the dictation path itself, the path plus ".xml" when that file exists, and
 * the main document named in that file when it exists in the dictation's folder. Each operation
 * walks this list in order, so a failure part-way leaves the earlier files already handled.
 * CanDeleteReadOnlyFiles lets Copy clear the read-only flag on targets it overwrites, and lets
 * Delete clear it on sources.
 */
using System.Collections.Generic;
using System.IO;
using SpeechService.Common.Service.DataAccess;

namespace Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface
{
    /// <summary>
    /// Works on the files of one dictation: the dictation file, its "name.xml" property file and the
    /// main document named there when it lies beside them.
    /// </summary>
    internal class DictationFileManager : IDictationFileManager
    {
        public bool CanDeleteReadOnlyFiles { get; set; }

        public void Copy(string dictationFilePath, string targetDir)
        {
            Trace.LogEnter(nameof(DictationFileManager), nameof(Copy), "dictationFilePath: {0}, targetDir: {1}", dictationFilePath, targetDir);

            foreach (string filePath in GetDictationFiles(dictationFilePath))
            {
                string targetFilePath = Path.Combine(targetDir, Path.GetFileName(filePath));
                // File.Copy cannot overwrite a read-only target, so the flag is cleared first when
                // allowed.
                ClearReadOnlyIfAllowed(targetFilePath);
                File.Copy(filePath, targetFilePath, true);
            }
        }

        public void Move(string dictationFilePath, string targetFilePath)
        {
            Trace.LogEnter(nameof(DictationFileManager), nameof(Move), "dictationFilePath: {0}, targetFilePath: {1}", dictationFilePath, targetFilePath);

            // Example: moving C:\in\a.dss to D:\out\b.dss sends a.dss.xml to D:\out\b.dss.xml and
            // a main document x.doc to D:\out\x.doc; File.Move does not overwrite, so an existing
            // target throws.
            string targetDir = Path.GetDirectoryName(targetFilePath);
            foreach (string filePath in GetDictationFiles(dictationFilePath))
            {
                // The property file follows the dictation's new name; other files keep theirs.
                string target = filePath == dictationFilePath ? targetFilePath
                    : filePath == dictationFilePath + ".xml" ? targetFilePath + ".xml"
                    : Path.Combine(targetDir, Path.GetFileName(filePath));
                File.Move(filePath, target);
            }
        }

        public void Delete(string dictationFilePath)
        {
            Trace.LogEnter(nameof(DictationFileManager), nameof(Delete), "dictationFilePath: {0}", dictationFilePath);

            foreach (string filePath in GetDictationFiles(dictationFilePath))
            {
                // File.Delete throws on a read-only file, so the flag is cleared first when
                // allowed.
                ClearReadOnlyIfAllowed(filePath);
                File.Delete(filePath);
            }
        }

        private List<string> GetDictationFiles(string dictationFilePath)
        {
            // The dictation path comes first even if it does not exist; only the companion files
            // are checked for existence.
            List<string> files = new List<string> { dictationFilePath };
            string xmlFilePath = dictationFilePath + ".xml";
            if (File.Exists(xmlFilePath))
            {
                files.Add(xmlFilePath);
                string mainDocumentFileName = new DictationInformation(xmlFilePath).MainDocumentFileName;
                if (!string.IsNullOrEmpty(mainDocumentFileName))
                {
                    // Only the file-name part of the stored name is used, so a stored
                    // C:\docs\x.doc is looked for as x.doc beside the dictation.
                    string mainDocumentFilePath = Path.Combine(Path.GetDirectoryName(dictationFilePath), Path.GetFileName(mainDocumentFileName));
                    if (File.Exists(mainDocumentFilePath))
                    {
                        files.Add(mainDocumentFilePath);
                    }
                }
            }
            return files;
        }

        private void ClearReadOnlyIfAllowed(string filePath)
        {
            // Does nothing for a missing file or when the option is off, and removes only the
            // ReadOnly bit, leaving other attributes as they are.
            if (CanDeleteReadOnlyFiles && File.Exists(filePath))
            {
                FileAttributes attributes = File.GetAttributes(filePath);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(filePath, attributes & ~FileAttributes.ReadOnly);
                }
            }
        }
    }
}
