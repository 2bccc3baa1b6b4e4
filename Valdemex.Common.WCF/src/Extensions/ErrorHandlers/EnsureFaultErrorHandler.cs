namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// Fallback handler that turns any error still lacking a reply into the generic ReceiverFault.
    /// </summary>
    public class EnsureFaultErrorHandler : IErrorHandler
    {
        #region IErrorHandler Members

        /// <summary>
        /// Required to support IErrorHandler
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool HandleError(Exception error)
        {
            // Only FaultException errors are reported as handled.
            return error is FaultException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // A fault message already set by an earlier handler is kept unchanged.
            if (fault == null)
            {
                // The reason is the generic text, so the exception text stays on the server. The
                // code is a Receiver code with the number as subcode, Receiver/"256".
                FaultException<ReceiverFault> faultException = new FaultException<ReceiverFault>(
                    ReceiverFault.GenerateUnexpectedReceiverFault(), ReceiverFault.ERR_COMMON_UNEXPECTED_STR,
                    FaultCode.CreateReceiverFaultCode(new FaultCode(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER.ToString())));
                MessageFault messageFault = faultException.CreateMessageFault();
                fault = Message.CreateMessage(version, messageFault, faultException.Action);
            }
        }
        #endregion
    }
}
