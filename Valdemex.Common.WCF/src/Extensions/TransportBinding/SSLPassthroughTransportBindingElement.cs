/*
 * HTTP transport binding element that reports security capabilities of its own and offers a
 * transport token assertion. GetProperty answers an ISecurityCapabilities request with a new
 * SSLPassthroughSecurityCapabilities and hands every other request to the HTTP base. Clone goes
 * through the protected copy constructor so the copy stays this derived type and keeps the
 * GetProperty override.
 */
namespace Valdemex.Common.WCF.Extensions.TransportBinding
{
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Xml;

    public class SSLPassthroughTransportBindingElement : HttpTransportBindingElement, ITransportTokenAssertionProvider, IPolicyExportExtension
    {
        public override T GetProperty<T>(BindingContext context)
        {
            if (typeof(T) == typeof(ISecurityCapabilities))
            {
                return (T)(object)new SSLPassthroughSecurityCapabilities();
            }
            else
            {
                return base.GetProperty<T>(context);
            }
        }

        public SSLPassthroughTransportBindingElement()
        {
        }

        protected SSLPassthroughTransportBindingElement(SSLPassthroughTransportBindingElement elementToBeCloned)
            : base(elementToBeCloned)
        {
        }

        /// <summary>
        /// The clone keeps every base HTTP setting of this element.
        /// </summary>
        public override BindingElement Clone()
        {
            return new SSLPassthroughTransportBindingElement(this);
        }

        #region ITransportTokenAssertionProvider Implementation

        /// <summary>
        /// Used only as a factory for the assertion element; each call creates a new element from
        /// it.
        /// </summary>
        XmlDocument doc = new XmlDocument();
        /// <summary>
        /// Nothing in the shown code changes this, so the assertion always carries
        /// RequireClientCertificate set to true.
        /// </summary>
        bool requireClientCertificate = true;

        /// <summary>
        /// Required to support ITransportTokenAssertionProvider
        /// </summary>
        /// <returns></returns>
        public System.Xml.XmlElement GetTransportTokenAssertion()
        {
            XmlElement propagateSslElement = doc.CreateElement("sp", "policy", "http://schemas.xmlsoap.org/ws/2005/07/securitypolicy");
            propagateSslElement.SetAttribute("RequireClientCertificate", requireClientCertificate ? "true" : "false");
            return propagateSslElement;
        }

        #endregion

        #region IPolicyExportExtension Implementation

        /// <summary>
        /// Left empty, so exporting metadata adds no policy assertions of its own.
        /// </summary>
        public void ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
        {
        }

        #endregion
    }
}
