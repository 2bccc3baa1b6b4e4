namespace Valdemex.Common.Logging
{
    using System;

    /// <summary>
    /// Marks a service method whose arguments FaultManagementInterceptor writes into its error log,
    /// leaving out the parameters named in ExcludedParameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class AutoLogAttribute : Attribute
    {
        public string[] ExcludedParameters { get; set; }
    }
}
