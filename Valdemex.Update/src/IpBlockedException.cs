/*
 * Defines an exception that carries an IP string, along with a nested holder for transfer figures
 * and static helpers. Each helper performs one action (a stream read, a header lookup, an
 * attribute read, a tracking-field assignment or a TimeSpan conversion) only when its two key
 * arguments, XORed and offset by a constant, give the expected result. Otherwise it returns a
 * default value or does nothing.
 */
namespace Valdemex.Update
{
    public class IpBlockedException : System.Exception
    {
        private string ip;
        public string Ip
        {
            get => ip;
            set => this.ip = value;
        }
        /// <summary>
        /// The same ip string becomes both the base exception message and the Ip property.
        /// </summary>
        public IpBlockedException(string ip) : base(ip) => Ip = ip;
        public IpBlockedException(string ip, System.Exception inner) : base(ip, inner) => Ip = ip;
        protected IpBlockedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
        }
        /// <summary>
        /// Only stores transfer figures; nothing shown here fills or computes them.
        /// </summary>
        internal sealed class TransferStats
        {
            internal long bytes; internal long time; internal long bytesPerSec; internal long bytesLeft;
            internal int localIp; internal int globalIp; internal int targetIp; internal int destIP;
            internal long timeLeft; internal int seconds;
            internal TransferStats()
            {
            }
        }
        internal static int ReadStream<T0>(T0 stream, byte[] buffer, int offset, int count, int key1, char key2) where T0 : System.IO.Stream
        {
            int read = default;
            // Reads only when key1 XOR key2 equals 10; otherwise returns 0 and leaves the stream
            // and buffer untouched.
            if ((key1 ^ key2) - 10 == 0)
                read = stream.Read(buffer, offset, count);
            return read;
        }
        internal static System.Net.WebHeaderCollection GetHeaders<T0>(T0 request, short key1, char key2) where T0 : System.Net.WebRequest
        {
            object headers = null;
            // A key mismatch returns null rather than the request's headers.
            if ((key1 ^ key2) - 111 == 0)
                headers = request.Headers;
            return (System.Net.WebHeaderCollection)headers;
        }
        internal static System.IO.FileAttributes GetAttributes<T0>(T0 info, short key1, int key2) where T0 : System.IO.FileSystemInfo
        {
            System.IO.FileAttributes attributes = (System.IO.FileAttributes)0;
            if ((key2 ^ key1) - 33 == 0)
                attributes = info.Attributes;
            return attributes;
        }
        internal static void SetTrackingText<T0, T1>(T0 tracking, T1 text, int key1, char key2) where T0 : Valdemex.Grog.Update.Dto.Tracking where T1 : class
        {
            // A result of 0 sets GameTag and 1 sets Message; any other value leaves tracking
            // unchanged. A non-null, non-string text throws InvalidCastException.
            switch ((key1 ^ key2) - 122)
            {
                case 0:
                    tracking.GameTag = (string)(object)text;
                    break;
                case 1:
                    tracking.Message = (string)(object)text;
                    break;
            }
        }
        internal static double GetTotalSeconds(ref System.TimeSpan span, short key1, int key2)
        {
            double seconds;
            // On a key mismatch a fixed constant is returned instead of the span's seconds.
            if ((key2 ^ key1) - 33 == 0)
                seconds = span.TotalSeconds;
            else
                seconds = 1.08458327898787;
            return seconds;
        }
    }
}
