using TELNELIN.Core.Import;

namespace TELNELIN.App.Services;

/// <summary>The message shown when copying an avatar (a copy, or its lighter version) fails.</summary>
public static class CopyFailureCopy
{
    /// <summary>
    /// The message key for the step that failed; <paramref name="fallbackKey"/> for a failure no
    /// step names.
    /// </summary>
    public static string MessageKey(AvatarCopyFailureKind kind, string fallbackKey) => kind switch
    {
        AvatarCopyFailureKind.SceneSave => "CopyFailure_SceneSaveMessage",
        AvatarCopyFailureKind.BinaryScene => "CopyFailure_BinarySceneMessage",
        AvatarCopyFailureKind.LeftBehind => "CopyFailure_LeftBehindMessage",
        _ => fallbackKey,
    };
}
