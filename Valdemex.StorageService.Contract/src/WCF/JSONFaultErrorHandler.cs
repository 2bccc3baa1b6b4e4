using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;
using System.ServiceModel.Channels;
using log4net;

namespace Valdemex.StorageService.Contract.WCF
{
    public class JSONFaultErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Log for this class.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger(typeof (JSONFaultErrorHandler));

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            string message;
            HttpStatusCode statusCode = HttpStatusCode.InternalServerError;

            // IF the exception is a fault exception, the error detail and contructing a specialized http answer for this error.
            if (error is FaultException)
            {
                var property = error.GetType().GetProperty("Detail");
                // A plain FaultException, or one without a detail, gets the generic ReceiverFault.
                var detail = (property != null ? property.GetGetMethod().Invoke(error, null) : null) ?? ReceiverFault.GenerateUnexpectedReceiverFault();
                fault = Message.CreateMessage(version, string.Empty, detail, new DataContractJsonSerializer(detail.GetType()));
                // Set the default message of the response
                message = "See fault object for more information.";
                // Depending on the error type, set the correct status code. Sender faults stay 500
                // as well: the JSON fault client reads only a 500 reply as a fault.
                if (detail is SenderFault)
                {
                    statusCode = HttpStatusCode.InternalServerError;
                }
                else
                {
                    statusCode = HttpStatusCode.InternalServerError;
                }
            }
            else if (error is FormatException)
            {
                statusCode = HttpStatusCode.BadRequest;
                message = "Invalid parameter : " + error.Message;
                fault = Message.CreateMessage(version, string.Empty, "Invalid parameter : " + error.Message, new DataContractJsonSerializer(typeof(string)));
            }
            else
            {
                logger.WarnFormat("Exception should not be thrown directly to the client. Please include FaultManagement in your service. Error: {0}", error);
                statusCode = HttpStatusCode.InternalServerError;
                message = "An internal error occurred.";
                fault = Message.CreateMessage(version, string.Empty, "An internal error occurred.", new DataContractJsonSerializer(typeof(string)));
            }

            // Set the http answer header.
            HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();
            responseMessageProperty.Headers.Add("Content-type", "application/json");
            responseMessageProperty.StatusCode = statusCode;
            responseMessageProperty.StatusDescription = message;

            // Set the http response to add a json serializer.
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            fault.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
        }
    }
}
