namespace TELNELIN.Core.Upload;

/// <summary>
/// Which failed upload can be retried in place rather than started again.
/// </summary>
public static class UploadRetry
{
    /// <summary>
    /// Whether the failed upload can be retried in place: a failed transfer whose cause is one of
    /// the transient ones (unknown, connection reset, timeout, server error), whose transfer was
    /// seen to start (<see cref="UploadTransferFacts.TransferStarted" />), and which did not fail
    /// while updating the avatar's details or image.
    /// </summary>
    /// <param name="failure">The failure whose error note is being shown.</param>
    /// <returns>Whether the retry can be done in place.</returns>
    public static bool InPlace(AvatarUploadException failure)
    {
        // Each clause must hold. A transfer whose start is unknown (null) or false is never
        // retried in place, even when the cause is transient.
        ArgumentNullException.ThrowIfNull(failure);
        // Causes are compared as exact strings. A cause outside the four listed, or a null cause,
        // sends the creator to a fresh start.
        return failure.Error == AvatarUploadError.UploadFailed
            && failure.UploadCause is "unknown" or "connectionReset" or "timeout" or "http5xx"
            && failure.Transfer is { TransferStarted: true }
            && failure.BuildStage is not ("updateInfo" or "updateImage");
    }
}
