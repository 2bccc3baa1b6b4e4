/*
 * Holds one manifest record (a name, a size and two byte arrays) and hosts static helpers that
 * each forward a single call to string.Format, a MonoTorrent listener or engine, or a hash
 * algorithm.
 */
namespace Valdemex.Update.Internal {
    internal sealed class ManifestEntry {
        public string Name;
        public long Size;
        public byte[] Hash;
        public byte[] SecondHash;
        /// <summary>
        /// The format is cast with as, so a non-string yields null, which string.Format rejects
        /// with ArgumentNullException.
        /// </summary>
        internal static string Format<T0, T1, T2>(T0 format, T2 first, T1 second) where T0 : class {
            return string.Format(format as string, first, second);
        }
        internal static System.Net.IPEndPoint GetEndpoint<T0>(T0 listener) where T0 : MonoTorrent.Client.Listener {
            return listener.Endpoint;
        }
        internal static void StopAll<T0>(T0 engine) where T0 : MonoTorrent.Client.ClientEngine {
            engine.StopAll();
        }
        internal static void Initialize<T0>(T0 algorithm) where T0 : System.Security.Cryptography.HashAlgorithm {
            algorithm.Initialize();
        }
    }
}
