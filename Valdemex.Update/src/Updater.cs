using System.Collections.Generic;

namespace Valdemex.Update
{
    /// <summary>
    /// Holds the update service of one update URL and the download figures of the running update,
    /// which the side that runs the update sets and Metrics reads.
    /// </summary>
    public class Updater
    {
        public Updater(string updateServiceUrl)
        {
            UpdateService = new UpdateServiceApi { Url = updateServiceUrl };
            PeerInfoList = new List<PeerInfo>();
        }

        public UpdateServiceApi UpdateService { get; private set; }

        public long SessionDownloaded { get; set; }
        public long SessionUpdateDownloaded { get; set; }
        /// <summary>
        /// Percent, 0 to 100.
        /// </summary>
        public float UpdateDownloadProgress { get; set; }
        public long SessionDataUploaded { get; set; }
        public int TotalDataUploadSpeed { get; set; }
        public List<PeerInfo> PeerInfoList { get; set; }
    }
}
