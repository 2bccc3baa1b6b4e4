/*
 * Turns any exception thrown by a WCF web HTTP service into a JSON reply with a matching HTTP
 * status. ProvideFault picks one of three shapes. A FaultException sends its Detail object, with
 * 400 for a SenderFault and 500 otherwise. A FormatException sends its message as an
 * invalid-parameter text with 400. Anything else is logged as a warning and gets a fixed
 * internal-error text with 500.
 */
using System;
using log4net;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Net;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;

namespace Valdemex.Common.WCF.Extensions.BehaviorExtensions
{
    /// <summary>
    /// WebErrorHandler that allows a WebHttpService to throw FaultObject message. See <see cref="WebHttpServiceErrorHandlerBehavior">WebHttpServiceErrorHandlerBehavior</see> help page for more details.
    /// </summary>
    public class WebErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            // Returning true tells the dispatcher the error has been handled, so it does not abort
            // the session or instance context.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            //Is the error a FaultException.
            if (error is FaultException)
            {
                //Get the Detail property of the exception using reflection
                System.Reflection.PropertyInfo detailProperty = error.GetType().GetProperty("Detail");
                //Get the value of the property. A plain FaultException, or one without a detail,
                //gets the generic ReceiverFault.
                object detail = (detailProperty != null ? detailProperty.GetGetMethod().Invoke(error, null) : null) ?? ReceiverFault.GenerateUnexpectedReceiverFault();
                // The serializer is built from the detail's runtime type, so the body of a
                // FaultException<T> is written as T's JSON.
                fault = Message.CreateMessage(version, string.Empty, detail, new DataContractJsonSerializer(detail.GetType()));
                //Map detail to message body using Json.

                //Set the message body format to Json.
                WebBodyFormatMessageProperty messageProperty = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                // Marking the body format as JSON makes the web encoder write the message as JSON
                // rather than XML.
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, messageProperty);
                //Return the HTTP status matching the fault type.
                HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();
                responseMessageProperty.Headers.Add("Content-type", "application/json");
                // For example, a FaultException<SenderFault> yields 400 Bad Request, and any other
                // detail type yields 500.
                if (detail is SenderFault)
                    responseMessageProperty.StatusCode = HttpStatusCode.BadRequest;
                else
                    responseMessageProperty.StatusCode = HttpStatusCode.InternalServerError;
                responseMessageProperty.StatusDescription = "See fault object for more information.";
                fault.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
            }
            else if (error is FormatException)
            {
                // The exception text is echoed both as the JSON string body and as the HTTP status
                // description.
                fault = Message.CreateMessage(version, string.Empty, "Invalid parameter : " + error.Message, new DataContractJsonSerializer(typeof(string)));
                WebBodyFormatMessageProperty messageProperty = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, messageProperty);
                HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();
                responseMessageProperty.StatusCode = HttpStatusCode.BadRequest;
                responseMessageProperty.StatusDescription = "Invalid parameter : " + error.Message;
                fault.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
            }
            else
            {
                // The full exception is logged, but only a fixed message reaches the client, so
                // the client never sees the exception's text.
                m_Logger.WarnFormat("Exception should not be thrown directly to the client. Please include FaultManagement in your service. Error: {0}", error);
                fault = Message.CreateMessage(version, string.Empty, "An internal error occurred.", new DataContractJsonSerializer(typeof(string)));
                WebBodyFormatMessageProperty messageProperty = new WebBodyFormatMessageProperty(WebContentFormat.Json);
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, messageProperty);
                HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();
                responseMessageProperty.StatusCode = HttpStatusCode.InternalServerError;
                responseMessageProperty.StatusDescription = "An internal error occurred.";
                fault.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
            }
        }

        /// <summary>
        /// A single static logger is shared by every handler instance.
        /// </summary>
        private static ILog m_Logger = LogManager.GetLogger(typeof(WebErrorHandler));
    }
}
