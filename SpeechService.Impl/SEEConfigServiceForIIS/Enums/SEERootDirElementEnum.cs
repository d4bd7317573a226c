namespace SEEConfigServiceForIIS.Enums
{
    /// <summary>
    /// Parts of the SpeechExec Enterprise root folder that can be validated.
    /// </summary>
    public enum SEERootDirElementEnum
    {
        EntireStructure,
        IdentificationFile,
    }
}
