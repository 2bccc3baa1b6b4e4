/*
 * Runs a background loop that, once per heartbeat, uploads report files from a watched folder to a
 * storage bucket and deletes them locally. Start creates the folder and launches the thread, and
 * Stop clears a flag the loop checks between passes. Each pass first compresses files with the
 * monitored extension into sibling .lzma files and uploads those. It then uploads any .lzma files
 * left from failed uploads. A file is deleted only after an OK upload, or when it is empty, so
 * failures are retried on later passes.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using StorageServiceHelper;
using System.Net;

namespace PelmeVel
{
    public class HdReportManager
    {
        /// <summary>
        /// Static and optional: when it is null, LogInfo drops messages. It is shared by all
        /// instances.
        /// </summary>
        public static ILog Log { get; set; }

        private Settings settings;
        /// <summary>
        /// Volatile because Stop writes it from the caller's thread while MainLoop polls it on the
        /// worker thread.
        /// </summary>
        private volatile bool isAlive;

        private StorageServiceClient storageClient;
        private Thread thread;

        public HdReportManager(Settings settings)
        {
            this.settings = settings;

            isAlive = false;

            storageClient = new StorageServiceClient();
            storageClient.StorageServiceURL = settings.StorageServiceURL;
            storageClient.ApiPublicKey = settings.RdvApiKey;
            storageClient.ApiPrivateKey = settings.RdvApiKeyPrivate;
        }

        public void Start()
        {
            if ( !Directory.Exists( settings.MonitoredFolder ) )
            {
                Directory.CreateDirectory( settings.MonitoredFolder );
            }

            LogInfo("[HdReportManager] Monitored Folder={0}, Extension={1}", settings.MonitoredFolder, settings.MonitoredExtension);

            // Set before the worker starts, so a Stop right after Start is not overwritten.
            isAlive = true;
            thread = new Thread(new ThreadStart(MainLoop));
            // A background thread does not keep the process alive. Stop does not wait for it, so a
            // pass already running finishes on its own.
            thread.IsBackground = true;
            thread.Start();
        }


        public void Stop()
        {
            isAlive = false;
        }

        /// <summary>
        /// Starts each pass HeartBeatMs after the previous one started: the stopwatch times the
        /// pass, and only the remainder is slept. Example: with HeartBeatMs 5000 and a 1200 ms
        /// pass, the loop sleeps 3800 ms; a pass longer than 5000 ms starts the next one at once.
        /// The first pass waits a full heartbeat.
        /// </summary>
        void MainLoop()
        {
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            while ( isAlive )
            {
                watch.Stop();

                if ( settings.HeartBeatMs > watch.ElapsedMilliseconds )
                {
                    Thread.Sleep( (int)( settings.HeartBeatMs - watch.ElapsedMilliseconds ) );
                }

                watch.Reset();
                watch.Start();

                SearchAndSendReport( "*" + settings.MonitoredExtension, true );
                // Finds .lzma files whose upload failed, including ones just produced by the scan
                // above, so they are retried in this same pass.
                SearchAndSendReport( "*" + settings.MonitoredExtension + ".lzma", false );
            }
        }

        /// <summary>
        /// A failure while listing the folder is logged and ends this scan. Failures for single
        /// files are handled inside SendFileAndDelete.
        /// </summary>
        void SearchAndSendReport( string searchPattern, bool compress )
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo( settings.MonitoredFolder );
                FileInfo[] fileInfos = dirInfo.GetFiles( searchPattern );
                if ( fileInfos == null )
                    return;

                foreach ( var fileInfo in fileInfos )
                {
                    SendFileAndDelete( fileInfo, compress );
                }
            }
            catch ( Exception e )
            {
                LogInfo( "[HdReportManager] Exception: {0}", e.Message );
            }
        }

        void SendFileAndDelete( FileInfo file, bool compress )
        {
            FileStream fileStream = null;

            try
            {
                try
                {
                    // FileShare.None makes the open fail while another process holds the file, so
                    // a report still being written is skipped until a later pass.
                    fileStream = file.Open( FileMode.Open, FileAccess.Read, FileShare.None );
                }
                catch ( Exception e )
                {
                    LogInfo( "[HdReportManager] Failed to open file. Exception: {0}", e.Message );
                    return;
                }

                string extFile = file.FullName;

                if ( compress )
                {
                    extFile += ".lzma";
                    FileStream lzmaStream = null;
                    try
                    {
                        lzmaStream = new FileStream( extFile, FileMode.Create, FileAccess.Write );
                        GearLzoCompressor.Compress( fileStream, lzmaStream, true );
                        lzmaStream.Close();
                        // The source is closed before file.Delete can succeed. Nulling it makes
                        // the later close steps skip it.
                        fileStream.Close();
                        fileStream = null;

                        file.Delete();
                    }
                    catch ( Exception e )
                    {
                        LogInfo( "[HdReportManager] Failed to compress file. Exception: {0}", e.Message );
                        // A half-written .lzma is removed, so the scan for leftovers does not
                        // upload it.
                        if ( lzmaStream != null )
                        {
                            lzmaStream.Close();
                            File.Delete( extFile );
                        }
                        return;
                    }
                    finally
                    {
                        if ( lzmaStream != null )
                            lzmaStream.Close();
                    }
                }

                if ( fileStream != null )
                    fileStream.Close();

                // From here extFile is the file to upload: the new .lzma when compressing,
                // otherwise the original.
                FileInfo fileInfo = new FileInfo( extFile );
                if ( 0L == fileInfo.Length )
                {
                    fileInfo.Delete();
                    return;
                }

                // The key is the bare file name, e.g. a folder file a.log becomes key a.log.lzma.
                String keyName = Path.GetFileName( extFile );

                HttpStatusCode statusCode = storageClient.UploadFile( settings.BucketName, keyName, extFile, "application/octet-stream" );

                if ( statusCode == HttpStatusCode.OK )
                {
                    fileInfo.Delete();
                }
                else
                {
                    // The file stays on disk and is retried by the .lzma scan.
                    LogInfo( "[HdReportManager] UploadFile returned '{0}'", statusCode.ToString() );
                }
            }
            catch ( Exception e )
            {
                LogInfo( "[HdReportManager] Failed to send file. Exception: {0}", e.Message );
            }
            finally
            {
                if ( fileStream != null )
                    fileStream.Close();
            }
        }


        void LogInfo( string format, params object[] args )
        {
            if ( Log == null )
                return;

            Log.InfoFormat( format, args );
        }
    }
}
