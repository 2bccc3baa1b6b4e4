using System;
using System.IO.Pipes;
using System.Threading;
using System.IO;

namespace Valdemex.Ipc
{
    public class Server
    {
        /// <summary>
        /// Used both for the pipe's in and out buffers and for the first receive buffer, which
        /// Connection.Read grows for a longer request.
        /// </summary>
        const int BufferSize = 4095;

        private string PipeName { get; set; }
        private int NumThreads { get; set; }
        private bool IsRunning { get; set; }

        private Thread[] servers;
        private MessageHandler messageHandler;
    
        public Server(string pipeName, int numThreads, MessageHandler messageHandler)
        {
            PipeName = pipeName;
            NumThreads = numThreads;
            // Threads are created once and a Thread can only be started once, so after Stop the
            // same Server cannot be started again.
            servers = new Thread[NumThreads];
            this.messageHandler = messageHandler;
            IsRunning = false;

            for (int i = 0; i < NumThreads; ++i)
            {
                servers[i] = new Thread(ServerThread);
                servers[i].IsBackground = true;
            }
        }

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;
            for (int i = 0; i < NumThreads; ++i)
            {
                servers[i].Start();
            }
        }

        public void Stop()
        {
            // A server that is not running has no worker to wake or wait for.
            if (!IsRunning)
            {
                return;
            }
            // Must be cleared before connecting the bait clients so each woken thread sees it
            // false and leaves its loop.
            IsRunning = false;

            // Kicks the named pipes out of their blocking wait.  Assumes that we won't spin along faster than the server threads spin up.
            for (int i = 0; i < NumThreads; ++i)
            {
                try
                {
                    // One connection per thread: each wakes one thread blocked in
                    // WaitForConnection, which then exits without reading.
                    using (NamedPipeClientStream bait = new NamedPipeClientStream(PipeName))
                    {
                        bait.Connect(100);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Error][Ipc.Server] Stop failed " + ex.Message);
                }
            }

            // Polls with 250 ms joins until every thread has ended; a thread stuck elsewhere keeps
            // Stop waiting indefinitely.
            int activeServers = NumThreads;
            while (activeServers > 0)
            {
                for (int i = 0; i < NumThreads; ++i)
                {
                    if (servers[i] != null)
                    {
                        if (servers[i].Join(250))
                        {
                            servers[i] = null;
                            activeServers--;
                        }
                    }
                }
            }
        }

        private void ServerThread(object data)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;

            NamedPipeServerStream pipeStream = null;
            try
            {
                // Every worker opens its own instance of the same name, so up to NumThreads
                // clients can be served at once.
                pipeStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                                   PipeTransmissionMode.Message, PipeOptions.None,
                                   BufferSize, BufferSize);

                byte[] buf = new byte[BufferSize];
                MessageStream okMessage = new MessageStream("ok");

                // Use a blocking wait.
                while (IsRunning)
                {
                    pipeStream.WaitForConnection();

                    // Set by Stop; the connection that woke this thread is a bait and gets no
                    // reply.
                    if (!IsRunning) 
                    { 
                        break; 
                    }

                    try
                    {
                        var conn = new Connection(pipeStream);

                        // The request is parsed from the whole buffer, so bytes left over from an
                        // earlier, longer request can follow the current one.
                        conn.Read(ref buf);
                        MessageStream responseMessage = null;
                        using (MemoryStream memoryStream = new MemoryStream(buf))
                        {
                            using (BinaryReader reader = new BinaryReader(memoryStream))
                            {
                                responseMessage = messageHandler(new MessageStream(reader));
                            }
                        }

                        // A handler returning null still sends a reply, the "ok" string, because the
                        // client always waits for one.
                        if (responseMessage == null)
                        {
                            responseMessage = okMessage;
                        }
                        conn.Write(responseMessage.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // A failed request, from the handler or a broken pipe, is only logged; the
                        // worker goes on with the next client.
                        Console.WriteLine("[Error][Ipc.Server] Request failed on thread[{0}]. {1}", 
                            threadId, ex.Message);
                    }

                    try
                    {
                        // Frees this instance for the next client; a failure is only logged and
                        // the loop carries on.
                        pipeStream.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("[Info][Ipc.Server] Failed to disconnect client on thread[{0}]. {1}", 
                            threadId, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside a request, such as a failed pipe creation or wait, ends
                // this worker for good; the others keep running.
                Console.WriteLine("[Error][Ipc.Server] {0}", ex.Message);
            }
            finally
            {
                if (pipeStream != null)
                {
                    pipeStream.Close();
                    pipeStream = null;
                    Console.WriteLine("[Info][Ipc.Server] Stopped server on thread[{0}]", threadId);
                }
            }
        }
    }
}
