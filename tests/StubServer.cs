/*
 * Starts the Python stub services as a child process on a loopback port, with a fresh temporary
 * data folder, and removes both on Dispose. The constructor runs in a set order: it creates the
 * data folder, picks the port, writes onlineconfig.json and update.json, starts python3, and waits
 * for the stub's first output line before returning. The assembly attribute turns off parallel
 * test runs, because tests change process-wide state such as WebRequest.DefaultWebProxy and the
 * registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Valdemex.Tests
{
    /// <summary>
    /// Starts stubs/services.py on a free loopback port with a fresh data folder, for one test class.
    /// </summary>
    public class StubServer : IDisposable
    {
        /// <summary>
        /// These keys, products and buckets are handed to the stub on its command line; tests use
        /// the same constants to sign requests and check answers.
        /// </summary>
        public const string ApiKey = "test-key";
        public const string PrivateKey = "test-private";
        public const string Product = "11111111-2222-3333-4444-555555555555";
        public const string OtherApiKey = "other-key";
        public const string OtherProduct = "66666666-7777-8888-9999-000000000000";
        /// <summary>
        /// Sent to the stub as base64.
        /// </summary>
        public static readonly byte[] Token = { 1, 2, 3 };

        private readonly Process process;

        public StubServer() : this(false) { }

        /// <summary>
        /// blocked lists this machine's address, so the update and online config services answer 403.
        /// </summary>
        protected StubServer(bool blocked)
        {
            // A new GUID folder under the temp path keeps separate stub instances from sharing
            // files.
            Data = Path.Combine(Path.GetTempPath(), "valdemex-stub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Url = FreeUrl();
            // "pelmevel" points StorageServiceURL at this stub; "locked" has a token and no
            // parameters.
            File.WriteAllText(Path.Combine(Data, "onlineconfig.json"),
                "{\"pelmevel\": {\"parameters\": [{\"Name\": \"StorageServiceURL\", \"Values\": [\"" + Url + "\"]}]}," +
                " \"locked\": {\"token\": \"secret\", \"parameters\": []}}");
            // Copies tests/update.json from the repository. The blocked list can only be swapped
            // in if the source contains exactly "\"blocked\": []".
            File.WriteAllText(Path.Combine(Data, "update.json"), File.ReadAllText(Path.Combine(RepositoryRoot(), "tests", "update.json"))
                .Replace("\"blocked\": []", blocked ? "\"blocked\": [\"127.0.0.1\"]" : "\"blocked\": []"));

            string script = Path.Combine(RepositoryRoot(), "stubs", "services.py");
            // Passes the port, data folder, base64 token, two accounts (api key, private key,
            // product) and four buckets owned by test-key. Standard output is redirected so it can
            // be read below.
            process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" --port {1} --data \"{2}\" --token {3} --account {4}:{5}:{6} --account {7}:other-private:{8}" +
                " --bucket {4}:keep --bucket {4}:drop --bucket {4}:content --bucket {4}:reports",
                              script, new Uri(Url).Port, Data, Convert.ToBase64String(Token), ApiKey, PrivateKey, Product, OtherApiKey, OtherProduct))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the stub writes its first line, so tests don't send requests before the
            // stub has produced output.
            process.StandardOutput.ReadLine();
        }

        public string Url { get; private set; }
        public string Data { get; private set; }

        /// <summary>
        /// An address on a loopback port that nothing listens on.
        /// </summary>
        public static string FreeUrl()
        {
            // Port 0 lets the system pick a free port, which is read back and released at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public static string RepositoryRoot()
        {
            // Walks up from the test binaries' folder until one contains stubs/services.py.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "services.py")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            // Kills the stub if it is still running, then waits for it to exit before deleting the
            // data folder and everything in it.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            Directory.Delete(Data, true);
        }
    }
}

namespace Valdemex.Tests
{
    /// <summary>
    /// A stub that lists this machine's address as blocked; tests create it in a using block so it
    /// is disposed after use.
    /// </summary>
    public class BlockedStubServer : StubServer
    {
        public BlockedStubServer() : base(true) { }
    }
}
