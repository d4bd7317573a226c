namespace Zentevik.GALNENIA.SpeechExec.DictController.DictationControlInterface
{
    /// <summary>
    /// Copies, moves and deletes a dictation file together with its property (.xml) file and the
    /// main document that file names.
    /// </summary>
    public interface IDictationFileManager
    {
        bool CanDeleteReadOnlyFiles { get; set; }

        void Copy(string dictationFilePath, string targetDir);

        void Move(string dictationFilePath, string targetFilePath);

        void Delete(string dictationFilePath);
    }
}
