namespace Valdemex.Common.WCF.ServiceBehaviors
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using Valdemex.Common.WCF.Extensions.ErrorHandlers;

    /// <summary>
    /// Applied as an attribute on the service class. At host open, Validate rejects request-reply
    /// operations that lack the shared fault contracts, and ApplyDispatchBehavior adds the fallback
    /// error handler.
    /// </summary>
    public class EnsureCommonFaultsBehavior : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Required for IServiceBehavior
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="serviceHostBase"></param>
        /// <param name="endpoints"></param>
        /// <param name="bindingParameters"></param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Every channel dispatcher gets its own handler, so each endpoint of the host falls
            // back to the generic ReceiverFault.
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new EnsureFaultErrorHandler());
            }
        }

        /// <summary>
        /// Ensures that all operations have a SenderFault and ReceiverFault
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="serviceHostBase"></param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Check if the service is MEX to ignore it from error management 
            foreach (ServiceEndpoint serviceEndpoint in serviceDescription.Endpoints)
            {
                // Do not apply faulting to MEX, as per Microsoft's direction
                if (serviceEndpoint.Binding.Name.ToUpper() == "METADATAEXCHANGEHTTPBINDING")
                    continue;

                // Go through all the operations
                foreach (OperationDescription operation in serviceEndpoint.Contract.Operations)
                {
                    // One-way operations send no reply, so a fault could never reach the caller
                    // and they are not checked.
                    if (!operation.IsOneWay)
                    {
                        // This early check is the only one whose message names the operation.
                        if (operation.Faults.Count == 0)
                        {
                            throw new InvalidOperationException(string.Format("EnsureCommonFaultsBehavior requires a FaultContractAttribute(typeof(SenderFault)) and FaultContractAttribute(typeof(ReceiverFault)) in each operation contract.  The \"{0}\" operation contains no FaultContractAttribute.", operation.Name));
                        }

                        // ReceiverFault and SenderFault need to be checked individually since it's possible to 
                        // have a single operation contract check out yet still have the others missing.

                        // Must contain a ReceiverFault in each method
                        bool bReceiver = false;
                        // Must contain a SenderFault in each method
                        bool bSender = false;

                        // The scan stops as soon as both kinds have been seen.
                        foreach (FaultDescription fault in operation.Faults)
                        {
                            // ReceiverFault must be declared as exactly that type; a subclass does
                            // not count, unlike SenderFault below.
                            if (fault.DetailType.Equals(typeof(ReceiverFault)))
                            {
                                bReceiver = true;
                                if (bSender)
                                    break;
                            }
                            // Any subclass of SenderFault satisfies the sender requirement.
                            if (fault.DetailType.Equals(typeof(SenderFault)) || fault.DetailType.IsSubclassOf(typeof(SenderFault)))
                            {
                                bSender = true;
                                if (bReceiver)
                                    break;
                            }
                        }

                        // When both are missing, the ReceiverFault error is the one reported.
                        if (!bReceiver)
                            throw new InvalidOperationException("EnsureCommonFaultsBehavior requires a FaultContractAttribute(typeof(ReceiverFault)) in an operation contract.");
                        if (!bSender)
                            throw new InvalidOperationException("EnsureCommonFaultsBehavior requires a FaultContractAttribute(typeof(SenderFault)) in an operation contract.");
                    }
                }
            }
        }
    }
}
