/*
 * Instance provider that asks the static Unity container held by WCFUnityContainerExtension for
 * the service type on each GetInstance call, so that extension must have been added to a container
 * before any request arrives. Both GetInstance overloads share one path, and ReleaseInstance does
 * nothing with the instance.
 */
using Unity;

namespace Valdemex.Common.WCF.ServiceBehaviors.WCFUnityBehavior
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Channels;    

    public class DependencyInjectionInstanceProvider : IInstanceProvider
    {
        private Type _serviceType;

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
            // If Container is still null because the extension never initialized, this line throws
            // a NullReferenceException.
            object retVal = WCFUnityContainerExtension.Container.Resolve(_serviceType);
            if (retVal == null)
            {
                throw new ResolutionFailedException(_serviceType, _serviceType.Name, null, null);
            }
            return retVal;
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            // Nothing to do
        }
    }
}
