// Stand-in for what Mono's WCF lacks, not part of the product: on .NET Framework the HTTP transport
// gives every request a RemoteEndpointMessageProperty (the caller's address and port), but Mono's
// gives it to POST requests only, so RegIp, a GET, would find none. This service behaviour, set in
// App.config, adds the property from the HTTP listener's own request when a message has none; where
// the property is already there it does nothing.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RemoteEndpointBehavior
{
    public class RemoteEndpointBehavior : BehaviorExtensionElement, IServiceBehavior, IDispatchMessageInspector
    {
        public override Type BehaviorType { get { return GetType(); } }

        protected override object CreateBehavior() { return this; }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (!request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                // Mono's HttpRequestContext.Context.Request is the listener's request.
                object listenerRequest = Get(Get(OperationContext.Current.RequestContext, "Context"), "Request");
                request.Properties[RemoteEndpointMessageProperty.Name] = new RemoteEndpointMessageProperty(
                    (string)Get(listenerRequest, "ClientIPAddress"), (int)Get(listenerRequest, "ClientPort"));
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }

        private static object Get(object target, string property)
        {
            return target.GetType().GetProperty(property).GetValue(target, null);
        }
    }
}
