/*
 * Accepts a property value only when it equals the value given to the constructor, and carries a
 * priority and sender fault code that AttributeValidator reads to order the check and build its
 * fault.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    [global::System.Diagnostics.DebuggerStepThrough]
    public class EqualAttribute : ValidationAttribute, IValidationAttribute
    {
        public EqualAttribute(object value)
            :base()
        {
            ValidationPriority = ValidationPriorityCode.None;
            Value = value;
            SenderFaultErrorCode = SenderFaultErrorCode.Generic;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }

        public object Value { get; set; }

        public override bool IsValid(object value)
        {
            // Compares with the stored value's own Equals, so a boxed int 1 does not match a long
            // 1.
            return Value.Equals(value);
        }

        public ValidationPriorityCode ValidationPriority { get; set; }

        string IValidationAttribute.ErrorMessage
        {
            get
            {
                return base.ErrorMessage;
            }
        }
    }
}
