namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Text;
    using Castle.Core;
    using Castle.Core.Interceptor;
    using Castle.DynamicProxy;
    using log4net;
    using log4net.Core;
    using Valdemex.Common.Logging;
    using System.Reflection;

    /// <summary>
    /// Handle error mgmt. Implements Castle Interceptor for AOP magic. 
    /// </summary>
    [Transient]
    [DebuggerStepThrough]
    public class FaultManagementInterceptor : IInterceptor, IOnBehalfAware
    {
        /// <summary>
        /// Both fields are set in SetInterceptedComponentModel. Intercept dereferences them without
        /// a null check. Being transient, each intercepted component has its own instance.
        /// </summary>
        private ILog m_Logger;
        private FaultManagementAttribute m_FaultManagementAttribute;

        /// <summary>
        /// Lookup attributes for declared faults
        /// </summary>
        /// <param name="invocation"></param>
        public void Intercept(IInvocation invocation)
        {
            try
            {
                // Proceed with call into actual class
                invocation.Proceed();
            }
            catch (Exception exc)
            {
                // Should not handle this exception if method is not a service contract operation
                if (invocation.Method.GetCustomAttributes(typeof(OperationContractAttribute), true).Length == 0)
                {
                    // Methods without OperationContract rethrow unchanged and are not logged.
                    throw;
                }

                // The allowed type and its subclasses reach the client as thrown and are logged
                // only at Debug. With no allowed type set, nothing is let through.
                if (m_FaultManagementAttribute.AllowedExceptionType != null &&
                   (exc.GetType().Equals(m_FaultManagementAttribute.AllowedExceptionType) ||
                   exc.GetType().IsSubclassOf(m_FaultManagementAttribute.AllowedExceptionType)))
                {
                    // Re-Throw exception because its an allowed exception
                    m_Logger.Debug("Error while calling method " + invocation.Method.Name, exc);
                    throw;
                }

                // Look if we have an attribute for and override on the exception level definition
                Level exceptionLogLevel = Level.Error;
                // Inherit is true, so a level set on a base exception class also applies to
                // derived exceptions. Only the first attribute found is used.
                object[] customAttributes = exc.GetType().GetCustomAttributes(typeof(ExceptionLevelAttribute), true);
                if (customAttributes.Length > 0)
                    exceptionLogLevel = ((ExceptionLevelAttribute)customAttributes[0]).ConcreteLogLevel;

                // Log Exception so we can know what went wrong server-side
                m_Logger.Logger.Log(m_Logger.GetType(), exceptionLogLevel, BuildErrorMessage(invocation), exc);

                // Exception has been logged out, we can safely throw a common exception at the client
                throw ReceiverFault.GenerateUnexpectedReceiverFaultException();
            }
        }

        private string BuildErrorMessage(IInvocation invocation)
        {
            // Read from the implementation's method, not the interface method. Without it, only
            // the method name is logged.
            AutoLogAttribute attr = (AutoLogAttribute)Attribute.GetCustomAttribute(invocation.MethodInvocationTarget, typeof(AutoLogAttribute));

            StringBuilder sb = new StringBuilder();

            sb.Append("An unexpected error occured while calling method ").Append(invocation.Method.Name);

            if (attr != null)
            {
                // Excluded parameters
                string[] excludedParameters = attr.ExcludedParameters;

                // Add the parameters
                sb.Append(" {");

                ParameterInfo[] parametersInfos = invocation.Method.GetParameters();

                bool first = true;

                for (int i = 0; i < parametersInfos.Length; i++)
                {
                    // Excluded names are matched exactly and case-sensitively against parameter
                    // names.
                    if (excludedParameters == null || Array.IndexOf<string>(excludedParameters, parametersInfos[i].Name) == -1)
                    {
                        if (!first)
                        {
                            sb.Append(", ");
                        }

                        // Arguments use ToString, and a null argument appends nothing. Example:
                        // "An unexpected error occured while calling method GetUser {id=5,
                        // name=}".
                        sb.Append(parametersInfos[i].Name).Append("=").Append(invocation.Arguments[i]);

                        first = false;
                    }
                }

                sb.Append("}");
            }

            return sb.ToString();
        }

        public void SetInterceptedComponentModel(ComponentModel target)
        {
            // Get custom attributes for fault management
            object[] faultAttributes =
              target.Implementation.GetCustomAttributes(typeof(FaultManagementAttribute), true);
            // The implementation must carry FaultManagementAttribute. Otherwise indexing [0]
            // throws IndexOutOfRangeException.
            this.m_FaultManagementAttribute = (FaultManagementAttribute)faultAttributes[0];

            // Grab logger based on component model
            this.m_Logger = LogManager.GetLogger(target.Implementation);
        }
    }
}
