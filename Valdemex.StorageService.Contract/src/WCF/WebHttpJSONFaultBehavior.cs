/*
 * Turns HTTP 500 replies into thrown FaultExceptions: this behavior adds itself as the client
 * message inspector, and each such reply's JSON body is read through
 * FaultExceptionDataContractSurrogate into a FaultException<SenderFault> or
 * FaultException<ReceiverFault>.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Valdemex.StorageService.Contract.WCF
{
    public class WebHttpJSONFaultBehavior : WebHttpBehavior, IClientMessageInspector
    {
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            HttpResponseMessageProperty httpResponse = reply.Properties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty;
            // Any other status leaves the reply untouched.
            if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                using (var reader = reply.GetReaderAtBodyContents())
                {
                    // The surrogate maps FaultException to its error number, description and
                    // sender flag contract.
                    var faultJsonSerializer = new DataContractJsonSerializer(
                        typeof(FaultException),
                        new Type[0],
                        int.MaxValue,
                        false,
                        new FaultExceptionDataContractSurrogate(),
                        false);

                    var exception = faultJsonSerializer.ReadObject(reader) as FaultException;
              
                    throw exception;
                }
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        /// <summary>
        /// Base is not called, so WebHttpBehavior's default client error inspector is replaced by
        /// this instance.
        /// </summary>
        protected override void AddClientErrorInspector(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }
    }
}
