/*
 * Carries the outcome of a metrics upload to event handlers: the install status sent, a boolean
 * result and an error message.
 */
using System;

namespace Valdemex.Launcher
{
    public class UploadMetricsEventArgs : EventArgs
    {
        public bool Result { get; private set; }
        public string ErrorMessage { get; private set; }
        public InstallStatus MetricInstallStatus { get; private set; }

        /// <summary>
        /// Only this constructor sets the properties, since their setters are private.
        /// </summary>
        public UploadMetricsEventArgs(InstallStatus installStatus, bool result, string errorMessage)
        {
            MetricInstallStatus = installStatus;
            Result = result;
            ErrorMessage = errorMessage;
        }
    }
}
