/*
 * Lists named install and launch stages as constants numbered from zero in declaration order.
 */
namespace Valdemex.Launcher
{
    public enum InstallStatus
    {
        /// <summary>
        /// Zero, so this is the default for an unset value of this type.
        /// </summary>
        None,

        /// <summary>
        /// Inserting a member shifts the numbers of every later member.
        /// </summary>
        ClickOnceInstallerStarts,
        ClickOnceInstallerEnds,
        LauncherStarts,
        DirectoryWindowStarts,
        DirectoryWindowEnds,
        MajorDownloadStarts,
        MajorDownloadEnds,
        MinorDownloadStarts,
        MinorDownloadEnds,
        StartButtonEnabled,
        StartButtonPress,
        EulaWindowStarts,
        EulaRejected,
        EulaAccepted,
        EulaWindowEnds,
        ClientStarted,
    }
}
