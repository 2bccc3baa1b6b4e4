/*
 * Groups the enumerations for update, patch and patcher states, error reasons, message severity,
 * peer kinds and a three-way result; each member's underlying value is its zero-based position in
 * the declaration, so inserting or reordering members renumbers the ones after it.
 */
namespace Valdemex.Update
{
    public enum ErrorReason
    {
        Unknown,
        FileIsLocked,
        DownloadFailed,
        DownloadedPatchInvalid,
        VersionFileError,
        EulaDownloadError,
        ApplyPatchFailed,
        InsufficientDiskSpace,
        RecoveryFailed,
        PatcherFailedToRecoverFile,
        PatcherFailedToParsePatchFile,
        IpBlocked
    }

    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    public enum PatchState
    {
        Idle,
        Downloading,
        Downloaded,
        Patching,
        Applied,
        Error
    }

    public enum PatcherState
    {
        Idle,
        Extracting,
        Patching,
        Done,
        Error
    }

    public enum PeerType
    {
        WebSeed,
        Local,
        Peer,
        Invalid
    }

    /// <summary>
    /// Inside VersionFile, its nested Result enum hides this one by name.
    /// </summary>
    public enum Result
    {
        True,
        False,
        Error
    }

    public enum UpdaterState
    {
        Idle,
        CheckingLicenseFile,
        UpdatingVersionFile,
        Updating,
        Done,
        Error
    }
}
