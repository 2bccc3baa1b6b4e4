/*
 * Sends a serialized MessageStream to a named pipe on the local machine and can pass the reply to
 * a handler. Each public Send turns the message into bytes and queues SenderThread on the thread
 * pool. The call therefore returns before the exchange happens, and separate sends have no
 * ordering between them. The worker opens a new pipe for each message, writes the request through
 * Connection, reads one reply and closes the pipe on every path. Failures are only printed to the
 * console.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Valdemex.Ipc
{
    public class Client
    {
        /// <summary>
        /// Same size as the server's buffer; Connection.Read grows the receive buffer for a longer
        /// reply.
        /// </summary>
        const int BufferSize = 4095;

        private string PipeName { get; set; }

        public Client(string serverPipeName)
        {
            PipeName = serverPipeName;
        }

        public void Send(MessageStream messageStream)
        {
            Send(messageStream.ToArray(), null);
        }

        public void Send(MessageStream messageStream, MessageHandler messageHandler)
        {
            Send(messageStream.ToArray(), messageHandler);
        }

        class Message
        {
            public MessageHandler handler;
            public byte[] data;

            public Message(byte[] data, MessageHandler handler)
            {
                this.data = data;
                this.handler = handler;
            }
        }

        private void Send(byte[] message, MessageHandler messageHandler)
        {
            // The handler travels with the bytes inside a Message because the pool callback takes
            // a single state object.
            ThreadPool.QueueUserWorkItem(SenderThread, new Message(message, messageHandler));
        }

        private void SenderThread(object state)
        {
            NamedPipeClientStream clientPipe = null;
            try
            {
                var message = (Message)state;

                clientPipe = new NamedPipeClientStream(".", PipeName, 
                    PipeDirection.InOut, PipeOptions.None);
                // 1 s timeout for pipe connect
                clientPipe.Connect(1000);
                // The read mode is set after Connect because it needs a connected pipe;
                // Connection.Read relies on message mode to know where the reply ends.
                clientPipe.ReadMode = PipeTransmissionMode.Message;

                var conn = new Connection(clientPipe);
                conn.Write(message.data);
                              
                byte[] buf = new byte[BufferSize];
                int size = conn.Read(ref buf);
                // The handler's return value is discarded on this side. An empty reply, or a send
                // made without a handler, skips reading the reply.
                if(size > 0 && message.handler != null)
                {
                    using (MemoryStream memoryStream = new MemoryStream(buf))
                    {
                        using (BinaryReader reader = new BinaryReader(memoryStream))
                        {
                            message.handler(new MessageStream(reader));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Error][Ipc.Client] Sending failed. {0}", ex.Message);
            }
            finally
            {
                if (clientPipe != null)
                {
                    clientPipe.Close();
                    clientPipe = null;
                }
            }
        }
    }
}
