using System;

namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    /// <summary>
    /// Exclude the field from the Signature Builder
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class IgnoreForSignatureAttribute : System.Attribute
    {
    }
}
