/*
 * Event data for one download progress report: item and overall percentages, version, message,
 * piece index, source peer and a flag for hashing.
 */
using System;

namespace Valdemex.Update
{
	public class DownloadProgressCallbackArgs : EventArgs
	{
		public int Progress { get; private set; }

		public int TotalProgress { get; private set; }

		public string VersionName { get; private set; }

		public string Message { get; private set; }

		public PeerInfo SourcePeer { get; private set; }

		public int PieceIndex { get; private set; }

		public bool IsHashing { get; private set; }

		public DownloadProgressCallbackArgs(double progress, double totalProgress, string versionName, string message, int pieceIndex, PeerInfo sourcePeer, bool isHashing)
		{
			// Above 99 the int cast truncates instead of rounding, so 99.7 gives 99 and 100
			// appears only once the input reaches 100; at or below 99, Math.Round sends halves to
			// even, so 2.5 becomes 2.
			this.Progress = (int)((progress > 99.0) ? progress : Math.Round(progress));
			this.TotalProgress = (int)((totalProgress > 99.0) ? totalProgress : Math.Round(totalProgress));
			this.VersionName = versionName;
			this.Message = message;
			this.PieceIndex = pieceIndex;
			this.SourcePeer = sourcePeer;
			this.IsHashing = isHashing;
		}
	}
}
