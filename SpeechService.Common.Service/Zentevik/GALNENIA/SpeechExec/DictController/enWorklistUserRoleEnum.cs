namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// Role under which a user opens the SpeechExec Enterprise worklist folders.
    /// </summary>
    public enum enWorklistUserRoleEnum
    {
        StandardUser = 0,
        PowerUser = 1
    }
}
