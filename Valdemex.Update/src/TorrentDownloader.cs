/*
 * Downloads update patches over BitTorrent with one MonoTorrent ClientEngine, and reports speeds,
 * peers, messages and progress through the base-class callbacks. ConfigurePatch prepares a patch's
 * target directory and subscribes to its state and piece events. StartDownload loads any
 * fast-resume data, then registers the patch's TorrentManager with the engine and starts it.
 * Torrent state changes drive what follows: an Error requeues the patch, and a completed Stopped
 * state saves resume data and moves on to the next patch. StopDownload saves resume data, then
 * Reset stops every torrent, waits for each to stop and unregisters all of them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Valdemex.Utils;

namespace Valdemex.Update
{
    /// <summary>
    /// Handles the torrent file retrieval
    /// </summary>
    public class TorrentDownloader : BaseDownloader
    {
        /// <summary>
        /// double seconds
        /// </summary>
        private double _webSeedActivationDelayInSeconds;
        /// <summary>
        /// Created in the constructor and shared by every patch; all speed, total and peer figures
        /// below are read from it.
        /// </summary>
        private ClientEngine _torrentEngine;

        /// <summary>
        /// int bytes per second
        /// </summary>
        private int _webSeedActivationDownloadSpeedLessThan;

        /// <summary>
        /// Maps the engine listener's port, using the same number for both ports passed to it.
        /// </summary>
        private PortMapper _natMapper;

        private double DMNU_WEB_SEED_ACTIVATION_DELAY
        {
            get { return _webSeedActivationDelayInSeconds; }
            set { _webSeedActivationDelayInSeconds = value; }
        }

        private int WEB_SEED_ACTIVATION_DOWNLOADSPEED_IS_LESS_THAN
        {
            get { return _webSeedActivationDownloadSpeedLessThan; }
            set { _webSeedActivationDownloadSpeedLessThan = value; }
        }

        /// <summary>
        /// Builds the downloader
        /// </summary>
        public TorrentDownloader(EventHandler<MessageCallbackArgs> onMessage,
										EventHandler<DownloadProgressCallbackArgs> OnDownloadProgress,
										int torrentPort, 
                                        double webSeedActivationDelayInSeconds, 
                                        int webSeedActivationDownloadSpeedLessThan)
            : base(onMessage, OnDownloadProgress)
        {
            DMNU_WEB_SEED_ACTIVATION_DELAY = webSeedActivationDelayInSeconds;
            WEB_SEED_ACTIVATION_DOWNLOADSPEED_IS_LESS_THAN = webSeedActivationDownloadSpeedLessThan;
            // The engine has to exist before the mapper is built, because the mapper takes its
            // port from the engine's listener endpoint.
            var settings = new EngineSettings { ListenPort = torrentPort };
            _torrentEngine = new ClientEngine(settings);
            _natMapper = new PortMapper("", 
										_torrentEngine.Listener.Endpoint.Port, 
										_torrentEngine.Listener.Endpoint.Port);
            _natMapper.OnMessage += OnTorrentNatMapperMessage;
        }
        
		/// <summary>
		/// These totals are read straight from the engine on each get, so they cover every torrent
		/// registered at that moment.
		/// </summary>
		public override int TotalDownloadSpeed { get { return _torrentEngine.TotalDownloadSpeed; } }

		public override int TotalDataDownloadSpeed { get { return _torrentEngine.DataDownloadSpeed; } }

		public override int TotalUploadSpeed { get { return _torrentEngine.TotalUploadSpeed; } }

		public override int TotalDataUploadSpeed { get { return _torrentEngine.DataUploadSpeed; } }

		public override long TotalDownloaded { get { return _torrentEngine.TotalDownloaded; } }

		public override long TotalDataBytesDownloaded { get { return _torrentEngine.TotalDataBytesDownloaded; } }

		public override long TotalUploaded { get { return _torrentEngine.TotalUploaded; } }

		public override long TotalDataBytesUploaded { get { return _torrentEngine.TotalDataBytesUploaded; } }
		
		public override List<PeerInfo> ConnectionList
		{ 
			get
			{
				// Each engine peer is wrapped in a PeerInfo, and the list is sized to the peer
				// count up front.
				var peers = _torrentEngine.GetPeers();
				var peerList = new List<PeerInfo>(peers.Count);
				peers.ForEach(peer => peerList.Add(new PeerInfo(peer)));
				
				return peerList;
			}
		}

        /// <summary>
        /// Sets max speed in bytes per second (all downloads)
        /// </summary>
        public override void SetMaxDownloadSpeed(int bytesPerSecond)
        {
            // Stored so that patches configured later receive the limit through ConfigurePatch;
            // the loop only updates torrents already registered.
            MaxDownloadSpeed = bytesPerSecond;
            foreach (var torrent in _torrentEngine.Torrents)
            {
                torrent.Settings.MaxDownloadSpeed = bytesPerSecond;
            }
        }

        /// <summary>
        /// setst max speed in bytes per second (all uploads)
        /// </summary>
        public override void SetMaxUploadSpeed(int bytesPerSecond)
        {
            // Same scheme as SetMaxDownloadSpeed: kept for later patches, and applied now to each
            // registered torrent.
            MaxUploadSpeed = bytesPerSecond;
            foreach (var torrent in _torrentEngine.Torrents)
            {
                torrent.Settings.MaxUploadSpeed = bytesPerSecond;
            }
        }

        public override void Reset()
        {
            _natMapper.Start();
            _torrentEngine.StopAll();
            // Blocks the calling thread, checking every 250 ms until every registered torrent
            // reports Stopped.
            while (_torrentEngine.Torrents.Any(x => x.State != TorrentState.Stopped))
            {
                Thread.Sleep(250);
            }
            // Unregistering works on a copy, so the engine's own collection is not the one being
            // enumerated while it changes.
            var torrents = new List<TorrentManager>(_torrentEngine.Torrents);
            foreach (var torrent in torrents)
            {
                _torrentEngine.Unregister(torrent);
            }
        }


		protected override void StartDownload(UpdaterPatch currentDownload)
		{
			// Resume data is loaded before Register and Start, because LoadFastResume does nothing
			// unless the torrent is still Stopped.
			LoadFastResume(currentDownload.TorrentManager);

			_torrentEngine.Register(currentDownload.TorrentManager);

			currentDownload.TorrentManager.Start();
		}

        public override void StopDownload(UpdaterPatch currentDownload)
        {
            _natMapper.Stop();
            // Resume data has to be saved before Reset, which unregisters the torrent from the
            // engine.
            SaveFastResume(currentDownload);
            Reset();
        }

        public override void ConfigurePatch(UpdaterPatch patch, 
                                            string packageName, 
                                            string TargetDir,
                                            string WorkingDir,
                                            string VersionTarget)
        {
			var downloadTargetPath = String.Format("", TargetDir, packageName, patch.Version);
			var torrentFile = TargetDir;
			var saveTorrentPathNoExt = String.Format("", WorkingDir, VersionTarget, patch.Version);

            // The path is built from the working path, package name, target version and patch
            // version; for example, working path X, package pkg, target 2 and patch 3 give
            // X\pkg_2a.3. If that file exists, it replaces the download target, and the working
            // path replaces the torrent path.
            var downloadFile = String.Format(@"{0}\{1}_{2}a.{3}", saveTorrentPathNoExt, packageName, VersionTarget, patch.Version);
            if (File.Exists(downloadFile))
            {
                downloadTargetPath = downloadFile;
                torrentFile = saveTorrentPathNoExt;
            }

            // The directory structure is created before anything is deleted in it or the patch is
            // initialized with it.
            IoUtils.CreateDirectoryStructure(downloadTargetPath);
            //Always delete
            var filesToDelete = new[]
                                {
                                    String.Concat(downloadTargetPath, "\\install.licence")
                                };

		    // The licence file under the download target is removed on every configure, whether or
		    // not it exists.
		    IoUtils.ForceDeleteFiles(filesToDelete, string.Empty);
            
            // The patch gets the current speed limits and the web-seed delay and speed threshold
            // given to the constructor.
            patch.Initialize(downloadTargetPath, 
                             torrentFile, 
                             MaxDownloadSpeed, 
                             MaxUploadSpeed, 
                             DMNU_WEB_SEED_ACTIVATION_DELAY,
                             WEB_SEED_ACTIVATION_DOWNLOADSPEED_IS_LESS_THAN);
            // Handlers are added on each call, so configuring the same patch twice subscribes it
            // twice.
            patch.PropertyChanged += OnTorrentPropertyChanged;
            patch.OnPieceHashed += OnTorrentHashed;
        }

    	#region Message handling

        /// <summary>
        /// Port mapper messages are forwarded as Info messages.
        /// </summary>
        private void OnTorrentNatMapperMessage(object sender, PortMapperMessageCallbackArgs msg)
        {
            InvokeMessage(new MessageCallbackArgs(MessageType.Info, msg.Message));
        }

        private void SaveFastResume(UpdaterPatch patch)
        {
            try
            {
        		// Any exception while saving is caught and ignored, so StopDownload still goes on
        		// to Reset.
        		if (patch != null)
        		{
					var manager = patch.TorrentManager;
					// Resume data is written only after the torrent has been hash-checked, next to
					// the torrent path with the fast-resume extension.
					if (manager.HashChecked)
					{
						var dict = manager.SaveFastResume().Encode();
						File.WriteAllBytes(patch.TorrentPath + Constants.FAST_RESUME_EXT, dict.Encode());
					}
        		}
            }
            catch (Exception)
            {
            }
        }

        private void LoadFastResume(TorrentManager torrent)
        {
            try
            {
                var fastResumePath = torrent.Torrent.TorrentPath + Constants.FAST_RESUME_EXT;
                // Loading is skipped when the resume file is missing, when the torrent is not
                // Stopped, or when the stored infohash belongs to another torrent.
                if (!File.Exists(fastResumePath))
                {
                    return;
                }
                if (torrent.State != TorrentState.Stopped)
                {
                    return;
                }
                BEncodedDictionary decoded = (BEncodedDictionary)BEncodedValue.Decode(File.ReadAllBytes(fastResumePath));
                FastResume fastResume = new FastResume(decoded);
                if (fastResume.Infohash != torrent.InfoHash)
                {
                    return;
                }
                torrent.LoadFastResume(fastResume);
            }
            catch (Exception)
            {

            }
        }

        private void OnTorrentPropertyChanged(object sender, TorrentStateChangedEventArgs e)
        {
            var tm = e.TorrentManager;
            InvokeMessage(new MessageCallbackArgs(MessageType.Debug, "torrenting - " + e.NewState + " " + tm.Torrent.Name));

            // Hashing and Downloading both report progress with a piece index of zero and an empty
            // PeerInfo. The last argument tells the receiver whether this is hashing rather than
            // downloading.
            if (e.NewState == TorrentState.Hashing || e.NewState == TorrentState.Downloading)
            {
                // The version is empty when no patch is current.
                var version = (CurrentDownload != null) ? CurrentDownload.Version : "";
                InvokeDownloadProgress(new DownloadProgressCallbackArgs(ExtractPackageNameWithoutVersionFromFilename(tm.Torrent.Name),
                                                                        0,
                                                                        version,
                                                                        tm.Torrent.Name,
                                                                        0,
                                                                        new PeerInfo(null),
                                                                        e.NewState == TorrentState.Hashing));
                return;
            }

            switch (e.NewState)
            {
                case TorrentState.Error:
                    // Guards against repeat Error notifications so the failed patch is queued only
                    // once, and against an error while no patch is downloading.
                    if (e.OldState != TorrentState.Error && CurrentDownload != null)
                    {
                        CurrentDownload.State = PatchState.Error;
                        InvokeQueuePatch(CurrentDownload);
                    }
                    break;
                case TorrentState.Stopping:
                    break;
                case TorrentState.Stopped:
                    // A stop before completion, such as one from StopDownload, returns without
                    // saving or queuing anything.
                    if (!tm.Complete || CurrentDownload == null)
                    {
                        return;
                    }

                    SaveFastResume(CurrentDownload);

                    // A patch that is already Applied keeps that state and is still queued before
                    // the next download begins.
                    if (CurrentDownload.State != PatchState.Applied)
                    {
                        CurrentDownload.State = PatchState.Downloaded;
                        InvokeMessage(new MessageCallbackArgs(MessageType.Info, CurrentDownload.Version));
                    }
                    InvokeQueuePatchAndBeginNextPatchDownload(CurrentDownload);
                    break;
            }
        }

        private void OnTorrentHashed(object sender, PieceHashedEventArgs e)
        {            
            // The sender is taken to be the TorrentManager that hashed the piece. The piece index
            // and peer id from the event go into the progress report, flagged as hashing while the
            // manager is in the Hashing state.
            var manager = (TorrentManager)sender;
            var version = (CurrentDownload != null) ? CurrentDownload.Version : "";
            InvokeDownloadProgress(new DownloadProgressCallbackArgs(ExtractPackageNameWithoutVersionFromFilename(manager.Torrent.Name),
                                                                    0,
                                                                    version,
                                                                    manager.Torrent.Name,
                                                                    e.PieceIndex,
                                                                    new PeerInfo(e.PeerId),
                                                                    manager.State == TorrentState.Hashing));
        }

        #endregion
    }
}
