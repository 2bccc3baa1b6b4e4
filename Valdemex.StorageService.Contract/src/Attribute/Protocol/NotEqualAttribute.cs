using System;
using System.ComponentModel.DataAnnotations;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    /// <summary>
    /// Validate that the param is not equal to a specified value
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class NotEqualAttribute : ValidationAttribute, IValidationAttribute
    {
        /// <summary>
        /// Value is compared with Equals, so it must be non-null; boxed values compare by type too,
        /// for example 0 as int is not equal to 0 as long.
        /// </summary>
        public NotEqualAttribute(object value)
        {
            ValidationPriority = ValidationPriorityCode.None;
            Value = value;
            SenderFaultErrorCode = SenderFaultErrorCode.Generic;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Test that the param value differs from the specified value.
        /// </summary>
        /// <param name="value">The value of the param</param>
        /// <returns>True if the value differs, false otherwise</returns>
        public override bool IsValid(object value)
        {
            // A null parameter value counts as differing from any non-null Value and is therefore
            // valid.
            return !Value.Equals(value);
        }

        #region IValidationAttribute Members

        public ValidationPriorityCode ValidationPriority { get; set; }

        string IValidationAttribute.ErrorMessage
        {
            get { return ErrorMessage; }
        }

        #endregion
    }
}
