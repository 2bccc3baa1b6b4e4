/*
 * Supplies WCF service instances from the Castle container held by WCFCastleContainerFacility
 * instead of constructing the service type directly. GetInstance walks the service type's
 * interfaces and returns the first contract interface that resolves to a non-null instance. A
 * resolution exception, or finding no match, surfaces as ResolveFailedException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;

namespace Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior
{
    public class DependencyInjectionInstanceProvider : IInstanceProvider
    {
        private readonly Type _serviceType;

        public DependencyInjectionInstanceProvider(Type serviceType)
        {
            _serviceType = serviceType;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return GetInstance(instanceContext, null);
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            try
            {
                var interfaces = _serviceType.GetInterfaces();
                foreach (var @interface in interfaces)
                {
                    // Only ServiceContract interfaces are tried, and resolution is by interface,
                    // so the container needs a component registered for that contract.
                    if (@interface.GetCustomAttributes(typeof(ServiceContractAttribute), true).Length > 0)
                    {
                        var instance = WCFCastleContainerFacility.Container.Resolve(@interface);
                        if (instance != null)
                        {
                            return instance;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The container's exception is kept as the inner exception.
                throw new ResolveFailedException(_serviceType, e);
            }

            throw new ResolveFailedException(_serviceType);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        { }
    }
}
