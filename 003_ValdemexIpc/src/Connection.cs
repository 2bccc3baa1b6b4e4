using System.IO.Pipes;

namespace Valdemex.Ipc
{
    public class Connection
    {
        private PipeStream Pipe { get; set; }

        public Connection(PipeStream pipe)
        {
            Pipe = pipe;
        }

        /// <summary>
        /// Loops until the whole message is in; each Read starts at offset 0, so with a message
        /// longer than the buffer later chunks overwrite earlier ones while the returned total
        /// still counts them all.
        /// </summary>
        public int Read(byte[] buffer)
        {
            int size = 0;
            do
            {
                size += Pipe.Read(buffer, 0, buffer.Length);
            } while (!Pipe.IsMessageComplete);
            return size;
        }

        public void Write(byte[] buffer)
        {
            Pipe.Write(buffer, 0, buffer.Length);
            // Blocks until the other end has read everything, so the writer does not move on or
            // close first.
            Pipe.WaitForPipeDrain();
        }
    }
}
