/*
 * Common data contract for the detail carried in WCF faults: an error number, an optional
 * description and a sender flag, serialized in that order under the shared faults namespace. The
 * class is abstract, so only subclasses are sent; SenderFault sets IsSenderFault to true, while
 * ReceiverFault leaves it false.
 */
namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.valdemex.com/faults/2008/01", Name = "BaseFault")]
    public abstract class BaseFault
    {
        #region Member Variables

        private int m_ErrorNumber;
        private string m_Description;

        #endregion

        #region Constructors

        public BaseFault(int errorNumber)
        {
            ErrorNumber = errorNumber;
        }

        public BaseFault(int errorNumber, string description)
            : this(errorNumber)
        {
            Description = description;
        }

        #endregion


        /// <summary>
        /// The Order values fix the element order on the wire, so changing them changes the
        /// serialized contract that clients read.
        /// </summary>
        [DataMember(Order = 0)]
        public int ErrorNumber
        {
            get { return m_ErrorNumber; }
            set { m_ErrorNumber = value; }
        }


        [DataMember(Order = 1)]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        /// Indicates if the SenderFault boolean is true or false
        /// </summary>
        [DataMember(Order = 2)]
        public bool IsSenderFault { get; set; }
    }
}
