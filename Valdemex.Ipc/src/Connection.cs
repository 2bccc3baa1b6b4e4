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
        /// Loops until the whole message is in; each Read goes on after the bytes already read,
        /// and a message longer than the buffer grows it.
        /// </summary>
        public int Read(ref byte[] buffer)
        {
            int size = 0;
            do
            {
                if (size == buffer.Length)
                    System.Array.Resize(ref buffer, buffer.Length * 2);
                size += Pipe.Read(buffer, size, buffer.Length - size);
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
