namespace Valdemex.Common.WCF.Extensions.BehaviorExtensions
{
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using log4net;
    using System.Reflection;
    using System.ServiceModel.Web;
    using System.Linq;

    public class WebHttpExtBehavior : WebHttpBehavior, IEndpointBehavior
    {
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // The base method is not called, so WebErrorHandler is the only error handler this
            // behavior adds.
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new WebErrorHandler());
        }

        protected override QueryStringConverter GetQueryStringConverter(OperationDescription operationDescription)
        {
            // Determine if array or nullable type
            bool hasAdvancedParams = false;

            // Determine query string parameters present for a method
            bool hasAttribute = operationDescription.SyncMethod.GetCustomAttributes(typeof(WebGetAttribute), true).Length > 0;

            // Only WebGet operations are inspected
            if (hasAttribute)
            {
                // Only WebGet operations are inspected. WebInvoke operations keep the default
                // converter even with array or nullable parameters.
                hasAdvancedParams = operationDescription.SyncMethod
                                                        .GetParameters()
                                                        .Where(p => (p.ParameterType.IsGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>)) || p.ParameterType.IsArray)
                                    .Count() > 0;

            }

            // Use the AdvancedQueryStringConverter for appropriate bundles of types defined in the method signature
            if (hasAdvancedParams)
            {
                // A new converter per qualifying operation. Operations with only plain parameters
                // keep the base converter.
                return new AdvancedQueryStringConverter();
            }

            // No advanced types present, no advanced converter needed. Pass down the stack.
            return base.GetQueryStringConverter(operationDescription);
        }
    }
}
