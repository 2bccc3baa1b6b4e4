namespace Microsoft.Test.CommandLineParsing
{
    using System;

    /// <summary>
    /// Indicates that a field is required (optional by default)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class RequiredAttribute : Attribute
    {
    }
}
