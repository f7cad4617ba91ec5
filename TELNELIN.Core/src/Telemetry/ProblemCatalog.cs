namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Which failures are worth an offer to send.
/// </summary>
public static class ProblemCatalog
{
    /// <summary>
    /// The journal code of the Unity license wall. An event carrying it is not a fault,
    /// unless its reason is <c>licensingClient</c>; then <see cref="ClassifyFault"/> decides.
    /// </summary>
    public static readonly string UnityLicenseWall =
        TELNELIN.Core.Bridge.BridgeException.JournalCodeOf(TELNELIN.Core.Bridge.BridgeErrorCode.UnityLicenseNeeded);

    /// <summary>Upload errors that are the user's own state rather than a fault.</summary>
    static readonly HashSet<string> UploadUserStates = new(StringComparer.OrdinalIgnoreCase)
    {
        "NotLoggedIn", "NotAttested", "NothingChanged",
        "NotOwner", "ownership",
        "UnsyncedChanges", "TakeOverUpdatePending",
        "BaseNotApplied", "AlreadyRunning", "PanelClosed", "NeverUploaded",
    };

    /// <summary>
    /// Intake error codes that come from the user's archive rather than a fault; matched
    /// case-sensitively, unlike the upload states.
    /// </summary>
    static readonly HashSet<string> IntakeUserStates = new(StringComparer.Ordinal)
    {
        "archive-password-wrong", "archive-in-use", "archive-truncated",
    };

    /// <summary>
    /// Returns null when the event is not a fault. The license wall and self-reported stops are
    /// filtered before any event name is looked at, so they win over every name-specific rule.
    /// </summary>
    public static ProblemKind? Classify(string name, IReadOnlyDictionary<string, string> data)
    {
        // The license wall is not a fault, unless the licensing client is the reason: ClassifyFault decides then.
        var unityLicenseWall = Value(data, "error") == UnityLicenseWall
            && Value(data, "reason") != "licensingClient";

        if (unityLicenseWall)
        {
            return null;
        }

        // Stops that carry their own reason are not faults.
        switch (Value(data, "reason"))
        {
            // Any event carrying one of these reasons is dropped whatever its name, including a
            // license wall whose reason is licensingClient would never reach here.
            case "stoppedByTelnelin": case "sessionEnding": case "lowDisk": case "editorInstallLowDisk": case "playMode": return null;
        }

        // A low-disk dialog for a disk that really is short is not a fault.
        if (Value(data, "dialog") == "lowDiskSpace")
        {
            // Only the exact string "true" counts; a missing or other value falls through to
            // ClassifyFault.
            if (Value(data, "diskShort") == "true")
            {
                return null;
            }
        }

        return ClassifyFault(name, data);
    }

    private static ProblemKind? ClassifyFault(string name, IReadOnlyDictionary<string, string> data)
    {
        // Assigned only in the intake case; declared here because a switch section cannot scope it
        // alone.
        string? code;
        switch (name)
        {
            case "CreateFinished":
                if (Value(data, "outcome") == "failed")
                {
                    return ProblemKind.SetupFailed;
                }

                break;

            case "PreviewStartFailed":
                return ProblemKind.PreviewFailed;

            case "TestModeFailed":
                return ProblemKind.TryItFailed;

            case "UploadFailedShown":
            case "UploadFailedUnshown":
                // Upload errors that are the user's own state are not faults.
                if (!UploadUserStates.Contains(Value(data, "error") ?? ""))
                {
                    return ProblemKind.UploadFailed;
                }

                break;

            case "WardrobeApplyFailed":
                // A base apply that stopped at the scene-root choice with its roots listed is not a fault.
                if (Value(data, "op") == "Base"
                    && Value(data, "error") == "SceneRootChoice"
                    && Value(data, "rootsListed") == "true")
                {
                    return null;
                }

                // Falls through so a base apply that is not the listed scene-root choice still
                // gets the op check below.
                goto case "WardrobeRemoveFailed";

            case "WardrobeRemoveFailed":
                // Only base and outfit operations count.
                if (Value(data, "op") is "Base" or "Outfit")
                {
                    return ProblemKind.WardrobeFailed;
                }

                break;

            case "UpdateDownloadFailed":
                return ProblemKind.UpdateFailed;

            case "LicenseActivationFailed":
                if (Value(data, "outcome") is "Unreachable" or "exception")
                {
                    return ProblemKind.LicenseActivationFailed;
                }

                break; // any other outcome is not a fault

            case "AbilitiesSyncFailed":
                return ProblemKind.AbilitiesSyncFailed;

            case "TransformSyncFailed":
                return ProblemKind.TransformSyncFailed;

            case "IntakeExtractionFailed":
                code = Value(data, "code");
                // A missing code counts as a fault, so intake failures are reported unless the
                // code is a known user state.
                if (code == null || !IntakeUserStates.Contains(code))
                {
                    return ProblemKind.IntakeExtractionFailed;
                }

                break;

            case "ImportFailed":
                if (Value(data, "outcome") == "error")
                {
                    return ProblemKind.AvatarImportFailed;
                }

                break;

            case "PreviousSessionEndedUnclean":
                // Both conditions depend on values that may be null; reported only for end kinds
                // SessionEndedBy accepts and non-dev previous builds.
                if (SessionEndedBy.IsReported(Value(data, "endedBy")) && !PreviousSession.IsDevBuild(Value(data, "previousVersion")))
                {
                    return ProblemKind.SessionEndedUnclean;
                }

                break;
        }

        return null;
    }

    /// <summary>
    /// Tolerates a null dictionary and returns null for a missing key; empty values are returned as
    /// they are, unlike ProblemCause.Value.
    /// </summary>
    static string? Value(IReadOnlyDictionary<string, string>? data, string key)
        => data is not null && data.TryGetValue(key, out var value) ? value : null;
}
