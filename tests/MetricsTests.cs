/*
 * Drives the launcher's Metrics against the Python stub service and checks what reaches the stub
 * and the local metric file. Each test builds a Metrics with a fresh session id, the stub's data
 * folder, an Updater pointed at the stub URL and a callback that collects upload results. The test
 * then sends install, piece or update events in a fixed order and reads the results back. Tracking
 * lines and metric files are picked out by the session id, so tests that share one stub and folder
 * don't read each other's output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Valdemex.Launcher;
using Valdemex.Update;
using Xunit;

namespace Valdemex.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one StubServer and share it across every test in this class,
    /// so the data folder and tracking.jsonl hold output from several tests.
    /// </summary>
    public class MetricsTests : IClassFixture<StubServer>
    {
        private readonly StubServer stub;
        /// <summary>
        /// Filled by the upload callback and read by the tests. The lock in Create guards it in
        /// case the callback runs on another thread while the funnel test polls Count.
        /// </summary>
        private readonly List<UploadMetricsEventArgs> uploads = new List<UploadMetricsEventArgs>();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own session id to
        /// filter shared files by.
        /// </summary>
        private readonly string session = Guid.NewGuid().ToString();

        public MetricsTests(StubServer stub)
        {
            this.stub = stub;
        }

        /// <summary>
        /// The version string and start time are fixed test inputs; every reported upload result
        /// goes into uploads.
        /// </summary>
        private Metrics Create(Updater updater)
        {
            return new Metrics(session, "1.0.0.1", DateTime.UtcNow, stub.Data, updater,
                               (sender, e) => { lock (uploads) uploads.Add(e); }, "Direct");
        }

        /// <summary>
        /// Returns an empty array while the stub has not yet created tracking.jsonl, so a test that
        /// expects nothing tracked doesn't fail on a missing file.
        /// </summary>
        private string[] Tracked()
        {
            string path = Path.Combine(stub.Data, "tracking.jsonl");
            return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Contains(session)).ToArray() : new string[0];
        }

        [Fact]
        public void InstallerFunnelIsUploadedForANewInstall()
        {
            var metrics = Create(new Updater(stub.Url.TrimEnd('/')));
            // OnNewInstall must come before the installer-start event for the funnel to be sent;
            // the next test leaves it out and gets a skipped result instead.
            metrics.OnNewInstall();
            metrics.OnClickOnceInstallerStarts();
            metrics.UploadTracking("GRO", "FunnelTracking", true);

            // The upload is reported asynchronously here, so this polls up to 100 times at 50 ms
            // (about 5 seconds). Single then also fails if more than one result arrived.
            for (int i = 0; i < 100 && uploads.Count == 0; i++)
                Thread.Sleep(50);
            var upload = uploads.Single();
            Assert.True(upload.Result);
            Assert.Equal(InstallStatus.ClickOnceInstallerStarts, upload.MetricInstallStatus);

            // Each tracking line is a flat object of strings; its Message field is itself JSON
            // text holding the funnel record, so it is deserialized a second time.
            var entry = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(Tracked().Single());
            Assert.Equal("GRO", entry["GameTag"]);
            var funnel = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(entry["Message"]);
            Assert.Equal("ClickOnceInstallerStarts", funnel["installStatusValue"]);
            Assert.Equal(true, funnel["IsNewInstall"]);
        }

        [Fact]
        public void FunnelIsSkippedWhenNotANewInstall()
        {
            var metrics = Create(new Updater(stub.Url.TrimEnd('/')));
            metrics.OnClickOnceInstallerStarts();
            metrics.UploadTracking("GRO", "FunnelTracking", true);

            // There is no polling here: the skip is expected to be reported before UploadTracking
            // returns.
            var upload = uploads.Single();
            Assert.False(upload.Result);
            Assert.Equal("Skipped uploading as this is not a new installation", upload.ErrorMessage);
            // Gives any stray asynchronous upload time to reach the stub before checking that
            // nothing was tracked for this session.
            Thread.Sleep(300);
            Assert.Empty(Tracked());
        }

        /// <summary>
        /// Every peer has the same version layout (four pieces of 1024 bytes, 512 bytes uploaded);
        /// only type, speed and completed pieces vary.
        /// </summary>
        private static PeerInfo Peer(PeerType type, int speed, int completed)
        {
            return new PeerInfo { VersionName = "1.1", VersionSize = 4096, NumVersionPieces = 4, PieceSize = 1024,
                                  Type = type, DownloadSpeed = speed, VersionPiecesCompleted = completed, VersionDataBytesUploaded = 512 };
        }

        /// <summary>
        /// Forces the write to happen synchronously, then reads the UTF-16 file line by line. Each
        /// line is a record name, a space, then a JSON object, so it is split at the first space.
        /// ToDictionary throws if a record name repeats.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> WrittenRecords(Metrics metrics, out string[] order)
        {
            metrics.WriteStatsSync();
            var lines = File.ReadAllLines(Path.Combine(stub.Data, "Metrics_" + session + ".metric"), Encoding.Unicode);
            order = lines.Select(l => l.Split(' ')[0]).ToArray();
            return lines.ToDictionary(l => l.Split(' ')[0],
                                      l => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(l.Substring(l.IndexOf(' ') + 1)));
        }

        [Fact]
        public void PieceAndUploadStatisticsComeFromTheUpdater()
        {
            // SessionDownloaded (3072) shows up in DownloadStats, while SessionUpdateDownloaded
            // (2048) shows up as SessionDownloaded in FunnelTrackingStats.
            var updater = new Updater(stub.Url.TrimEnd('/')) { SessionDownloaded = 3072, SessionUpdateDownloaded = 2048, UpdateDownloadProgress = 75f, SessionDataUploaded = 900 };
            updater.PeerInfoList.AddRange(new[] { Peer(PeerType.WebSeed, 10, 1), Peer(PeerType.Peer, 5, 2), Peer(PeerType.Local, 0, 2) });
            var metrics = Create(updater);

            // One piece from each of WebSeed, Local and Peer gives one web, one Lpd and one peer
            // piece. The final VersionPiecesCompleted of 3 matches the completed count of the last
            // piece passed in.
            metrics.OnPieceRecieved(Peer(PeerType.WebSeed, 10, 1));
            metrics.OnPieceRecieved(Peer(PeerType.Local, 10, 2));
            // The peer is added between the second and third pieces, so only the third sample sees
            // it.
            updater.PeerInfoList.Add(Peer(PeerType.Local, 7, 2));
            metrics.OnPieceRecieved(Peer(PeerType.Peer, 10, 3));

            // One peer: speeds 100, 0 (left out of the average) and 50 give 100 + (50 - 100) / 2.
            updater.PeerInfoList = updater.PeerInfoList.Take(1).ToList();
            foreach (int speed in new[] { 100, 0, 50 })
            {
                updater.TotalDataUploadSpeed = speed;
                metrics.OnUpdate(updater);
            }

            string[] order;
            var records = WrittenRecords(metrics, out order);
            // Records are written in this fixed order.
            Assert.Equal(new[] { "DownloadStats", "UploadStats", "StartupStats", "LauncherStats", "FunnelTrackingStats" }, order);

            var download = records["DownloadStats"];
            Assert.Equal(1, download["SessionVersionWebPieces"]);
            Assert.Equal(1, download["SessionVersionLpdPieces"]);
            Assert.Equal(1, download["SessionVersionPeerPieces"]);
            Assert.Equal(3, download["VersionPiecesCompleted"]);
            Assert.Equal(3072, download["SessionDownloaded"]);
            Assert.Equal(false, download["HaveAllVersions"]);
            Assert.False(download.ContainsKey("NumUpdates"));

            var upload = records["UploadStats"];
            Assert.Equal(75, upload["SessionAverageUploadSpeed"]);
            // 512 is the VersionDataBytesUploaded of the one peer left in the list; 900 is the
            // Updater's SessionDataUploaded.
            Assert.Equal(512, upload["VersionUploaded"]);
            Assert.Equal(900, upload["SessionUploaded"]);

            // P2P samples: 1 active peer, then 1, then 2 (the Local peer at speed 7 joined): mean 1.33 rounds up.
            var funnel = records["FunnelTrackingStats"];
            Assert.Equal(1, funnel["AverageActiveWebSeedCount"]);
            Assert.Equal(2, funnel["AverageActiveP2PCount"]);
            Assert.Equal(2048, funnel["SessionDownloaded"]);
            Assert.Equal(session, records["StartupStats"]["SessionId"]);
        }
    }
}
