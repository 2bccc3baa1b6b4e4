using System;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Valdemex.StorageService.Contract.WCF
{
    public class WebHttpJSONFaultChannelFactory<TChannel> : ChannelFactory<TChannel>
         where TChannel : class
    {
        public WebHttpJSONFaultChannelFactory(Uri remoteAddress) :
                                                 base(GetDefaultBinding(remoteAddress),
                                                 remoteAddress != null ? new EndpointAddress(remoteAddress) : null)
        {
        }

        protected override void OnOpening()
        {
            // With no endpoint the fault behavior is not added and base.OnOpening is skipped.
            if (Endpoint != null)
            {
                //Add custom web http behavior to handle a JSON Fault exception
                if (Endpoint.Behaviors.Find<WebHttpJSONFaultBehavior>() == null)
                {
                    Endpoint.Behaviors.Add(new WebHttpJSONFaultBehavior());
                }

                base.OnOpening();
            }
        }

        /// <summary>
        /// Create a binding to get the format from the request url.
        /// </summary>
        /// <param name="remoteAddress">The WCF URL</param>
        /// <returns>A WebHttpBinding or a WebHttpBinding with transportSecurity depending of the uri scheme.</returns>
        private static Binding GetDefaultBinding(Uri remoteAddress)
        {
            // Any scheme other than http or https, or no address at all, yields no binding.
            if (remoteAddress == null || (remoteAddress.Scheme != Uri.UriSchemeHttp && remoteAddress.Scheme != Uri.UriSchemeHttps))
            {
                return null;
            }
            if (remoteAddress.Scheme == Uri.UriSchemeHttp)
            {
                return new WebHttpBinding();
            }

            // Https uses transport security with no client credential, so TLS protects the channel
            // but the caller sends no HTTP authentication.
            var httpsBinding = new WebHttpBinding { Security = { Mode = WebHttpSecurityMode.Transport } };
            httpsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            return httpsBinding;
        }
    }
}
