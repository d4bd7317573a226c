namespace SpeechService.Common.Service.SELiveBroker
{
    using System.Runtime.Serialization;
    using System;
    
    
    /// <summary>
    /// The different types of activation records (e.g. a regular activation record or an account activation record)
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationRecordTypes", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service")]
    public enum ActivationRecordTypes : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Activation = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestPassword = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivatedViaWebButNotViaClient = 3,
    }
}

namespace SpeechService.Common.Service.SELiveBroker
{
	using System.Runtime.Serialization;
	using System;
	
	
	/// <summary>
	/// Provides service methods to find the relevant TranscriptionServiceHandlerService for a given subscription
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(ConfigurationName="SELiveBroker.ISELiveBroker")]
	public interface ISELiveBroker
	{
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetServiceUrl", ReplyAction="http://tempuri.org/ISELiveBroker/GetServiceUrlResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.UnexpectedFault), Action="http://tempuri.org/ISELiveBroker/GetServiceUrlUnexpectedFaultFault", Name="UnexpectedFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.NoSuitableServiceFoundFault), Action="http://tempuri.org/ISELiveBroker/GetServiceUrlNoSuitableServiceFoundFaultFault", Name="NoSuitableServiceFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		string GetServiceUrl(int subscriptionId, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetServiceUrl", ReplyAction="http://tempuri.org/ISELiveBroker/GetServiceUrlResponse")]
		System.Threading.Tasks.Task<string> GetServiceUrlAsync(int subscriptionId, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrl", ReplyAction="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrlResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.UnexpectedFault), Action="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrlUnexpectedFaultFault", Name="UnexpectedFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.NoSuitableServiceFoundFault), Action="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrlNoSuitableServiceFoundFaultFault", Name="NoSuitableServiceFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		string GetProductionMasterServiceUrl(int subscriptionId);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrl", ReplyAction="http://tempuri.org/ISELiveBroker/GetProductionMasterServiceUrlResponse")]
		System.Threading.Tasks.Task<string> GetProductionMasterServiceUrlAsync(int subscriptionId);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionList", ReplyAction="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.UnexpectedFault), Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListUnexpectedFaultFault", Name="UnexpectedFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.NoSuitableServiceFoundFault), Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListNoSuitableServiceFoundFaultFault", Name="NoSuitableServiceFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.RegionalServiceUnreachableFault), Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListRegionalServiceUnreachableFaultFa" +
			"ult", Name="RegionalServiceUnreachableFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.AuthenticationFault), Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListAuthenticationFaultFault", Name="AuthenticationFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		SpeechService.Common.Service.SELiveBroker.SubscriptionListContext GetAssociatedSubscriptionList(string email, string password, int role, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionList", ReplyAction="http://tempuri.org/ISELiveBroker/GetAssociatedSubscriptionListResponse")]
		System.Threading.Tasks.Task<SpeechService.Common.Service.SELiveBroker.SubscriptionListContext> GetAssociatedSubscriptionListAsync(string email, string password, int role, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivation", ReplyAction="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.UnexpectedFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationUnexpectedFaultFault", Name="UnexpectedFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.InvalidActivationRecordFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationInvalidActivationRecordFaultF" +
			"ault", Name="InvalidActivationRecordFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.InvalidActivationRoleFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationInvalidActivationRoleFaultFaul" +
			"t", Name="InvalidActivationRoleFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.NoSuitableServiceFoundFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationNoSuitableServiceFoundFaultFau" +
			"lt", Name="NoSuitableServiceFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.RegionalServiceUnreachableFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationRegionalServiceUnreachab" +
			"leFaultFault", Name="RegionalServiceUnreachableFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.AuthenticationFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationAuthenticationFaultFault", Name="AuthenticationFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.SubscriptionCanceledFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationSubscriptionCanceledFaultFaul" +
			"t", Name="SubscriptionCanceledFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		SpeechService.Common.Service.SELiveBroker.PreActivationDetailsContext GetSubscriptionForActivation(int subscriptionId, System.Guid activationId, int role, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivation", ReplyAction="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationResponse")]
		System.Threading.Tasks.Task<SpeechService.Common.Service.SELiveBroker.PreActivationDetailsContext> GetSubscriptionForActivationAsync(int subscriptionId, System.Guid activationId, int role, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"", ReplyAction="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionI" +
			"dResponse")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.UnexpectedFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"UnexpectedFaultFault", Name="UnexpectedFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.InvalidActivationRecordFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"InvalidActivationRecordFaultFault", Name="InvalidActivationRecordFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.InvalidActivationRoleFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"InvalidActivationRoleFaultFault", Name="InvalidActivationRoleFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.MultipleActivationRecordFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"MultipleActivationRecordFaultFault", Name="MultipleActivationRecordFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.NoSuitableServiceFoundFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"NoSuitableServiceFoundFaultFault", Name="NoSuitableServiceFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.RegionalServiceUnreachableFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"RegionalServiceUnreachableFaultFault", Name="RegionalServiceUnreachableFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.AuthenticationFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"AuthenticationFaultFault", Name="AuthenticationFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		[System.ServiceModel.FaultContractAttribute(typeof(SpeechService.Common.Service.SELiveBroker.SubscriptionCanceledFault), Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"SubscriptionCanceledFaultFault", Name="SubscriptionCanceledFault", Namespace="http://schemas.datacontract.org/2004/07/SELive.SELiveBroker.Service.Faults")]
		SpeechService.Common.Service.SELiveBroker.PreActivationDetailsContext GetSubscriptionForActivationWithoutSubscriptionId(System.Guid activationId, int role, string clientVersion);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionId" +
			"", ReplyAction="http://tempuri.org/ISELiveBroker/GetSubscriptionForActivationWithoutSubscriptionI" +
			"dResponse")]
		System.Threading.Tasks.Task<SpeechService.Common.Service.SELiveBroker.PreActivationDetailsContext> GetSubscriptionForActivationWithoutSubscriptionIdAsync(System.Guid activationId, int role, string clientVersion);
	}
}
