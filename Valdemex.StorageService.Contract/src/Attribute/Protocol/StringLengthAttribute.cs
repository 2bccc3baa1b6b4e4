/*
 * Keeps the framework's maximum length check and adds the priority and sender fault code that
 * AttributeValidator reads; the defaults are no priority and the generic fault code.
 */
using System.ComponentModel.DataAnnotations;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    [global::System.Diagnostics.DebuggerStepThrough]
    public class StringLengthAttribute : System.ComponentModel.DataAnnotations.StringLengthAttribute, IValidationAttribute
    {
        public StringLengthAttribute(int maximumLength)
            :base(maximumLength)
        {
            ValidationPriority = ValidationPriorityCode.None;
            SenderFaultErrorCode = SenderFaultErrorCode.Generic;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }

        public ValidationPriorityCode ValidationPriority { get; set; }

        string IValidationAttribute.ErrorMessage
        {
            // Passes the inherited message through the interface as the fault text.
            get { return ErrorMessage; }
        }
    }
}
