/*
 * An IEndpointBehavior whose only effect is to add one IClientMessageInspector to the client
 * runtime when WCF applies client behaviors. The dispatch, binding and validation hooks are empty,
 * so on a service endpoint it does nothing.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// Puts the message inspector into the client runtime of the endpoint it is added to.
    /// </summary>
    public class ClientEndpointBehavior : IEndpointBehavior
    {
        private readonly IClientMessageInspector _inspector;

        public ClientEndpointBehavior(IClientMessageInspector inspector)
        {
            _inspector = inspector;
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The same inspector instance is shared by every client runtime this behavior is
            // applied to.
            clientRuntime.MessageInspectors.Add(_inspector);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
