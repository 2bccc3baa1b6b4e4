/*
 * Starts the uploader from the App.config settings and the storage URL of the online
 * configuration, then parks the main thread until Ctrl+C. Missing or malformed numeric or boolean
 * settings throw from the Parse calls before anything starts.
 */
using System;
using System.Configuration;
using System.Threading;
using log4net;
using log4net.Config;

namespace PelmeVel
{
    /// <summary>
    /// Starts the report uploader with the settings of App.config and the storage URL of the
    /// online configuration, and runs until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Logging is configured before the manager gets its logger, so early messages are not
            // lost.
            BasicConfigurator.Configure();
            HdReportManager.Log = LogManager.GetLogger(typeof(HdReportManager));

            var config = ConfigurationManager.AppSettings;
            var onlineConfig = new OnlineConfigProxy(config["OnlineConfigId"], bool.Parse(config["OnlineConfigIsUat"]));
            // Fetched before the Settings are built, since they take the storage URL from it.
            onlineConfig.Fetch();

            var settings = new Settings(config["RdvApiKey"], config["RdvApiKeyPrivate"], config["BucketName"],
                                        onlineConfig.GetStorageUrl(), int.Parse(config["HeartBeatMs"]),
                                        config["MonitoredFolder"], config["MonitoredExtension"],
                                        int.Parse(config["SendFileTimeout"]), int.Parse(config["MaxSendSpeedInBytes"]));
            var manager = new HdReportManager(settings);
            manager.Start();

            var stopped = new ManualResetEvent(false);
            // Setting Cancel keeps Ctrl+C from ending the process at once, so Main goes on past
            // WaitOne and stops the manager.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            stopped.WaitOne();
            manager.Stop();
        }
    }
}
