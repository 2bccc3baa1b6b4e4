namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System;

    /// <summary>
    /// Denotes throwable exception type allow client to get the original exception.
    /// </summary>
    public class FaultManagementAttribute : Attribute
    {
        /// <summary>
        /// Get/Set Allowed Exception Type
        /// </summary>
        public Type AllowedExceptionType { get; set; }
    }
}
