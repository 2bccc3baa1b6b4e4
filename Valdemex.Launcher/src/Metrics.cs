/*
 * Collects launcher telemetry for one session and saves it two ways: as JSON lines in a
 * per-session log file, and as a funnel-tracking upload. The constructor fills shared static
 * identity fields (machine, MAC, session, version, source), and every record type copies these
 * when it is built, so the constructor has to run before any record is created. Event methods
 * called by the launcher and updater change per-version download and upload records, a startup
 * record, a launcher record and one funnel record, each guarded by a lock on the object itself.
 * WriteStatsSync or WriteStatsAsync rewrites the whole log file from these records, and
 * UploadTracking sends the funnel record through the updater's service on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;
using System.Threading;
using System.Diagnostics;

using Valdemex.Utils;
using Valdemex.Update;

namespace Valdemex.Launcher
{
    /// <summary>
    /// Instances share the static identity and clock fields, so constructing a second Metrics
    /// overwrites the values that new records of the first one would copy.
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// Not started at construction, so Elapsed stays zero until SetServerTimeAtStartup starts
        /// it, and until then every UtcNowString call returns serverTimeAtStartup unchanged.
        /// </summary>
        private static Stopwatch timerSinceStartup = new Stopwatch();
        /// <summary>
        /// Base instant for all timestamps; it holds the machine's UTC clock when the type is first
        /// used and is replaced by SetServerTimeAtStartup.
        /// </summary>
        private static DateTime serverTimeAtStartup = DateTime.UtcNow;

        /// <summary>
        /// Per-version download record, one per VersionName, created when the first piece of that
        /// version arrives and written as a DownloadStats line.
        /// </summary>
        private class VersionDownloadStats
        {
            public VersionDownloadStats(PeerInfo peerInfo)
            {
                // PersonaId is 0 in every record type here, and no method of this class changes
                // it.
                this.PersonaId = 0;
                this.ComputerName = Metrics.ComputerName;
                this.MacAddr = Metrics.MacAddress;
                this.SessionId = Metrics.SessionId;
                this.SessionStartTime = Metrics.StartTime;
                this.SessionEndTime = "";
                // The record is built lazily by GetVersionDownloadStats, so the start time is the
                // arrival of this version's first piece; the end time starts out equal and moves
                // forward with each later piece.
                this.DownloadStartTime = UtcNowString();
                this.DownloadEndTime = this.DownloadStartTime;
                this.LauncherVersionId = Metrics.LauncherVersion;
                this.DistributionSource = Metrics.Source;
                this.VersionId = peerInfo.VersionName;
                this.VersionSize = peerInfo.VersionSize;
                this.NumVersionPieces = peerInfo.NumVersionPieces;
                this.VersionPieceSize = peerInfo.PieceSize;
                this.SessionVersionLpdPieces = 0;
                this.SessionVersionPeerPieces = 0;
                this.SessionVersionWebPieces = 0;
                this.VersionPiecesCompleted = 0;
                this.SessionDownloaded = 0;
                this.SessionAverageDownloadSpeed = 0;
                this.HaveAllVersions = false;
                this.NumUpdates = 0;
                // This is the value that stands: true only when the source is "steam" compared
                // ignoring case, so "Steam" gives true while null or any other text gives false.
                this.HaveAllVersions = String.Compare(Metrics.Source, "steam", true) == 0;
            }

            /// <summary>
            /// Counts the piece under the source that delivered it: web seed, local peer or remote
            /// peer; any other PeerType adds to none of the three counters.
            /// </summary>
            public void UpdatePieceStats(PeerInfo peerInfo)
            {
                if (peerInfo.Type == PeerType.WebSeed)
                    this.SessionVersionWebPieces += 1;
                else if (peerInfo.Type == PeerType.Local)
                    this.SessionVersionLpdPieces += 1;
                else if (peerInfo.Type == PeerType.Peer)
                    this.SessionVersionPeerPieces += 1;

                // Completed pieces are copied from the peer info rather than counted here, so this
                // value follows the updater's own tally.
                this.VersionPiecesCompleted = peerInfo.VersionPiecesCompleted;
            }

            public long PersonaId { get; set; }
            public string ComputerName { get; set; }
            public string MacAddr { get; set; }
            public string SessionId { get; set; }
            public string SessionStartTime { get; set; }
            public string SessionEndTime { get; set; }
            public string DownloadStartTime { get; set; }
            public string DownloadEndTime { get; set; }
            public string LauncherVersionId { get; set; }
            public string DistributionSource { get; set; }
            public string VersionId { get; set; }
            public long VersionSize { get; set; }
            public int NumVersionPieces { get; set; }
            public int VersionPieceSize { get; set; }
            public int SessionVersionLpdPieces { get; set; }
            public int SessionVersionPeerPieces { get; set; }
            public int SessionVersionWebPieces { get; set; }
            public int VersionPiecesCompleted { get; set; }
            public long SessionDownloaded { get; set; }
            public int SessionAverageDownloadSpeed { get; set; }
            public bool HaveAllVersions { get; set; }
            /// <summary>
            /// JavaScriptSerializer leaves this out of the JSON; no method of this class increments
            /// it for download records.
            /// </summary>
            [ScriptIgnore]
            public int NumUpdates { get; set; }
        }

        /// <summary>
        /// Per-version upload record, one per VersionName, refreshed by OnUpdate for each peer in
        /// the updater's list and written as an UploadStats line.
        /// </summary>
        private class VersionUploadStats
        {
            /// <summary>
            /// All byte and speed figures start at zero; VersionId comes from the peer that first
            /// reported this version.
            /// </summary>
            public VersionUploadStats(PeerInfo peerInfo)
            {
                this.PersonaId = 0;
                this.ComputerName = Metrics.ComputerName;
                this.MacAddr = Metrics.MacAddress;
                this.SessionId = Metrics.SessionId;
                this.SessionStartTime = Metrics.StartTime;
                this.SessionEndTime = "";
                this.LauncherVersionId = Metrics.LauncherVersion;
                this.DistributionSource = Metrics.Source;
                this.VersionId = peerInfo.VersionName;
                this.VersionUploaded = 0;
                this.SessionUploaded = 0;
                this.SessionAverageUploadSpeed = 0;
                this.NumUpdates = 0;
            }

            public long PersonaId { get; set; }
            public string ComputerName { get; set; }
            public string MacAddr { get; set; }
            public string SessionId { get; set; }
            public string SessionStartTime { get; set; }
            public string SessionEndTime { get; set; }
            public string LauncherVersionId { get; set; }
            public string DistributionSource { get; set; }
            public string VersionId { get; set; }
            public long VersionUploaded { get; set; }
            public long SessionUploaded { get; set; }
            public int SessionAverageUploadSpeed { get; set; }
            /// <summary>
            /// Left out of the JSON; counts the updates that saw a nonzero upload speed and is the
            /// divisor of the running average in UpdateUploadStats.
            /// </summary>
            [ScriptIgnore]
            public int NumUpdates { get; set; }
        }

        /// <summary>
        /// Identity-only record written as the StartupStats line; SetServerTimeAtStartup restamps
        /// its SessionStartTime.
        /// </summary>
        private class StartupStats
        {
            public StartupStats()
            {
                PersonaId = 0;
                ComputerName = Metrics.ComputerName;
                MacAddr = Metrics.MacAddress;
                SessionId = Metrics.SessionId;
                SessionStartTime = Metrics.StartTime;
                LauncherVersionId = Metrics.LauncherVersion;
                DistributionSource = Metrics.Source;
            }

            public long PersonaId { get; set; }
            public string ComputerName { get; set; }
            public string MacAddr { get; set; }
            public string SessionId { get; set; }
            public string SessionStartTime { get; set; }
            public string LauncherVersionId { get; set; }
            public string DistributionSource { get; set; }
        }

        /// <summary>
        /// Launcher session record holding the first start-button enable and press times, the
        /// new-install flag and the end time, written as the LauncherStats line.
        /// </summary>
        private class LauncherStats
        {
            public LauncherStats()
            {
                PersonaId = 0;
                ComputerName = Metrics.ComputerName;
                MacAddr = Metrics.MacAddress;
                SessionId = Metrics.SessionId;
                SessionStartTime = Metrics.StartTime;
                SessionEndTime = "";
                LauncherVersionId = Metrics.LauncherVersion;
                DistributionSource = Metrics.Source;
                // An empty string means the event has not happened yet; OnStartButtonEnable and
                // OnStartButtonPress fill each time only while it is still empty.
                StartButtonEnableTime = "";
                StartButtonPressTime = "";
                IsNewInstall = false;
            }

            public long PersonaId { get; set; }
            public string ComputerName { get; set; }
            public string MacAddr { get; set; }
            public string SessionId { get; set; }
            public string SessionStartTime { get; set; }
            public string SessionEndTime { get; set; }
            public string LauncherVersionId { get; set; }
            public string DistributionSource { get; set; }
            public string StartButtonEnableTime { get; set; }
            public string StartButtonPressTime { get; set; }
            public bool IsNewInstall { get; set; }
        }

        /// <summary>
        /// The one funnel record, both written to the log and serialized as the UploadTracking
        /// payload; installStatus holds only the latest install step reached.
        /// </summary>
        private class FunnelTrackingStats
        {
            public FunnelTrackingStats()
            {
                Username = string.Empty;
                ComputerName = Metrics.ComputerName;
                MacAddr = Metrics.MacAddress;
                SessionId = Metrics.SessionId;
                SessionStartTime = Metrics.StartTime;
                // Starts at the session start, and the step methods move it forward, so it shows
                // when the record last changed.
                SessionCurrentTime = Metrics.StartTime;
                DownloadStartTime = string.Empty;
                DownloadEndTime = string.Empty;
                LauncherVersionId = Metrics.LauncherVersion;
                DistributionSource = Metrics.Source;
                SteamId = 0;
                IsNewInstall = false;
                installStatus = InstallStatus.None;
                HaveAllVersions = String.Compare(Metrics.Source, "steam", true) == 0;
                
            }

            public string Username { get; set; }
            public string ComputerName { get; set; }	
            public string MacAddr {get; set;}	
            public string SessionId {get; set;}	
            public string SessionStartTime {get; set;}
            public string SessionCurrentTime {get; set;}
            public string DownloadStartTime {get; set;}
            public string DownloadEndTime {get; set;}
            public string LauncherVersionId {get; set;}
            public int AverageActiveWebSeedCount { get; set; }
            public int AverageActiveP2PCount { get; set; }
            public long SessionDownloaded { get; set; }
            public bool HaveAllVersions {get; set; }
            public string DistributionSource {get; set; }
            public ulong SteamId { get; set; }
            public bool IsNewInstall {get; set; }
            /// <summary>
            /// Read-only, but the serializer still emits it, so the JSON carries the status by name
            /// next to the installStatus property.
            /// </summary>
            public string installStatusValue
            {
                get { return installStatus.ToString(); }
            }
            public InstallStatus installStatus { get; set; }
        }

        /// <summary>
        /// Raised once per UploadTracking call: on the caller's thread when the upload is skipped,
        /// otherwise on a pool thread after the service call returns or throws.
        /// </summary>
        public event EventHandler<UploadMetricsEventArgs> OnUploadMetricsComplete;
        /// <summary>
        /// Set by OnNewInstall and never cleared here; UploadTracking checks it when told to upload
        /// only for new installs.
        /// </summary>
        private bool isNewInstall = false;
        /// <summary>
        /// Keyed by VersionName and locked as a whole while read or changed; entries are added and
        /// never removed.
        /// </summary>
        private Dictionary<string, VersionDownloadStats> versionDownloadStats = new Dictionary<string, VersionDownloadStats>();
        private Dictionary<string, VersionUploadStats> versionUploadStats = new Dictionary<string, VersionUploadStats>();
        private StartupStats startupStats = null;
        private LauncherStats launcherStats = null;
        private FunnelTrackingStats funnelStats = null;
        /// <summary>
        /// Active peer-count samples; a download update adds one only when at least one peer of
        /// that type is active, and the funnel averages are means of every sample so far.
        /// </summary>
        List<int> ActiveWebSeedsCountList = new List<int>();
        List<int> ActiveP2PCountList = new List<int>();
        private Updater updater = null;
        /// <summary>
        /// Fixed by the constructor from logDir and SessionId.
        /// </summary>
        private string LogFilePath { get; set; }

        /// <summary>
        /// Serializes whole-file writes so two writers cannot mix their output in the same log
        /// file.
        /// </summary>
        private object logFileLock = new object();
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        #region Public Methods

        #region Simple Models

        /// <summary>
        /// The static identity fields are set before the record objects are built, because the
        /// record constructors copy them; in the other order the records would carry a previous
        /// instance's values or nulls.
        /// </summary>
        public Metrics(
            string sessionId,
            string launcherVersion,
            DateTime startTime,
            string logDir,
            Updater update,
            EventHandler<UploadMetricsEventArgs> uploadMetricCompleteHandler,
            string source)
        {
            Metrics.ComputerName = System.Environment.MachineName;
            Metrics.SessionId = sessionId;
            Metrics.StartTime = DateTimeUtils.GetIso8601DateTimeUtc(startTime);
            Metrics.LauncherVersion = launcherVersion;
            // Null when no network interface is up; MacAddr then appears as null in every record.
            Metrics.MacAddress = GetMacAddress();
            Metrics.Source = source;

            this.startupStats = new StartupStats();
            this.launcherStats = new LauncherStats();
            this.funnelStats = new FunnelTrackingStats();
            this.updater = update;
            // One file per session; for example, logDir C:\Logs and session id s1 give
            // C:\Logs\Metrics_s1.metric, and each write replaces the file's contents.
            this.LogFilePath = string.Format(@"{0}\Metrics_{1}.metric", logDir, Metrics.SessionId);
            this.OnUploadMetricsComplete = uploadMetricCompleteHandler;
        }

        /// <summary>
        /// Function which resets the time counter stopwatch to the value passed as parameter
        /// </summary>
        /// <param name="dateTime">date to be used as initial time by stopwatch</param>
        public void SetServerTimeAtStartup(DateTime dateTime)
        {
            // The field is static, so this moves the clock for every instance.
            serverTimeAtStartup = dateTime;
            timerSinceStartup.Reset();

            //need to set these here so there is no mismatch with current time reflected on the logs
            Metrics.StartTime = UtcNowString();
            // Right after Reset the elapsed time is zero, so StartTime is exactly the given
            // dateTime formatted. Only the startup and launcher records are restamped; funnelStats
            // and any version records already built keep the value they copied earlier.
            startupStats.SessionStartTime = Metrics.StartTime;
            launcherStats.SessionStartTime = Metrics.StartTime;
            // Started last, so every later timestamp is dateTime plus the time elapsed since this
            // call.
            timerSinceStartup.Start();
        }

        /// <summary>
        /// Called once per piece; all bookkeeping happens in UpdateDownloadStats.
        /// </summary>
        public void OnPieceRecieved(PeerInfo peerInfo)
        {
            UpdateDownloadStats(peerInfo);
        }

        /// <summary>
        /// Refreshes only the funnel record's download window and totals; DownloadStartTime is set
        /// on the first segment and then kept.
        /// </summary>
        public void OnSegmentReceived()
        {
            lock (this.funnelStats)
            {
                if (string.IsNullOrEmpty(this.funnelStats.DownloadStartTime))
                {
                    this.funnelStats.DownloadStartTime = UtcNowString();
                }

                this.funnelStats.DownloadEndTime = UtcNowString();
                // Takes the updater's update-download total, while the per-version records take
                // SessionDownloaded.
                this.funnelStats.SessionDownloaded = this.updater.SessionUpdateDownloaded;
                // True only when progress is exactly 100 percent.
                this.funnelStats.HaveAllVersions = this.updater.UpdateDownloadProgress == 100f;
            }
        }

        /// <summary>
        /// Refreshes an upload record for each peer in the updater's current list; several peers of
        /// one version update the same record in turn.
        /// </summary>
        public void OnUpdate(Updater updater)
        {
            List<PeerInfo> peerInfoList = updater.PeerInfoList;
            foreach (PeerInfo peerInfo in peerInfoList)
            {
                this.UpdateUploadStats(updater, peerInfo);
            }
        }

        /// <summary>
        /// Stamps one shared end time on every record and writes the log on the calling thread. It
        /// then asks for the funnel upload, which goes out only if OnNewInstall was called this
        /// session.
        /// </summary>
        public void OnSessionEnd()
        {
            string now = UtcNowString();

            lock (this.versionDownloadStats)
            {
                foreach (var versionDownloadStat in this.versionDownloadStats)
                {
                    versionDownloadStat.Value.SessionEndTime = now;
                }
            }

            lock (this.versionUploadStats)
            {
                foreach (var versionUploadStat in this.versionUploadStats)
                {
                    versionUploadStat.Value.SessionEndTime = now;
                }
            }

            lock (this.launcherStats)
            {
                this.launcherStats.SessionEndTime = now;
            }

            lock (this.funnelStats)
            {
                this.funnelStats.SessionCurrentTime = now;
            }

            // The file is written before the upload is queued, so it holds the final state even if
            // the upload fails.
            WriteStatsSync();
            // Uploads under tag GRO with tracking type FunnelTracking; the true argument limits
            // the upload to new installs.
            UploadTracking("GRO", "FunnelTracking", true);
        }

        /// <summary>
        /// Clears both button times so the next enable and press are recorded again for the new
        /// version.
        /// </summary>
        public void OnNewVersion()
        {
            lock (this.launcherStats)
            {
                this.launcherStats.StartButtonEnableTime = "";
                this.launcherStats.StartButtonPressTime = "";
            }
        }

        /// <summary>
        /// Copies the flag into the launcher and funnel records; the flag also allows uploads that
        /// require a new install.
        /// </summary>
        public void OnNewInstall()
        {
            isNewInstall = true;

            lock (this.launcherStats)
            {
                this.launcherStats.IsNewInstall = isNewInstall;
            }
            lock (this.funnelStats)
            {
                this.funnelStats.IsNewInstall = isNewInstall;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        /// <summary>
        /// The enable time keeps its first value, while the funnel status and current time change
        /// on every call.
        /// </summary>
        public void OnStartButtonEnable()
        {
            lock (this.launcherStats)
            {
                if (string.IsNullOrEmpty(this.launcherStats.StartButtonEnableTime))
                {
                    this.launcherStats.StartButtonEnableTime = UtcNowString();
                }
            }
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.StartButtonEnabled;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        /// <summary>
        /// Works like OnStartButtonEnable: the first press time is kept, and each call sets the
        /// funnel status to StartButtonPress.
        /// </summary>
        public void OnStartButtonPress()
        {
            lock (this.launcherStats)
            {
                if (string.IsNullOrEmpty(this.launcherStats.StartButtonPressTime))
                {
                    this.launcherStats.StartButtonPressTime = UtcNowString();
                }
            }
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.StartButtonPress;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        /// <summary>
        /// This method and the step methods after it each replace installStatus with their own step
        /// and refresh SessionCurrentTime, so only the most recent step stays in the record.
        /// </summary>
        public void OnClickOnceInstallerStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.ClickOnceInstallerStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnClickOnceInstallerEnds()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.ClickOnceInstallerEnds;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnLauncherStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.LauncherStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnDirectoryWindowStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.DirectoryWindowStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }


        public void OnDirectoryWindowEnds()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.DirectoryWindowEnds;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }


        public void OnEulaWindowStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.EulaWindowStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnEulaRejected()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.EulaRejected;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnEulaAccepted()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.EulaAccepted;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnEulaWindowEnds()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.EulaWindowEnds;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnMajorDownloadStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.MajorDownloadStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnMajorDownloadEnds()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.MajorDownloadEnds;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnMinorDownloadStarts()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.MinorDownloadStarts;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }

        public void OnMinorDownloadEnds()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.MinorDownloadEnds;
                this.funnelStats.SessionCurrentTime = UtcNowString();
                // Refreshed from the updater when the minor download ends; true only when progress
                // is exactly 100 percent.
                this.funnelStats.HaveAllVersions = this.updater.UpdateDownloadProgress == 100f;
            }
        }

        public void OnClientStarted()
        {
            lock (this.funnelStats)
            {
                this.funnelStats.installStatus = InstallStatus.ClientStarted;
                this.funnelStats.SessionCurrentTime = UtcNowString();
            }
        }
        #endregion Simple Models


        public void SetUsername(string userName)
        {
            lock (this.funnelStats)
            {
                this.funnelStats.Username = userName;
                this.funnelStats.SessionCurrentTime = UtcNowString();
                // We don't update session end time because that's too many sets and this is in every record (thus we don't wait for session end)
            }
        }

        /// <summary>
        /// Overwrites any earlier id; the record holds 0 until this is called.
        /// </summary>
        public void SetSteamId(ulong steamId)
        {
            lock (this.funnelStats)
            {
                this.funnelStats.SteamId = steamId;
                this.funnelStats.SessionCurrentTime = UtcNowString();
                // We don't update session end time because that's too many sets and this is in every record (thus we don't wait for session end)
            }
        }

        /// <summary>
        /// Returns at once; the write runs on a pool thread, and WriteStatsToFile swallows any
        /// error there.
        /// </summary>
        public void WriteStatsAsync()
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                WriteStatsSync();
            });
        }

        public void WriteStatsSync()
        {
            // Only allow one thread at a time to write metric logs at a time
            lock (logFileLock)
            {
                WriteStatsToFile(this.LogFilePath);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Overwrites the file as UTF-16 text with one line per record, in the order download,
        /// upload, startup, launcher, funnel. Each line is a tag, a space and the record's JSON,
        /// and each record's lock is held only while its lines are written.
        /// </summary>
        void WriteStatsToFile(string filePath)
        {
            TextWriter textWriter = null;
            // Exceptions from opening, serializing or writing are caught below and discarded, so a
            // failed write leaves a partial or empty file and the caller is not told.
            try
            {
                textWriter = new StreamWriter(filePath, false, Encoding.Unicode);
                
                lock (this.versionDownloadStats)
                {
                    foreach (var versionDownloadStat in this.versionDownloadStats)
                    {
                        textWriter.WriteLine(string.Format("DownloadStats {0}", serializer.Serialize(versionDownloadStat.Value)));
                    }
                }

                lock (this.versionUploadStats)
                {
                    foreach (var uploadStat in this.versionUploadStats)
                    {
                        textWriter.WriteLine(string.Format("UploadStats {0}", serializer.Serialize(uploadStat.Value)));
                    }
                }

                lock (this.startupStats)
                {
                    textWriter.WriteLine(string.Format("StartupStats {0}", serializer.Serialize(this.startupStats)));
                }

                lock (this.launcherStats)
                {
                    textWriter.WriteLine(string.Format("LauncherStats {0}", serializer.Serialize(this.launcherStats)));
                }

                lock(this.funnelStats)
                {
                    textWriter.WriteLine(string.Format("FunnelTrackingStats {0}", serializer.Serialize(this.funnelStats)));
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after an exception, so the buffered text is flushed and the file
                // handle is released.
                if (textWriter != null)
                {
                    textWriter.Close();
                    textWriter = null;
                }
            }
        }

        /// <summary>
        /// Gets the tracking metrics ready to publish
        /// </summary>
        public void UploadTracking(string gameTag, string trackingType, bool isUploadOnNewInstall)
        {
            // The payload and status are captured here, before the new-install check and before
            // queuing, so the upload sends the state as of this call even if funnelStats changes
            // afterwards. Both are read under the funnelStats lock, so they form one state.
            string sendValue;
            InstallStatus installStepStatus;
            lock (this.funnelStats)
            {
                sendValue = serializer.Serialize(this.funnelStats);
                installStepStatus = this.funnelStats.installStatus;
            }

            //if we expect this funnel to run only on new install, escape if user is not new
            if (isUploadOnNewInstall && !this.isNewInstall)
            {
                if (OnUploadMetricsComplete != null)
                {
                    // A skip is reported as not completed, with a message, so handlers see exactly
                    // one event either way.
                    OnUploadMetricsComplete(this, new UploadMetricsEventArgs(installStepStatus, false, "Skipped uploading as this is not a new installation"));
                }
                return;
            }

            // The service call runs on a pool thread; if it throws, completed becomes false and
            // the error is the exception message, so the handler still fires once.
            ThreadPool.QueueUserWorkItem(o =>
            {
                bool completed;
                string error = string.Empty;
                try
                {
                    completed = updater.UpdateService.Tracking(gameTag, trackingType, sendValue);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    completed = false;
                }

                if (OnUploadMetricsComplete != null)
                {
                    OnUploadMetricsComplete(this, new UploadMetricsEventArgs(installStepStatus, completed, error));
                }
            });
        }

        /// <summary>
        /// The version lock is released before the funnel lock is taken, so this method never holds
        /// the two locks together.
        /// </summary>
        void UpdateDownloadStats(PeerInfo peerInfo)
        {
            lock (this.versionDownloadStats)
            {
                // Creates the version's record when its first piece arrives.
                var stats = GetVersionDownloadStats(peerInfo);
                stats.DownloadEndTime = UtcNowString();
                stats.UpdatePieceStats(peerInfo);
                stats.SessionDownloaded = this.updater.SessionDownloaded;
                stats.HaveAllVersions = this.updater.UpdateDownloadProgress == 100f;
            }

            lock (this.funnelStats)
            {
                if (string.IsNullOrEmpty(this.funnelStats.DownloadStartTime))
                {
                    this.funnelStats.DownloadStartTime = UtcNowString();
                }
                this.funnelStats.DownloadEndTime = UtcNowString();
                this.funnelStats.SessionDownloaded = this.updater.SessionUpdateDownloaded;
                // Each call may add a sample to each list, and both averages are recomputed here.
                this.funnelStats.AverageActiveWebSeedCount = GetAveragePeerCount(peerType => { return (peerType == PeerType.WebSeed); }, ActiveWebSeedsCountList);
                this.funnelStats.AverageActiveP2PCount = GetAveragePeerCount(peerType => { return (peerType == PeerType.Peer || peerType == PeerType.Local); }, ActiveP2PCountList);
                this.funnelStats.HaveAllVersions = this.updater.UpdateDownloadProgress == 100f;
            }
        }

        /// <summary>
        /// Counts the peers with a positive download speed that pass the condition, adds that count
        /// to the list and returns the ceiling of the mean of all samples; samples 2 and 3, for
        /// example, give 2.5, returned as 3. When no matching peer is active, nothing is added and
        /// 0 is returned, even if earlier samples exist.
        /// </summary>
        int GetAveragePeerCount(Func<PeerType, bool> peerTypeCondition, List<int> peerCountList)
        {
            int averagePeerCount = 0; // value bigger than 0 only if there are some seeding/leeching peers
            // Locks the sample list so that adding a sample and reading the average happen as one
            // step.
            lock (peerCountList)
            {
                if (updater.PeerInfoList.Count > 0)
                {
                    var activePeerCount = updater.PeerInfoList.Where(o => (o.DownloadSpeed > 0 && peerTypeCondition(o.Type))).Count();
                    if (activePeerCount > 0)
                    {
                        peerCountList.Add(activePeerCount);
                        averagePeerCount = (int)Math.Ceiling(peerCountList.Average());
                    }
                }
            }

            return averagePeerCount;
        }

        /// <summary>
        /// Keeps a running integer mean of the updater's total upload speed over the updates where
        /// it was positive; updates with zero speed leave both the average and the count unchanged.
        /// </summary>
        void UpdateUploadStats(Updater updater, PeerInfo peerInfo)
        {
            lock (this.versionUploadStats)
            {
                VersionUploadStats versionUploadStat = GetVersionUploadStats(peerInfo);
                int currentUploadSpeed = updater.TotalDataUploadSpeed;
                if (currentUploadSpeed > 0)
                {
                    versionUploadStat.NumUpdates += 1;
                    // Incremental mean, avg += (speed - avg) / n, using integer division. Speeds
                    // 100 then 50 give 100 at n=1 and 100 + (-50)/2 = 75 at n=2; a third speed of
                    // 80 gives 75 + 5/3 = 76.
                    versionUploadStat.SessionAverageUploadSpeed += (currentUploadSpeed - versionUploadStat.SessionAverageUploadSpeed) / versionUploadStat.NumUpdates;
                }
                // Both byte totals are copied from the updater rather than added up here, so they
                // repeat its latest values.
                versionUploadStat.VersionUploaded = peerInfo.VersionDataBytesUploaded;
                versionUploadStat.SessionUploaded = updater.SessionDataUploaded;
            }
        }

        /// <summary>
        /// Runs only under the versionDownloadStats lock that UpdateDownloadStats holds; the lookup
        /// and insert here take no lock of their own.
        /// </summary>
        VersionDownloadStats GetVersionDownloadStats(PeerInfo peerInfo)
        {
            string versionName = peerInfo.VersionName;
            if (versionDownloadStats.ContainsKey(versionName))
            {
                return versionDownloadStats[versionName];
            }

            VersionDownloadStats stats = new VersionDownloadStats(peerInfo);
            versionDownloadStats.Add(versionName, stats);
            return stats;
        }

        /// <summary>
        /// Runs only under the versionUploadStats lock that UpdateUploadStats holds; the lookup and
        /// insert here take no lock of their own.
        /// </summary>
        VersionUploadStats GetVersionUploadStats(PeerInfo peerInfo)
        {
            string versionName = peerInfo.VersionName;
            if (versionUploadStats.ContainsKey(versionName))
            {
                return versionUploadStats[versionName];
            }

            VersionUploadStats stats = new VersionUploadStats(peerInfo);
            versionUploadStats.Add(versionName, stats);
            return stats;
        }

        /// <summary>
        /// Returns the physical address of the first interface reported as up, as hex digits
        /// without separators, or null when no interface is up.
        /// </summary>
        private string GetMacAddress()
        {
            return (from nic in NetworkInterface.GetAllNetworkInterfaces() where nic.OperationalStatus == OperationalStatus.Up select nic.GetPhysicalAddress().ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Adds the stopwatch's elapsed time to the server start time and formats the result as ISO
        /// 8601 UTC through DateTimeUtils, so once SetServerTimeAtStartup has run, timestamps
        /// follow the server clock instead of the machine clock.
        /// </summary>
        private static string UtcNowString()
        {
            return DateTimeUtils.GetIso8601DateTimeUtc(serverTimeAtStartup.Add(timerSinceStartup.Elapsed));
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// Shared by all instances and set by the constructor; records copy these values when they
        /// are built, so later changes do not reach existing records.
        /// </summary>
        static string ComputerName { get; set; }
        static string SessionId { get; set; }

        static string StartTime { get; set; }

        static string LauncherVersion { get; set; }

        static string MacAddress { get; set; }

        static string Source { get; set; }

        #endregion
    }
}
