namespace Enterprise.ServiceCommon.Helper
{
    /// <summary>
    /// Names of the Enterprise only properties written into the dictation XML.
    /// </summary>
    public static class EnterpriseSpecificXMLPropertyNameConstants
    {
        public const string EnterpriseGroupName = "EnterpriseGroupName";
        public const string EnterpriseQueuedByUserLogin = "EnterpriseQueuedByUserLogin";
        public const string EnterpriseQueuedByUserFriendlyName = "EnterpriseQueuedByUserFriendlyName";
    }
}
