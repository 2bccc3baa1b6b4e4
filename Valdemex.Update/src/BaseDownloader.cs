/*
 * Abstract base for patch downloaders: subclasses supply transfer totals, speeds, limits, peer
 * lists and the start, stop and reset logic. This base keeps the patch in progress and forwards
 * notifications to subscribers. BeginDownload records the patch before calling the subclass's
 * StartDownload. Subclasses report through the protected Invoke methods, which skip raising an
 * event that has no handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Timers;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Valdemex.Grog.Update.Dto;
using Timer = System.Timers.Timer;

namespace Valdemex.Update
{
	public abstract class BaseDownloader
	{
		protected event EventHandler<DownloadProgressCallbackArgs> OnDownloadProgress;
		protected event EventHandler<MessageCallbackArgs> OnMessage;

		public abstract long TotalDownloaded { get; }
		public abstract long TotalUploaded { get; }
		public abstract long TotalDataBytesDownloaded { get; }
		public abstract long TotalDataBytesUploaded { get; }
		public abstract int TotalDownloadSpeed { get; }
		public abstract int TotalDataDownloadSpeed { get; }
		public abstract int TotalDataUploadSpeed { get; }
		public abstract int TotalUploadSpeed { get; }
		public abstract void SetMaxDownloadSpeed(int bytesPerSecond);
		public abstract void SetMaxUploadSpeed(int bytesPerSecond);
		public abstract List<PeerInfo> ConnectionList { get; }

		/// <summary>
		/// Public events, unlike the two above, so outside code can subscribe after construction.
		/// </summary>
		public event EventHandler<UpdaterPatch> OnQueuePatch;
		public event EventHandler<UpdaterPatch> OnQueuePatchAndBeginNextPatchDownload;

		public BaseDownloader(EventHandler<MessageCallbackArgs> onMessage, EventHandler<DownloadProgressCallbackArgs> onDownloadProgress)
		{
			// Both events start with no handlers, so adding and assigning have the same result
			// here; a null argument leaves that event without a handler.
			OnMessage += onMessage;
			OnDownloadProgress = onDownloadProgress;
		}

		private int _MaxDownloadSpeed;
		public int MaxDownloadSpeed
		{
			get => _MaxDownloadSpeed;
			// Only derived types can change this; the base never sets it, so it reads 0 until they
			// do.
			protected set => _MaxDownloadSpeed = value;
		}

		private int _MaxUploadSpeed;
		public int MaxUploadSpeed
		{
			get => _MaxUploadSpeed;
			protected set => _MaxUploadSpeed = value;
		}

		/// <summary>
		/// Set only by BeginDownload in this class; it stays at the last patch, as nothing here
		/// clears it.
		/// </summary>
		private UpdaterPatch _CurrentDownload;
		protected UpdaterPatch CurrentDownload
		{
			get => _CurrentDownload;
			set => _CurrentDownload = value;
		}

		public abstract void ConfigurePatch(UpdaterPatch currentDownload, string packageName, string TargetDir, string WorkingDir, string VersionTarget);

		public void BeginDownload(UpdaterPatch currentDownload)
		{
			// Stored first so StartDownload, and any handler it triggers, already sees this patch
			// as current.
			CurrentDownload = currentDownload;
			StartDownload(currentDownload);
		}

		protected void InvokeMessage(MessageCallbackArgs e)
		{
			// Raising an event with no subscribers would throw NullReferenceException, so it is
			// skipped.
			if(OnMessage != null)
			{
				OnMessage(this, e);
			}
		}

		protected void InvokeDownloadProgress(DownloadProgressCallbackArgs e)
		{
			if(OnDownloadProgress != null)
			{
				OnDownloadProgress(this, e);
			}
		}

		protected void InvokeQueuePatch(UpdaterPatch patch)
		{
			if(OnQueuePatch != null)
			{
				OnQueuePatch(this, patch);
			}
		}

		protected void InvokeQueuePatchAndBeginNextPatchDownload(UpdaterPatch patch)
		{
			if(OnQueuePatchAndBeginNextPatchDownload != null)
			{
				OnQueuePatchAndBeginNextPatchDownload(this, patch);
			}
		}

		protected abstract void StartDownload(UpdaterPatch currentDownload);
		public abstract void StopDownload(UpdaterPatch currentDownload);
		public abstract void Reset();
	}
}
