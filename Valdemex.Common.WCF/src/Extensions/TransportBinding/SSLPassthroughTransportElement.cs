/*
 * Lets the SSL passthrough transport be declared in configuration. It reuses
 * HttpTransportElement's settings but names and creates SSLPassthroughTransportBindingElement in
 * place of the plain HTTP element.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Valdemex.Common.WCF.Extensions.TransportBinding
{
    public class SSLPassthroughTransportElement : HttpTransportElement
    {
        public override Type BindingElementType
        {
            get { return typeof(SSLPassthroughTransportBindingElement); }
        }

        protected override TransportBindingElement CreateDefaultBindingElement()
        {
            return new SSLPassthroughTransportBindingElement();
        }
    }
}
