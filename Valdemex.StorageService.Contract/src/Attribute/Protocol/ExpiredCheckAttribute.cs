using System;
using System.ComponentModel.DataAnnotations;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    /// <summary>
    /// Validate that a DateTime param isn't expired.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class ExpiredCheckAttribute : ValidationAttribute, IValidationAttribute
    {
        /// <summary>
        /// A failure here is reported with the UrlExpired code unless the caller sets another one.
        /// </summary>
        public ExpiredCheckAttribute()
        {
            ValidationPriority = ValidationPriorityCode.None;
            SenderFaultErrorCode = SenderFaultErrorCode.UrlExpired;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }

        /// <summary>
        /// Test if param value is a DateTime later than the current UTC time.
        /// If the value is not a DateTime, consider the param invalid.
        /// Also consider null as invalid.
        /// </summary>
        /// <param name="value">The DateTime value of the param</param>
        /// <returns>True if the date is valid, false otherwise</returns>
        public override bool IsValid(object value)
        {
            try
            {
                // Any exception, including the cast of null or a non-DateTime, counts as invalid;
                // a value equal to the current UTC time is already expired.
                return (DateTime.UtcNow < (DateTime)value);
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
