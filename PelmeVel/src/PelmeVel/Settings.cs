/*
 * Holds the settings values as a plain data object: API keys, a bucket name, the storage service
 * address, timing and speed limits, and the folder and file extension to watch.
 */
namespace PelmeVel
{
    public class Settings
    {
        public string RdvApiKey { get; set; }
        public string RdvApiKeyPrivate { get; set; }
        public string BucketName { get; set; }
        public string StorageServiceURL { get; set; }
        public int HeartBeatMs { get; set; }
        public string MonitoredFolder { get; set; }
        public string MonitoredExtension { get; set; }
        public int SendFileTimeout { get; set; }
        public int MaxSendSpeedInBytes { get; set; }
        /// <summary>
        /// Copies each argument to its property unchanged; nothing is validated, so nulls and zero
        /// or negative numbers are kept as given.
        /// </summary>
        public Settings(string rdvApiKey, string rdvApiKeyPrivate, string bucketName, string storageServiceURL,
                        int heartBeatMs, string monitoredFolder, string monitoredExtension, int sendFileTimeout, int maxSendSpeedInBytes)
        {
            RdvApiKey = rdvApiKey;
            RdvApiKeyPrivate = rdvApiKeyPrivate;
            BucketName = bucketName;
            StorageServiceURL = storageServiceURL;
            HeartBeatMs = heartBeatMs;
            MonitoredFolder = monitoredFolder;
            MonitoredExtension = monitoredExtension;
            SendFileTimeout = sendFileTimeout;
            MaxSendSpeedInBytes = maxSendSpeedInBytes;
        }
    }
}
