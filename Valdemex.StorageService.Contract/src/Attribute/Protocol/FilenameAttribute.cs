/*
 * Checks that a value's string form contains no character the platform rejects in file names,
 * optionally letting some through; the sender fault code and priority are exposed through
 * IValidationAttribute.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    /// <summary>
    /// Validate that the value can be used as a filename
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class FilenameAttribute : ValidationAttribute, IValidationAttribute
    {
        public FilenameAttribute()
        {
            ValidationPriority = ValidationPriorityCode.None;
            SenderFaultErrorCode = SenderFaultErrorCode.Generic;
        }

        public SenderFaultErrorCode SenderFaultErrorCode { get; set; }
        /// <summary>
        /// Characters removed from the rejected set before checking; null keeps the full platform
        /// set.
        /// </summary>
        public char[] AllowedCharacters { get; set; }

        public override bool IsValid(object value)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            if (AllowedCharacters != null)
            {
                invalidFileNameChars = invalidFileNameChars.Except(AllowedCharacters).ToArray();
            }
            // Expects a non-null value, since ToString is called on it; e.g. "a/b" fails because
            // '/' is in the rejected set.
            return value.ToString().IndexOfAny(invalidFileNameChars) == -1;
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
