namespace Valdemex.Update {
    /// <summary>
    /// Called when a download start
    /// </summary>
    public class DownloadStartedCallbackArgs : System.EventArgs {
        /// <summary>
        /// Set only by the constructor, so listeners read the version name but cannot change it.
        /// </summary>
        public string VersionName {
            get;
            private set;
        }

        public DownloadStartedCallbackArgs(string versionName) {
            VersionName = versionName;
        }
    }
}
