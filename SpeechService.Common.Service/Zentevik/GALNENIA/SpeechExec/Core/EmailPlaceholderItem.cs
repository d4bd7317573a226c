namespace Zentevik.GALNENIA.SpeechExec.Core
{
    /// <summary>
    /// The value put in place of one e-mail placeholder; when IsResourceID is set the value names a
    /// resource string, looked up in the recipient's language.
    /// </summary>
    public class EmailPlaceholderItem
    {
        public string Value { get; private set; }
        public bool IsResourceID { get; private set; }

        public EmailPlaceholderItem(string value, bool isResourceID)
        {
            Value = value;
            IsResourceID = isResourceID;
        }
    }
}
