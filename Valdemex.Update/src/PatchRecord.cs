/*
 * Pairs a version description with the torrent manager that fetches it, starting each record idle,
 * and takes the patch file path and torrent file path from that manager's torrent.
 */
using MonoTorrent.Client;
using Valdemex.Update;

namespace Valdemex.Update
{
    internal class PatchRecord
    {
        public PatchState State
        {
            get;
            internal set;
        }

        public VersionInfo VersionInfo
        {
            get;
            internal set;
        }

        internal TorrentManager torrentManager;

        public bool IsMajor
        {
            // The type text must match "Major" exactly, including case.
            get { return VersionInfo.type == "Major"; }
        }

        internal string PatchPath
        {
            // Only the torrent's first file is treated as the patch.
            get { return torrentManager.Torrent.Files[0].Path; }
        }

        internal string TorrentPath
        {
            get { return torrentManager.Torrent.TorrentPath; }
        }

        internal PatchRecord(VersionInfo versionInfo, TorrentManager torrentManager)
        {
            VersionInfo = versionInfo;
            this.torrentManager = torrentManager;
            State = PatchState.Idle;
        }
    }
}
