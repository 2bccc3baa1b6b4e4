/*
 * Reports to WCF that the transport encrypts and signs requests and responses and authenticates
 * both client and server, but gives no Windows client identity. Each property returns a fixed
 * value that never varies with configuration.
 */
using System.Net.Security;
using System.ServiceModel.Channels;

namespace Valdemex.Common.WCF.Extensions.TransportBinding
{
    public class SSLPassthroughSecurityCapabilities : ISecurityCapabilities
    {
        public ProtectionLevel SupportedRequestProtectionLevel
        {
            get { return ProtectionLevel.EncryptAndSign; }
        }

        public ProtectionLevel SupportedResponseProtectionLevel
        {
            get { return ProtectionLevel.EncryptAndSign; }
        }

        public bool SupportsClientAuthentication
        {
            get { return true; }
        }

        public bool SupportsClientWindowsIdentity
        {
            get { return false; }
        }

        public bool SupportsServerAuthentication
        {
            get { return true; }
        }
    }
}
