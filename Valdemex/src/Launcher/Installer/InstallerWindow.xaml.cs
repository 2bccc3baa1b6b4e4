using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Deployment.Application;
using System.Resources;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Windows.Media.Animation;
using System.Web;
using Valdemex.Utils;
using Valdemex.Localization;

namespace Valdemex.Launcher.Installer
{
    /// <summary>
    /// Interaction logic for InstallerWindow.xaml
    /// </summary>
    public partial class InstallerWindow : Window
    {
        /// <summary>
        /// The ClickOnce hosting manager used to download the launcher
        /// </summary>
        private InPlaceHostingManager iphm;


        // Launcher-specific info

        /// <summary>
        /// Deployment location of the latest launcher
        /// </summary>
        private string launcherlink;


        // Metrics 

        /// <summary>
        /// A unique ID
        /// </summary>
        private string guid;

        /// <summary>
        /// The metrics object used to upload data
        /// </summary>
        private Metrics metrics;

        /// <summary>
        /// Specifies if the installation is on a machine where the launcher was never installed
        /// </summary>
        private bool isnewinstall;


        /// <summary>
        /// Get/Set the language to be used for launcher installation
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Get/Set the directory to installation launcher to
        /// </summary>
        public string InstallDir { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public InstallerWindow()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Initializes 
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        public bool Initialize()
        {
            // read config.ini from executable folder
            IniFile config = new IniFile(System.AppDomain.CurrentDomain.BaseDirectory + @"\config.ini");

            // A false return tells the caller not to start the install.
            if (!config.Load())
            {
                System.Windows.MessageBox.Show("Fail to read configuration file. Installer will now exit.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // One id per run is sent with every metrics upload and passed to the launcher, so
            // installer and launcher reports can be matched.
            this.guid = Guid.NewGuid().ToString();

            // A missing key yields "", which makes the Uri constructor in
            // BeginInstallAndUpdateLauncher throw UriFormatException. That exception is caught
            // there.
            this.launcherlink              = (string)config.GetValue("NET", "CLICKONCE_URL",        "");
            string updaterLink             = (string)config.GetValue("NET", "UPDATE_SERVICE_URL",   "");
            string launcherVersion         = (string)config.GetValue("APPLICATION", "LAUNCHER_VERSION", "1.0.0.1");


            // Compute metrics now
            this.metrics = new Metrics(guid, launcherVersion, DateTime.UtcNow, "", new Valdemex.Update.Updater(updaterLink), OnUploadMetricsComplete, "Direct");


            // This is evaluated before any download starts. Once the download completes the
            // product counts as installed, so checking later would report every run as an update.
            this.isnewinstall = !(ClickOnce.IsApplicationInstalled((string)config.GetValue("APPLICATION", "PRODUCT_NAME", "")));



            if (this.isnewinstall)
            {
                // The new-install step is recorded before the upload below.
                this.metrics.OnNewInstall();
            }


            // Post metrics data to tracker
            this.metrics.OnClickOnceInstallerStarts();
            this.metrics.UploadTracking("GRO", "FunnelTracking", true);

            return true;
        }

        /// <summary>
        /// Gets the query string to be passed down to the launcher via ClickOnce deployment
        /// </summary>
        /// <returns>The query string</returns>
        private string GetClickOnceQueryString()
        {
            NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
            
            // Null or empty values leave the key out entirely instead of sending an empty value.
            if (!string.IsNullOrEmpty(this.Language))
                param["lang"] = this.Language;

            if (!string.IsNullOrEmpty(this.InstallDir))
                param["dir"] = this.InstallDir;

            // With no parameters an empty string is returned, so the launch arguments never end in
            // a stray "&".
            if (param.Count == 0)
                return string.Empty;

            // The leading "&" lets this tail follow the guid parameter directly. ToString
            // URL-encodes the values, so InstallDir "C:\Games" becomes "dir=C%3a%5cGames".
            return "&" + param.ToString();
        }

        /// <summary>
        /// Starts retrieving the deployment manifest document asynchronously
        /// </summary>
        /// <returns>False if an error occured, true otherwise</returns>
        public bool BeginInstallAndUpdateLauncher()
        {
            try
            {
                Uri manifestLocation = new Uri(this.launcherlink); // Uri needed to instantiate InPlaceHostingManager

                // Create new InPlaceHostingManager
                this.iphm = new InPlaceHostingManager(manifestLocation, false); // from System.Deployment.Application
            }
            catch (UriFormatException error)
            {
                System.Windows.MessageBox.Show("Cannot install the application: The deployment manifest URL supplied is not a valid URL." + "Error: " + error.Message);
                return false;
            }
            catch (PlatformNotSupportedException error)
            {
                System.Windows.MessageBox.Show("Cannot install the application: This program requires Windows XP or higher. " + "Error: " + error.Message);
                return false;
            }
            catch (ArgumentException error)
            {
                System.Windows.MessageBox.Show("Cannot install the application: The deployment manifest URL supplied is not a valid URL." + "Error: " + error.Message);
                return false;
            }

            // NOTE: if you omit this step, it will more or less synchronously
            // download the manifest file on the UI thread.
            this.iphm.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(this.iphm_GetManifestCompleted);
      
            // The completion handler is attached above before this call, so the result cannot be
            // missed.
            this.iphm.GetManifestAsync();
           
            return true;
    
        }
        
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/system.deployment.application.inplacehostingmanager.getmanifestcompleted.aspx
        /// Checks for internal security validity, and begins downloading the application if the 
        /// manifet is valid
        /// </summary>
        /// <param name="sender">The sender of the event call</param>
        /// <param name="e">The Event arguments</param>
        private void iphm_GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {

            // Check error status of GetManifestAsync operation:
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show("Could not download manifest. Error: " + e.Error.Message);
                // After a manifest error no download handlers are attached, so closing ends the
                // install.
                this.Close(); // Just quit out.
                return;
            }

            // Check that application requirements for downloading the app are 
            // present.  Added to resolve Elevation of privilege error on Vista.
            try
            {
                // Ask if we have permission to download this trusted app. The 
                // ActivationContext instance here references the deployment 
                // manifest for the local copy of the running application:
                this.iphm.AssertApplicationRequirements(true);
            }
            catch (InvalidDeploymentException idError)
            {
                System.Windows.MessageBox.Show("Cannot install the application due to a security error. Error text: " + idError.Message);
                this.Close(); // Just quit out.
                return;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("An error occurred while verifying the application. Error text: " + ex.Message);
                this.Close(); // Just quit out.
                return;
            }

            // The text language comes from the OS culture, not from the Language property passed
            // to the launcher.
            string installerLanguage = LanguageMapper.GetLauncherLanguageFromTwoLetterISO(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            Translator.Load(System.AppDomain.CurrentDomain.BaseDirectory + @"\Languages.loc", installerLanguage);
            // The status text is set only after the manifest and its requirements have been
            // accepted.
            this.Descriptions.Text = string.Format("{0}...", Translator.GetText(StringId.LAUNCHER_INITIALIZING));

            // Download the application asynchronously. That way the main UI thread 
            // will not freeze up while the download is in process.
            this.iphm.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(this.iphm_DownloadProgressChanged);
            // Both handlers are attached before DownloadApplicationAsync so that no early progress
            // or completion event is lost.
            this.iphm.DownloadApplicationCompleted += new EventHandler<DownloadApplicationCompletedEventArgs>(this.iphm_DownloadApplicationCompleted);
            try
            {
                // Download the application binaries. 
                this.iphm.DownloadApplicationAsync();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Cannot initiate download of application. Error: " + ex.Message);
                this.Close(); // Just quit out.
            }

        }

        /// <summary>
        /// Event handler fired when the application download progress changes
        /// </summary>
        /// <param name="sender">The sender of the event call</param>
        /// <param name="e">The DownloadProgressChangedEventArgs arguments</param>
        private void iphm_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // If this event fires for the first time, then application download
            // is in progress, so show the form.
            this.Show();

            // Width scales the 300 px MaxWidth by the percentage. For example, 45% gives 300 * 45
            // / 100 = 135 px.
            this.progressDelete.Width = this.progressDelete.MaxWidth * e.ProgressPercentage / 100.0;
        }
        
        /// <summary>
        /// Event handler that ensures application has been downloaded properly.
        /// </summary>
        /// <param name="sender">The sender of the event call</param>
        /// <param name="e">The DownloadApplicationCompletedEventArgs arguments</param>
        private void iphm_DownloadApplicationCompleted(object sender, DownloadApplicationCompletedEventArgs e)
        {
            // Check whether the application download succeeded
            if (e.Error != null)
            {
                // On failure the end step is never reported.
                System.Windows.MessageBox.Show("Could not download and install application. Error: " + e.Error.Message);
                this.Close(); // Just quit out.
                return;
            }

            // Post metrics data to tracker
            this.metrics.OnClickOnceInstallerEnds();
            // The end step is uploaded only after a successful download and before the launcher is
            // started.
            this.metrics.UploadTracking("GRO", "FunnelTracking", true);

            // Everything succeeded so start the application
            try
            {
                // This works so we can launch the launcher with custom query.
                string launcherArguments = string.Format("dfshim.dll,ShOpenVerbApplication {0}?newinstall={1}&guid={2}{3}",
                                                     this.launcherlink, 
                                                     this.isnewinstall.ToString(), 
                                                     this.guid, 
                                                     this.GetClickOnceQueryString());

                Process.Start("rundll32.exe", launcherArguments);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Unable to start launcher. Error: " + ex.Message);
            }

            // The window is hidden rather than closed, even if the launch failed. Closing is left
            // to the ClickOnceInstallerEnds case in OnUploadMetricsComplete.
            this.Hide();
        }

        /// <summary>
        /// Event handler fired when the metrics upload completes.
        /// </summary>
        /// <param name="sender">The sender of the event call</param>
        /// <param name="e">The UploadMetricsEventArgs arguments</param>
        private void OnUploadMetricsComplete(object sender, UploadMetricsEventArgs e)
        {
            // Don't close via other means than iphm_DownloadApplicationCompleted callback before we're done	
            if (e.MetricInstallStatus == InstallStatus.ClickOnceInstallerEnds)
            {
                // The upload callback may run off the UI thread, so Close is marshalled through
                // the Dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() => { this.Close(); }));
            }
        }


        /// <summary>
        /// Allows the user to drag the window by clicking on any part with the mouse
        /// </summary>
        /// <param name="sender">The sender of the event call</param>
        /// <param name="e">The mouse-click arguments</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further before DragMove takes over
            // the mouse.
            e.Handled = true;
            // DragMove must be called while the left button is down, which this handler
            // guarantees.
            this.DragMove();
        }
    }
}
