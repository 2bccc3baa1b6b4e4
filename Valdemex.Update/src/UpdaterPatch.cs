/*
 * Wraps one update patch description together with its torrent download. It keeps two progress
 * counters, bytes verified overall and bytes verified while downloading, and re-raises the torrent
 * manager's piece-hashed and state-changed events with the manager as sender. Initialize must be
 * called before the torrent-backed members are used: it fetches the .torrent from the first listed
 * URL that loads, merges in the patch's HTTP seeds, then builds the TorrentManager, whose setter
 * subscribes to its events. Equality and the cached hash depend only on the patch descriptor,
 * never on download state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Mono.Nat;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Valdemex.Grog.Update;

namespace Valdemex.Update
{
    public class UpdaterPatch : EventArgs
    {
		#region Fields

		/// <summary>
		/// Backing delegates for the explicit events below; they are invoked directly by the
		/// private handlers.
		/// </summary>
		private EventHandler<PieceHashedEventArgs> pieceHashedDelegate;
		private EventHandler<TorrentStateChangedEventArgs> torrentStateChangedDelegate;
        private int hashCode;
        /// <summary>
        /// Counts verified piece bytes only while the torrent is in the Downloading state, and is
        /// exposed through SessionDownloaded.
        /// </summary>
        private long decompressedTotalDownloaded;
        /// <summary>
        /// The reference is readonly but its fields change in place; TotalDownloaded is a field so
        /// it can be passed by ref to Interlocked.CompareExchange.
        /// </summary>
        private readonly UpdaterPatch.DynamicData data;
        private UpdaterPackage owner;
        private HttpDownload httpDownload;

        #region class UpdaterPatch.DynamicData

        private sealed class DynamicData
        {
            public Patch Patch;
            public TorrentManager TorrentManager;
            public PatchState State;
            public long TotalDownloaded;
        }

        #endregion class UpdaterPatch.DynamicData

        #endregion

		#region Events

		internal event EventHandler<PieceHashedEventArgs> PieceHashed
		{
			// Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls
			// cannot lose each other's handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { pieceHashedDelegate = (EventHandler<PieceHashedEventArgs>)Delegate.Combine(pieceHashedDelegate, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { pieceHashedDelegate = (EventHandler<PieceHashedEventArgs>)Delegate.Remove(pieceHashedDelegate, value); }
		}

		internal event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { torrentStateChangedDelegate = (EventHandler<TorrentStateChangedEventArgs>)Delegate.Combine(torrentStateChangedDelegate, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { torrentStateChangedDelegate = (EventHandler<TorrentStateChangedEventArgs>)Delegate.Remove(torrentStateChangedDelegate, value); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The patch and its lists and strings must be non-null, because ComputeHashCode
		/// dereferences them all.
		/// </summary>
		public UpdaterPatch(UpdaterPackage package, Patch patch)
		{
			Package = package;
			data = new UpdaterPatch.DynamicData
			{
				Patch = patch
			};
            State = PatchState.Idle;
            // The hash is fixed here, so the patch's fields must not change afterwards while this
            // object is a key in a hashed collection.
            ComputeHashCode();
        }

		#endregion

		#region Methods

		/// <summary>
		/// May throw the IOException or TorrentException raised by DownloadTorrent.
		/// </summary>
		public void Initialize(string torrentSavePath, string downloadDir)
		{
            Torrent torrent = DownloadTorrent(torrentSavePath);
            TorrentManager = new TorrentManager(torrent, downloadDir, new TorrentSettings());
        }

        /// <summary>
        /// The speed limits and web seed activation settings are written through a nested
        /// initializer onto the new manager's Settings object.
        /// </summary>
        public void Initialize(string torrentSavePath, string downloadDir, int maxDownSpeed, int maxUpSpeed, double webSeedActivationDelayInSeconds, int webSeedActivationDownloadSpeedLessThan)
        {
            Torrent torrent = DownloadTorrent(torrentSavePath);
			TorrentManager = new TorrentManager(torrent, downloadDir, new TorrentSettings())
			{
				Settings =
				{
					WebSeedActivationDelayInSeconds = webSeedActivationDelayInSeconds,
					WebSeedActivationDownloadSpeedLessThan = webSeedActivationDownloadSpeedLessThan,
					MaxDownloadSpeed = maxDownSpeed,
					MaxUploadSpeed = maxUpSpeed
				}
			};
		}

		#endregion

		#region Properties

		public long TotalDownloaded
		{
			// Each passed piece adds a full PieceLength, so the sum can overshoot. For example,
			// Size 1000 with 256-byte pieces gives 4 × 256 = 1024, which is clamped to 1000.
			get { return Math.Min(data.TotalDownloaded, Size); }
			set { data.TotalDownloaded = value; }
		}

		public long SessionDownloaded
		{
			get { return Math.Min(decompressedTotalDownloaded, Size); }
			set { decompressedTotalDownloaded = value; }
		}

		public PatchState State
		{
			get { return data.State; }
			internal set { data.State = value; }
		}

		public bool IsMajor
		{
			get { return data.Patch.Type == PatchType.Major; }
		}

		public TorrentManager TorrentManager
		{
			get { return data.TorrentManager; }
			// Subscribes this instance's handlers on every manager assigned.
			internal set
			{
				data.TorrentManager = value;
				data.TorrentManager.PieceHashed += OnPieceHashed;
				data.TorrentManager.TorrentStateChanged += OnTorrentStateChanged;
			}
		}

		public string TorrentPath
		{
			get { return TorrentManager.Torrent.TorrentPath; }
		}

        public string Path
        {
            // Uses the first file listed in the torrent.
            get { return TorrentManager.Torrent.Files[0].Path; }
        }

        public string Version
        {
            get { return data.Patch.Version; }
        }

        public PatchType Type
        {
            get { return data.Patch.Type; }
        }

        public List<string> WebSeedUrls
        {
            get { return data.Patch.Http; }
        }

        public List<string> TorrentUrls
        {
            get { return data.Patch.Torrent; }
        }

        public string Param
        {
            get { return data.Patch.Param; }
        }

        public string NextVersion
        {
            get { return data.Patch.NextVersion; }
        }

        public long Size
        {
            // Reads 0 before Initialize, so both progress properties also report 0 until then.
            get { return (TorrentManager == null) ? 0 : TorrentManager.Torrent.Size; }
        }

        public UpdaterPackage Package
        {
            get { return owner; }
            set { owner = value; }
        }

        public HttpDownload HttpDownload
        {
            get { return httpDownload; }
            set { httpDownload = value; }
        }

		#endregion

		#region Object overrides

        public override bool Equals(object obj)
        {
            return Equals(obj as UpdaterPatch);
        }

        public bool Equals(UpdaterPatch other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // Lists are compared element by element in order. The XOR-based hash ignores order, so
            // equal objects still get equal hashes.
            return WebSeedUrls.SequenceEqual(other.WebSeedUrls) && TorrentUrls.SequenceEqual(other.TorrentUrls) &&
                   Version == other.Version && Type == other.Type && Param == other.Param &&
                   NextVersion == other.NextVersion;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        private void ComputeHashCode()
        {
            hashCode = 13;
            // The XOR fold is order-independent, and duplicate URLs cancel each other: ["a","a"]
            // contributes 0. The multiplications wrap on overflow in the default unchecked
            // context.
            hashCode = hashCode * 7 + WebSeedUrls.Aggregate(0, (current, url) => current ^ url.GetHashCode());
            hashCode = hashCode * 7 + TorrentUrls.Aggregate(0, (current, url) => current ^ url.GetHashCode());
            hashCode = hashCode * 7 + Version.GetHashCode();
            hashCode = hashCode * 7 + Type.GetHashCode();
            hashCode = hashCode * 7 + Param.GetHashCode();
            hashCode = hashCode * 7 + NextVersion.GetHashCode();
        }

        #endregion

        private void OnHashPassed(TorrentManager sender, bool hashPassed)
        {
            if (hashPassed)
            {
                long pieceBytes = sender.Torrent.PieceLength;
                long oldvalue, newvalue;

                // Compare-and-swap loop: it reads the counter, adds one piece length, and retries
                // if another thread changed the value in between, so no increment is lost.
                do
                {
                    oldvalue = data.TotalDownloaded;
                    newvalue = data.TotalDownloaded + pieceBytes;
                }
                while (oldvalue != Interlocked.CompareExchange(ref data.TotalDownloaded, newvalue, oldvalue));
            }
        }

        private void OnPieceHashed(TorrentManager sender, bool hashPassed)
        {
            // Pieces that pass in any other state, such as while existing data is being hashed,
            // are excluded from the session count.
            if (sender.State == TorrentState.Downloading && hashPassed)
            {
                long pieceBytes = sender.Torrent.PieceLength;
                long oldvalue, newvalue;

                do
                {
                    oldvalue = decompressedTotalDownloaded;
                    newvalue = decompressedTotalDownloaded + pieceBytes;
                }
                while (oldvalue != Interlocked.CompareExchange(ref decompressedTotalDownloaded, newvalue, oldvalue));
            }
        }

		/// <summary>
		/// Both counters are updated before handlers run, so subscribers see totals that already
		/// include this piece; the sender is replaced by the manager.
		/// </summary>
		private void OnPieceHashed(object sender, PieceHashedEventArgs e)
		{
			OnHashPassed(data.TorrentManager, e.HashPassed);
			OnPieceHashed(data.TorrentManager, e.HashPassed);
			if (pieceHashedDelegate != null)
				pieceHashedDelegate(data.TorrentManager, e);
		}

		private void OnTorrentStateChanged(object sender, TorrentStateChangedEventArgs e)
		{
			if (torrentStateChangedDelegate != null)
				torrentStateChangedDelegate(data.TorrentManager, e);
		}

		/// <summary>
		/// Tries the torrent URLs in order. A TorrentException on any URL but the last moves on to
		/// the next one. On the last URL it rethrows an IOException found up to two levels deep,
		/// otherwise the TorrentException itself. Other exceptions, for example from a malformed
		/// URI, propagate at once, and an empty list returns null.
		/// </summary>
		private Torrent DownloadTorrent(string torrentSavePath)
		{
            Uri torrentUrl = null;
            int torrentCount = TorrentUrls.Count;
            for (int torrentIndex = 0; torrentIndex < torrentCount; torrentIndex++)
            {
                try
                {
                    torrentUrl = new Uri(TorrentUrls[torrentIndex]);
                    Torrent tmpTorrent = Torrent.Load(torrentUrl, torrentSavePath);
                    // Seeds are added before the torrent is returned, so the manager is created
                    // with the patch's HTTP sources included.
                    AddFullWebSeed(tmpTorrent);
                    return tmpTorrent;
                }
                catch (TorrentException e)
                {
                    if (torrentIndex == torrentCount - 1)
                    {
                        Exception ex = GetInnerExceptionIO(e);
                        if (ex != null)
                        {
                            throw ex as System.IO.IOException;
                        }
                        throw e;
                    }
                }
            }
            return null;
        }

        private void AddFullWebSeed(Torrent torrent)
        {
            // to avoid duplicates
            foreach (string link in WebSeedUrls)
            {
                // Matching is exact string equality, so a link is added only if that exact string
                // is not already listed.
                if (!torrent.GetRightHttpSeeds.Contains(link))
                {
                    torrent.GetRightHttpSeeds.Add(link);
                }
            }
        }

        private System.IO.IOException GetInnerExceptionIO(TorrentException e)
        {
            var ex = e.InnerException;
            if (ex == null)
            {
                return null;
            }
            // The check requires the exact type, so subclasses such as FileNotFoundException are
            // not returned.
            if (ex.GetType() == typeof(System.IO.IOException))
            {
                return ex as System.IO.IOException;
            }
            ex = ex.InnerException;
            if (ex != null && ex.GetType() == typeof(System.IO.IOException))
            {
                return ex as System.IO.IOException;
            }
            return null;
        }
    }
}
