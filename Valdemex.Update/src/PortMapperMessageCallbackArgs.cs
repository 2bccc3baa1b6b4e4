/*
 * Carries a text message as event data, storing it in the state field rather than in a field of
 * its own. Also hosts static wrappers for file checks, endpoint ports, Min and TimeSpan, and a
 * nested class that pairs a torrent engine with a number.
 */
namespace Valdemex.Update {
    public class PortMapperMessageCallbackArgs : System.EventArgs {
        private TorrentDownloader.a state;
        public string Message {
            get { return state.Ⴄ; }
            private set { state.Ⴄ = value; }
        }
        public PortMapperMessageCallbackArgs(string message) {
            Message = message;
        }
        /// <summary>
        /// A path that is not a string becomes null through as, and File.Exists then returns false.
        /// </summary>
        internal static bool FileExists<T>(T path) where T : class {
            return System.IO.File.Exists(path as string);
        }
        internal static int GetPort<T>(T endPoint) where T : System.Net.IPEndPoint {
            return endPoint.Port;
        }
        internal static long Min(long first, long second) {
            return System.Math.Min(first, second);
        }
        internal static System.TimeSpan FromMilliseconds(double milliseconds) {
            return System.TimeSpan.FromMilliseconds(milliseconds);
        }
        internal sealed class EngineContext {
            internal MonoTorrent.Client.ClientEngine Engine;
            internal double Value;
        }
    }
}
