/*
 * Fault detail for errors raised by the service itself, plus helpers that wrap it in a
 * FaultException whose code is Receiver with the error number as subcode and whose reason is the
 * description in the invariant culture. GenerateUnexpectedReceiverFault pairs number 256 with the
 * generic text; FaultManagementInterceptor throws the exception form after logging, and
 * EnsureFaultErrorHandler builds the same detail when no fault was provided.
 */
namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Globalization;

    /// <summary>
    /// Server fault class
    /// </summary>
    [DataContract(Namespace = "http://schemas.valdemex.com/faults/2008/01", Name = "ReceiverFault")]
    [KnownType(typeof(BaseFault))]
    public class ReceiverFault : BaseFault
    {
        // 256
        public const int ERR_COMMON_UNEXPECTED_NUMBER = 0x100;
        public const string ERR_COMMON_UNEXPECTED_STR = "Unexpected error occurred!";
        // 257
        public const int ERR_COMMON_INTERNAL_ERROR_NUMBER = 0x101;
        public const string ERR_COMMON_INTERNAL_ERROR_STRING = "An internal error occurred.";

        public ReceiverFault(int errorNumber) :
            base(errorNumber)
        {
        }

        public ReceiverFault(int errorNumber, string description) :
            base(errorNumber, description)
        {
        }

        public static ReceiverFault GenerateUnexpectedReceiverFault()
        {
            return new ReceiverFault(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER, ReceiverFault.ERR_COMMON_UNEXPECTED_STR);
        }

        /// <summary>
        /// Example: a fault numbered 257 with the internal error text yields code Receiver with
        /// subcode "257" and that text as the reason. The constraint limits this to ReceiverFault
        /// and its subclasses.
        /// </summary>
        public static FaultException<FaultT> CreateFaultException<FaultT>(FaultT fault)
            where FaultT : ReceiverFault
        {
            return new FaultException<FaultT>(fault,
                                              new FaultReason(new FaultReasonText(
                                                                  fault.Description, CultureInfo.InvariantCulture)),
                                              FaultCode.CreateReceiverFaultCode(
                                                      new FaultCode(fault.ErrorNumber.ToString())));
        }

        public static FaultException<ReceiverFault> GenerateUnexpectedReceiverFaultException()
        {
            return CreateFaultException<ReceiverFault>(ReceiverFault.GenerateUnexpectedReceiverFault());
        }

    }
}
