/*
 * Fault detail for errors blamed on the caller: both constructors set IsSenderFault, and the two
 * CreateFaultException forms wrap a fault in a FaultException whose code is Sender with the error
 * number as subcode and whose reason is the description in the invariant culture.
 * EnsureCommonFaultsBehavior accepts this type or any subclass as an operation's declared sender
 * fault.
 */
namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Globalization;

    /// <summary>
    /// Client fault class
    /// </summary>
    [DataContract(Namespace = "http://schemas.valdemex.com/faults/2008/01", Name = "SenderFault")]
    [KnownType(typeof(BaseFault))]
    public class SenderFault : BaseFault
    {
        /// <summary>
        /// Overload of the constructor to default the IsSenderFault property to True
        /// </summary>
        /// <param name="errorNumber"></param>
        public SenderFault(int errorNumber) :
            base(errorNumber)
        {
            IsSenderFault = true;
        }

        /// <summary>
        /// Overload of the constructor to default the IsSenderFault property to True
        /// </summary>
        /// <param name="errorNumber"></param>
        /// <param name="description"></param>
        public SenderFault(int errorNumber, string description) :
            base(errorNumber, description)
        {
            IsSenderFault = true;
        }

        /// <summary>
        /// Static form for a fault built elsewhere; a fault numbered 400 yields code Sender with
        /// subcode "400".
        /// </summary>
        public static FaultException<FaultT> CreateFaultException<FaultT>(FaultT fault)
            where FaultT : SenderFault
        {
            return new FaultException<FaultT>(fault,
                                              new FaultReason(new FaultReasonText(
                                                                  fault.Description, CultureInfo.InvariantCulture)),
                                              FaultCode.CreateSenderFaultCode(
                                                      new FaultCode(fault.ErrorNumber.ToString())));
        }

        /// <summary>
        /// Instance form; the cast of this to FaultT throws InvalidCastException when FaultT is a
        /// subclass that this object is not an instance of, as when a plain SenderFault calls it
        /// with a derived FaultT.
        /// </summary>
        public FaultException<FaultT> CreateFaultException<FaultT>()
            where FaultT : SenderFault
        {
            return new FaultException<FaultT>((FaultT)this, new FaultReason(new FaultReasonText(
                                                                  Description, CultureInfo.InvariantCulture)),
                                              FaultCode.CreateSenderFaultCode(
                                                      new FaultCode(ErrorNumber.ToString())));
        }
   }
}
