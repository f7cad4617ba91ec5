namespace TELNELIN.Core.Import;

/// <summary>Names the step at which copying an avatar failed, for its message and its journal outcome.</summary>
public static class AvatarCopyFailures
{
    /// <summary>
    /// SceneSave when the failure came while the open scene was being saved; BinaryScene for the copy's
    /// binary-scene refusal; LeftBehind when the half-written copy could not be cleaned up
    /// (<see cref="AvatarProjectImporter.CleanupDeferredKey"/>); Other for anything else.
    /// </summary>
    public static AvatarCopyFailureKind Classify(Exception failure, bool saving)
    {
        ArgumentNullException.ThrowIfNull(failure);
        if (saving) return AvatarCopyFailureKind.SceneSave;
        if (failure is AvatarCopyException { Reason: AvatarCopyRefusal.BinaryScene }) return AvatarCopyFailureKind.BinaryScene;
        return failure.Data[AvatarProjectImporter.CleanupDeferredKey] is true
            ? AvatarCopyFailureKind.LeftBehind
            : AvatarCopyFailureKind.Other;
    }

    /// <summary>The journal's outcome word for a kind: its name in camelCase.</summary>
    public static string Outcome(AvatarCopyFailureKind kind) => kind switch
    {
        AvatarCopyFailureKind.SceneSave => "sceneSave",
        AvatarCopyFailureKind.BinaryScene => "binaryScene",
        AvatarCopyFailureKind.LeftBehind => "leftBehind",
        _ => "other",
    };
}
