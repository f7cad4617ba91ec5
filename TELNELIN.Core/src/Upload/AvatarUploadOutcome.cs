namespace TELNELIN.Core.Upload;

/// <summary>How an upload run ended (<see cref="AvatarUploadResult.Outcome"/>); a failure is an <see cref="AvatarUploadException"/>.</summary>
public enum AvatarUploadOutcome
{
    /// <summary>The avatar was built and uploaded.</summary>
    Succeeded,
    /// <summary>The run was cancelled before the upload finished.</summary>
    Cancelled,
}
