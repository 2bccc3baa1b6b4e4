/*
 * Downloads update patches over plain HTTP from a web-seed URL rather than from torrent peers, and
 * reports progress through the base downloader's callbacks. ConfigurePatch prepares the folders,
 * decides whether to resume or restart from marker files beside the torrent path, then builds and
 * registers an HttpDownload; StartDownload starts it together with a timer. Each timer tick runs
 * SendDownloadStats, which copies counters onto the patch and reports progress. The completion
 * event marks the patch downloaded and queues the next one, while an error message marks it
 * failed. Reset should run before a download starts so the timer has its interval and handler.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Valdemex.Grog.Update;
using Valdemex.Utils;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using MonoTorrent.Common;

namespace Valdemex.Update
{
    public class DirectDownloader : BaseDownloader
    {
        /// <summary>
        /// Every HttpDownload configured so far; ConfigurePatch adds entries and nothing here
        /// removes them, so the sums below cover all of them.
        /// </summary>
        private List<HttpDownload> _DownloaderList;

        /// <summary>
        /// Ticks once per second after Reset, driving SendDownloadStats.
        /// </summary>
        private System.Timers.Timer _Timer;

        /// <summary>
        /// Session bytes per second; it keeps its previous value whenever the elapsed time is zero.
        /// </summary>
        private double TotalDownloadSpeedLastInstant { get; set; }

        private List<HttpDownload> DownloaderList
        {
            get { return _DownloaderList; }
            set { _DownloaderList = value; }
        }

        public DirectDownloader(EventHandler<MessageCallbackArgs> onMessage, EventHandler<DownloadProgressCallbackArgs> onDownloadProgress)
            : base(onMessage, onDownloadProgress) 
        {
            _Timer = new System.Timers.Timer();
            DownloaderList = new List<HttpDownload>();
        }

        public override int TotalDownloadSpeed { get { return 0; } }

        public override int TotalUploadSpeed { get { return 0; } }

        public override int TotalDataUploadSpeed { get { return 0; } }

        public override long TotalDataBytesDownloaded { get { return 0; } }

        public override long TotalUploaded { get { return 0; } }

        public override long TotalDataBytesUploaded { get { return 0; } }

        public override long TotalDownloaded
        { 
            get
            {
                // Sums session bytes only, so bytes resumed from an earlier session are not
                // counted here.
                return this.DownloaderList.Sum(d => d.SessionBytesRead);
            }
        }

        public override int TotalDataDownloadSpeed { get { return (int)TotalDownloadSpeedLastInstant;} }

        public override void SetMaxDownloadSpeed(int bytesPerSecond)
        {
            // Not used

        }

        public override void SetMaxUploadSpeed(int bytesPerSecond)
        {
            // Not used
        }

        /// <summary>
        /// There are no peers over HTTP, so each call returns a new empty list.
        /// </summary>
        public override List<PeerInfo> ConnectionList
        {
            get
            {
                List<PeerInfo> peerInfoLst = new List<PeerInfo>();

                return peerInfoLst;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription when Reset is
        /// called repeatedly; otherwise stats would be sent more than once per tick.
        /// </summary>
        public override void Reset()
        {
            _Timer.Interval = 1000;
            _Timer.Stop();
            _Timer.Elapsed -= SendDownloadStats;
            _Timer.Elapsed += SendDownloadStats;
            StopDownload(this.CurrentDownload);
        }

        public override void ConfigurePatch(UpdaterPatch currentDownload, string packageName, string TargetDir, string WorkingDir, string VersionTarget)
        {
            string DownloadDataDir = string.Format(@"{0}\{1}\{2}", TargetDir, packageName, currentDownload.Version);
            IoUtils.CreateDirectoryStructure(DownloadDataDir);

            currentDownload.Initialize(DownloadDataDir, TargetDir);

            // Clears read-only on every file under TargetDir so later overwrites or deletes of
            // those files are not blocked.
            Array.ForEach(Directory.GetFiles(TargetDir, "*", SearchOption.AllDirectories), s => IoUtils.RemoveReadOnlyAttribute(s));

            // Without a web seed no HttpDownload is attached, and StartDownload then reports an
            // error.
            if (currentDownload.WebSeedUrls == null)
            {
                return;
            }

            if (currentDownload.WebSeedUrls.Count <= 0)
            {
                return;
            }

            // Only the first web-seed URL is used.
            Uri fileUri = new Uri(currentDownload.WebSeedUrls.First());

            string destFile =
                    string.Format(
                        @"{0}\{1}",
                        TargetDir,
                        currentDownload.Path);


            var httpDownload = new HttpDownload(fileUri, destFile);
            httpDownload.OnBeginNextPatchDownload += httpDownload_OnBeginNextPatchDownload;
            
            httpDownload.OnMessage += this.httpDownload_OnMessage;

            string timestampPath = currentDownload.TorrentPath + "timestamp";
            string webseedPath = currentDownload.TorrentPath + "webseeds";


            // Either marker file means an earlier session began, so the download resumes from the
            // existing file's length; otherwise the partial file is deleted and counting restarts
            // at zero.
            if (File.Exists(timestampPath) || File.Exists(webseedPath))
            {
                httpDownload.TotalBytesRead = File.Exists(destFile) ? new FileInfo(destFile).Length : 0;
            }
            else
            {
                IoUtils.ForceDeleteFiles(new string[] { destFile }, "DirectDownloader");

                httpDownload.TotalBytesRead = 0;
            }

            // The torrent's size is the denominator of the overall percentage in
            // SendDownloadStats.
            httpDownload.Size = currentDownload.TorrentManager.Torrent.Size;

            currentDownload.HttpDownload = httpDownload;

            SetTotalDownloadSpeedLastInstant(currentDownload);

            this.DownloaderList.Add(httpDownload);
        }

        protected override void StartDownload(UpdaterPatch currentDownload)
        {
            // A patch without a web seed has no HTTP download; it fails as a download error does.
            if (CurrentDownload.HttpDownload == null)
            {
                httpDownload_OnMessage(this, new MessageCallbackArgs(MessageType.Error, "No web seed for " + CurrentDownload.Version));
                return;
            }

            // The timer starts before the transfer so ticks cover all of it.
            _Timer.Start();

            CurrentDownload.HttpDownload.Start();
        }
        #region get event from HttpDownload
        private void httpDownload_OnMessage(object sender, MessageCallbackArgs args)
        {
            InvokeMessage(args);

            // Besides forwarding the message, an error marks the patch failed and hands it back to
            // the base queue.
            if (args.Type == MessageType.Error)
            {
                CurrentDownload.State = PatchState.Error;
                InvokeQueuePatch(CurrentDownload);
            }
        }

        #endregion get event from HttpDownload
        public override void StopDownload(UpdaterPatch currentDownload)
        {
            // Stops every registered download, not only the one for the given patch.
            foreach (var manager in this.DownloaderList)
            {
                manager.Stop();
            }
            _Timer.Stop();
        }

     

        private void SendDownloadStats(object sender, EventArgs e)
        {
            if (CurrentDownload.HttpDownload == null)
                return;

            SetTotalDownloadSpeedLastInstant(CurrentDownload);

            var totalBytesRead = this.DownloaderList.Sum(x => x.TotalBytesRead);
            var totalSize = this.DownloaderList.Sum(x => x.Size);

            // Casting to double first avoids integer division; 30,000,000 read of 120,000,000
            // total gives 25.
            double totalDownload = (double)totalBytesRead/totalSize*100;

            // Per-patch percent comes from the download's Progress fraction; piece count, peers
            // and hashing have no meaning over HTTP.
            InvokeDownloadProgress(new DownloadProgressCallbackArgs(
                            percentComplete: CurrentDownload.HttpDownload.Progress * 100.0,
                            totalBytesReadPercentComplete: totalDownload,
                            version: CurrentDownload != null ? CurrentDownload.Version : "flhgflhfgkankfbhjvcfg",
                            pieceHash: CurrentDownload.TorrentManager.Torrent.InfoHash,
                            pieceCount: 0,
                            peers: null,
                            isHashing: false));
        }

        private void httpDownload_OnBeginNextPatchDownload(object sender, EventArgs e)
        {
            // Stopping the timer first means no tick fires after this final report of the finished
            // values.
            _Timer.Stop();
            SendDownloadStats(sender, e);

            CurrentDownload.State = PatchState.Downloaded;
            InvokeMessage(new MessageCallbackArgs(MessageType.Info, "Download finished " + CurrentDownload.Version));
            InvokeQueuePatchAndBeginNextPatchDownload(CurrentDownload);
        }


        private void SetTotalDownloadSpeedLastInstant(UpdaterPatch currentDownload)
        {
            currentDownload.TotalDownloaded = currentDownload.HttpDownload.TotalBytesRead;
            currentDownload.SessionDownloaded = currentDownload.HttpDownload.SessionBytesRead;

            string timestampPath = currentDownload.TorrentPath + "timestamp";

            // The marker is created once the first bytes arrive; its presence makes a later
            // ConfigurePatch resume instead of deleting the file.
            if (!File.Exists(timestampPath) && currentDownload.SessionDownloaded > 0)
            {
                File.Create(timestampPath).Dispose();
            }

            if (currentDownload.HttpDownload.TimeElapsedInSeconds != 0)
            {
                // For example, 5,000,000 session bytes over 4 seconds gives 1,250,000 bytes per
                // second.
                TotalDownloadSpeedLastInstant = currentDownload.HttpDownload.SessionBytesRead /
                    currentDownload.HttpDownload.TimeElapsedInSeconds;
            }
        }

    }
}
