using System;
using System.Linq;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using Valdemex.Common.WCF.Extensions.BehaviorExtensions;

namespace Valdemex.StorageService.Contract.WCF
{
    public class JSONFaultBehavior : WebHttpBehavior
    {
        /// <summary>
        /// Does not call base, so JSONFaultErrorHandler is the only handler this behavior adds.
        /// </summary>
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new JSONFaultErrorHandler());
        }

        protected override QueryStringConverter GetQueryStringConverter(OperationDescription operationDescription)
        {
            // Only WebGet operations can get the advanced converter. All other operations keep the
            // default one.
            if (operationDescription.SyncMethod.GetCustomAttributes(typeof(WebGetAttribute), true).Length > 0)
            {
                //Determine if this WebGet operation has a nullable or array parameter
                var containsCollections 
                    = operationDescription.SyncMethod
                                          .GetParameters()
                                          .Where(p => (p.ParameterType.IsGenericType 
                                                       && p.ParameterType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                                       || p.ParameterType.IsArray) // a parameter is nullable or an array
                                          .Count() > 0; // true if at least one such parameter exists
                    
                // One nullable or array parameter is enough. For example, (int? page, string name)
                // switches the whole operation to AdvancedQueryStringConverter, because the
                // default converter does not parse such parameters.
                if (containsCollections)
                {
                    //If it does, return the advanced QueryStringConverter to properly parse the query string into these parameters
                    return new AdvancedQueryStringConverter();
                }
            }

            //If this is not a WebGet, or doesn't contain such parameters, do whatever base would do. 
            return base.GetQueryStringConverter(operationDescription);
        }
    }
}
