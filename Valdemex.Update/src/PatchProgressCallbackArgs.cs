/*
 * Event data for one patch progress report; the integer progress and total progress pass through
 * unchanged, along with the version name, patcher state and message, and only the constructor sets
 * them.
 */
using System;

namespace Valdemex.Update
{
	public class PatchProgressCallbackArgs : EventArgs
	{
		public int Progress { get; private set; }

		public int TotalProgress { get; private set; }

		public string VersionName { get; private set; }

		public string Message { get; private set; }

		public PatcherState State { get; private set; }

		public PatchProgressCallbackArgs(int progress, int totalProgress, string versionName, PatcherState state, string message)
		{
			this.Progress = progress;
			this.TotalProgress = totalProgress;
			this.VersionName = versionName;
			this.Message = message;
			this.State = state;
		}
	}
}
