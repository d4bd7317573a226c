namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The form CreateFromConnectionString gives the password in: as stored (clear text) or
    /// encrypted with Encryption.I, as clients send it.
    /// </summary>
    public enum ConnectionStringPasswordType
    {
        NotEncrypted,
        CleartextAndDevText,
        Encrypted
    }
}
