namespace SpeechService.Common.Service.WebDriveServer {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionsToProvide", Namespace="http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    [System.FlagsAttribute()]
    public enum ActionsToProvide : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExportLocally = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TakeServerVerion = 2,
    }
    
    /// <summary>
    /// The different types of activation records (e.g. a regular activation record or an account activation record)
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationRecordTypes", Namespace="http://schemas.datacontract.org/2004/07/SELive.Service.Web.Common.Types")]
    public enum ActivationRecordTypes : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Activation = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestPassword = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivatedViaWebButNotViaClient = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://accounts.voicehub.example/SELiveAccountManagement/2012/02", ConfigurationName="WebDriveServer.SELiveAccountManagement")]
    public interface SELiveAccountManagement {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/CreateAccount", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/CreateAccountResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.WebDriveServer.AuthenticationHeaderCorruptFault), Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/CreateAccountAuthenticationHeaderCorruptFaultFault", Name="AuthenticationHeaderCorruptFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults.Authentication")]
        void CreateAccount(int id, string name, int maxAdminLevel, int maxNumOfWinUsers, string adminEmail, string adminPasswordHash, string deputyEmail, SpeechService.Common.Service.WebDriveServer.SingleUserAccountInfoData singleUserAccountInfo, string accountLanguage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/CreateAccount", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/CreateAccountResponse")]
        System.Threading.Tasks.Task CreateAccountAsync(int id, string name, int maxAdminLevel, int maxNumOfWinUsers, string adminEmail, string adminPasswordHash, string deputyEmail, SpeechService.Common.Service.WebDriveServer.SingleUserAccountInfoData singleUserAccountInfo, string accountLanguage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/UpdateAccount", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/UpdateAccountResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.WebDriveServer.AuthenticationHeaderCorruptFault), Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/UpdateAccountAuthenticationHeaderCorruptFaultFault", Name="AuthenticationHeaderCorruptFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults.Authentication")]
        void UpdateAccount(int id, string name, int maxAdminLevel, int maxNumOfWinUsers, int state, string adminEmail, string adminPasswordHash, string deputyEmail, string accountLanguage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/UpdateAccount", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/UpdateAccountResponse")]
        System.Threading.Tasks.Task UpdateAccountAsync(int id, string name, int maxAdminLevel, int maxNumOfWinUsers, int state, string adminEmail, string adminPasswordHash, string deputyEmail, string accountLanguage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAccountInfo", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAccountInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.WebDriveServer.AuthenticationHeaderCorruptFault), Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAccountInfoAuthenticationHeaderCorruptFaultFault", Name="AuthenticationHeaderCorruptFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults.Authentication")]
        SpeechService.Common.Service.WebDriveServer.AccountInfo GetAccountInfo(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAccountInfo", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAccountInfoResponse")]
        System.Threading.Tasks.Task<SpeechService.Common.Service.WebDriveServer.AccountInfo> GetAccountInfoAsync(int id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAllTranscriptionServiceAccountInfo", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAllTranscriptionServiceAccountInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.WebDriveServer.AuthenticationHeaderCorruptFault), Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAllTranscriptionServiceAccountInfoAuthenticationHeaderCorruptFaultFault", Name="AuthenticationHeaderCorruptFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service.Faults.Authentication")]
        SpeechService.Common.Service.WebDriveServer.TranscriptionServiceAccountInfoForAll[] GetAllTranscriptionServiceAccountInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAllTranscriptionServiceAccountInfo", ReplyAction="http://accounts.voicehub.example/SELiveAccountManagement/2012/02/SELiveAccountManagemen" +
            "t/GetAllTranscriptionServiceAccountInfoResponse")]
        System.Threading.Tasks.Task<SpeechService.Common.Service.WebDriveServer.TranscriptionServiceAccountInfoForAll[]> GetAllTranscriptionServiceAccountInfoAsync();
    }
}
