/*
 * Service behavior, usable as an attribute on the service class, that replaces the instance
 * provider of each endpoint with a DependencyInjectionInstanceProvider built for the service type.
 * ApplyDispatchBehavior walks the host's channel dispatchers, skipping any that are not a
 * ChannelDispatcher, and gives each endpoint dispatcher its own provider; AddBindingParameters and
 * Validate do nothing.
 */
namespace Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    public class DependencyInjectionServiceBehavior : Attribute, IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                // The as-cast filters out dispatcher kinds that have no Endpoints collection.
                if (channelDispatcher != null)
                {
                    foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.DispatchRuntime.InstanceProvider =
                          new DependencyInjectionInstanceProvider(serviceDescription.ServiceType);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {

        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {

        }
    }
}
