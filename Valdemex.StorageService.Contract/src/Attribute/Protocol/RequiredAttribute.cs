using System;
using System.ComponentModel.DataAnnotations;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    /// <summary>
    /// Validate that the param value is not empty or null.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class RequiredAttribute : System.ComponentModel.DataAnnotations.RequiredAttribute, IValidationAttribute
    {

        public RequiredAttribute()
        {
            // Highest priority so a missing-parameter error is reported before other checks on the
            // same field.
            ValidationPriority = ValidationPriorityCode.Highest;
            SenderFaultErrorCode = SenderFaultErrorCode.MissingRequiredParameter;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }

        /// <summary>
        /// Test that the param value is present.
        /// A DateTime value must be later than DateTime.MinValue.
        /// Any failure during the check makes the param invalid.
        /// </summary>
        /// <param name="value">The value of the param</param>
        /// <returns>True if the value is present, false otherwise</returns>
        public override bool IsValid(object value)
        {
            try
            {
                // DateTime is never null, so default(DateTime), which is MinValue, is treated as
                // missing; any later date passes.
                if (value is DateTime)
                {
                    return (DateTime)value > DateTime.MinValue;
                }
                // Strings that are empty fail under the base rule; any exception during the check
                // counts as invalid.
                return base.IsValid(value);
            }
            catch (Exception)
            {
                return false;
            }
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
