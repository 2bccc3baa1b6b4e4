using System;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Valdemex.Utils;

namespace Valdemex.Update
{
    /// <summary>
    /// Downloads patch and saves it on disc. Can be suspended and resumed from the same place.
    /// </summary>
    public class HttpDownload
    {        
        public string DownloadPath;
        public Uri Url;
        public bool CanDownload;
        private Thread m_thread;

        private long m_totalBytesRead;
        private long m_sessionBytesRead;
        private long m_size;
        private Stopwatch m_stopWatch = new Stopwatch();
        private double m_timeElapsedInSeconds;
        private MethodInfo rawHeaderMethod;
        private Stream m_fileStream;
        private Stream m_netStream;

        public event EventHandler OnBeginNextPatchDownload;

        public HttpDownload(Uri url, string downloadPath)
        {
            // AddWithoutValidate is looked up by reflection because the restricted Range header
            // cannot be set through the public header collection; a null result here makes every
            // resumed download fail.
            rawHeaderMethod = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate",
                BindingFlags.NonPublic | BindingFlags.Instance);
            CanDownload = true;
            this.Url = url;
            DownloadPath = downloadPath;
        }

        /// <summary>
        /// Called when we want to display status message in UI
        /// </summary>
        public event EventHandler<MessageCallbackArgs> OnMessage;

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }
        public long TotalBytesRead
        {
            get { return m_totalBytesRead; }
            set { m_totalBytesRead = value; }
        }
        public long SessionBytesRead
        {
            get { return m_sessionBytesRead; }
            set { m_sessionBytesRead = value; }
        }
        public double TimeElapsedInSeconds
        {
            get { return m_timeElapsedInSeconds; }
            private set { m_timeElapsedInSeconds = value; }
        }
        public double Progress
        {
            // Returns a fraction from 0 to 1, e.g. 4096 of 16384 bytes gives 0.25; an unknown size
            // of 0 reports 0 rather than dividing by zero.
            get { return (Size != 0) ? (double)TotalBytesRead / (double)Size : 0; }
        }
        
        /// <summary>
        /// Start is separated from constructor, so objects can register for progress
        /// event triggered by download objects before downloading starts.
        /// 
        /// In other words, if we made this call by default in the constructor, there
        /// would be a race condition.
        /// </summary>
        public void Start()
        {
            CanDownload = true;
            m_thread = new Thread(new ThreadStart(Download));
            m_thread.Start();
        }

        public void Stop()
        {
            if (m_thread != null && m_thread.ThreadState != System.Threading.ThreadState.Unstarted &&
                m_thread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                // Cleared before joining so the loop exits after its current chunk; if it does not
                // finish within five seconds, Stop returns anyway.
                CanDownload = false;

                // When setting to false above, the download thread may still be 
                // trying to connect or such. Wait up to five seconds for it to stop.
                m_thread.Join(5000);
            }
        }

        /// <summary>
        /// Download the file
        /// </summary>
        private void Download()
        {
            int bytesRead;

            try
            {
                // Append mode keeps the bytes from an interrupted session, so resuming only needs
                // TotalBytesRead to match the file length.
                m_fileStream = new FileStream(DownloadPath, FileMode.Append, FileAccess.Write);
                // A read count beyond the expected size means the partial file cannot belong to
                // this patch, so it is truncated and downloading restarts from zero.
                if (TotalBytesRead > Size)
                {
                    // start new download
                    m_fileStream.Close();
                    m_fileStream = new FileStream(DownloadPath, FileMode.Create, FileAccess.Write);
                    TotalBytesRead = 0;
                }

                // With Size and TotalBytesRead both zero this path is also taken, so Size must be
                // set before Start for anything to download.
                if (TotalBytesRead == Size)
                {
                    // nothing left to download
                    CleanUp();
                    // Handlers must be registered before Start; with no subscriber this call
                    // throws and the failure is reported through OnMessage instead.
                    OnBeginNextPatchDownload(this, null);
                    return;
                }

                // continue downloading
                // Get the stream associated with the response.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                if (TotalBytesRead > 0)
                {
                    SetRangeHeader(request, TotalBytesRead);
                }

                m_netStream = request.GetResponse().GetResponseStream();

                var buffer = new byte[16384];
                SessionBytesRead = 0;
                // start measuring time
                m_stopWatch.Restart();
                while ((bytesRead = m_netStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    // update time elapsed
                    TimeElapsedInSeconds = m_stopWatch.Elapsed.TotalSeconds;

                    m_fileStream.Write(buffer, 0, bytesRead);
                    // Flushing each chunk keeps the file length in step with TotalBytesRead, so a
                    // stop or crash leaves a resumable file.
                    m_fileStream.Flush();
                    TotalBytesRead += bytesRead;
                    SessionBytesRead += bytesRead;
                    // The stop flag is checked only after a chunk is written, so a stop never
                    // leaves a partially written chunk, but a blocked Read delays it.
                    if (CanDownload == false)
                    {
                        break;
                    }
                }

                m_stopWatch.Stop();
                CleanUp();
                // This event also fires after a stop request, not only when the server stream
                // ends.
                OnBeginNextPatchDownload(this, null);
            }
            catch (IOException e)
            {
                var ioExceptionCode = e.GetIoExceptionCode();
                // Only a full disk gets its own reason; every other I/O failure is reported as a
                // generic download failure.
                var errReason = (ioExceptionCode == IoUtils.ExceptionCode.InsufficientDiskSpace) ? ErrorReason.InsufficientDiskSpace : ErrorReason.DownloadFailed;

                OnMessage(this, new MessageCallbackArgs(MessageType.Error, Url + " download failed", 
                    new UpdateError(errReason, e, Path.GetPathRoot(DownloadPath))));
            }
            catch (Exception e)
            {
                OnMessage(this, new MessageCallbackArgs(MessageType.Error,
                    String.Format("Could not download the patch: '{0}'.", Url),
                    new UpdateError(ErrorReason.DownloadedPatchInvalid, e, e.Message)));
            }
            finally
            {
                // Runs after the success path has already cleaned up, so closing the streams must
                // tolerate being done twice.
                CleanUp();
            }
        }
        
        /// <summary>
        /// Continue from the place we have interrupted downloading
        /// </summary>
        /// <param name="request"></param>
        /// <param name="totalBytesRead"></param>
        private void SetRangeHeader(HttpWebRequest request, long totalBytesRead)
        {
            // For 1000 bytes already on disk this sends "Range: bytes=1000-", so the server
            // returns only the remainder, which is appended to the file.
            rawHeaderMethod.Invoke(request.Headers, new object[]{"Range", ("bytes=" + totalBytesRead + "-")});
        }
        
        private void CleanUp()
        {
            try
            {
                if (m_netStream != null)
                {
                    m_netStream.Close();
                }
                if (m_fileStream != null)
                {
                    m_fileStream.Close();
                }
            }
            catch (Exception e)
            {
                OnMessage(this, new MessageCallbackArgs(MessageType.Warning, "Could not close the download streams.",
                    new UpdateError(ErrorReason.Unknown, e, e.Message)));
            }
        }
    }
}
