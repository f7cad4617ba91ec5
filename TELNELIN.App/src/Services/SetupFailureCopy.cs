using System;
using System.IO;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;

namespace TELNELIN.App.Services;

/// <summary>
/// The one place a failed Create Project setup turns into words and a recovery.
/// Every unknown falls back to the stage's own copy — never a blank
/// and never a manufactured cause.
/// </summary>
internal static class SetupFailureCopy
{
    /// <summary>
    /// One thing a failure's <b>Fix it</b> can do.
    /// </summary>
    public enum Fix
    {
        /// <summary>No Fix It button.</summary>
        None,

        /// <summary>Pick the Unity Editor.</summary>
        ChooseUnity,

        /// <summary>Pick Unity Hub.</summary>
        ChooseHub,
    }

    /// <summary>
    /// Words and recovery for a setup failure, with the move line
    /// tacked on when the words don't already name the moved leftover.
    /// </summary>
    public static (string Words, Fix Fix) Describe(
        Exception exception, SetupStage stage, ILocalizedStrings strings, string pinnedVersion)
    {
        (string words, Fix fix) = DescribeFailure(exception, stage, strings, pinnedVersion);
        // Only a step exception carries a moved leftover; without one there is nothing to append.
        string? movedTo = SetupStepException.Find(exception)?.MovedLeftover;
        // Skip the note when the chosen words already name the moved folder, so the path never
        // appears twice.
        if (movedTo is { Length: > 0 } && !words.Contains(movedTo, StringComparison.OrdinalIgnoreCase))
        {
            string? note = LeftoverNote(movedTo, strings);
            if (note is not null)
            {
                // The note is appended after the failure words, so the cause reads first and the
                // move second.
                words = words + " " + note;
            }
        }
        return (words, fix);
    }

    /// <summary>
    /// The move line for <paramref name="movedTo"/>, or <c>null</c> when nothing was moved. Exposed
    /// for surfaces whose own cause copy is richer than the setup's generic words.
    /// </summary>
    public static string? LeftoverNote(string? movedTo, ILocalizedStrings strings)
    {
        // The null check runs before the length test, so a null strings throws even when nothing
        // was moved.
        ArgumentNullException.ThrowIfNull(strings);
        return movedTo is { Length: > 0 }
            ? strings.Format("CreateProject_LeftoverMovedFormat", movedTo)
            : null;
    }

    /// <summary>
    /// Order is precedence: the first match wins, and each check below outranks every later one.
    /// </summary>
    private static (string Words, Fix Fix) DescribeFailure(
        Exception exception, SetupStage stage, ILocalizedStrings strings, string pinnedVersion)
    {
        ArgumentNullException.ThrowIfNull(strings);

        // One answer for every stage: the user declined elevation.
        if (exception is ElevationDeclinedException)
        {
            // A declined elevation gets one answer at every stage, ahead of file causes and step
            // reasons.
            return (strings["CreateProject_FailedElevationDeclined"], Fix.ChooseHub);
        }

        // A held file or a full disk outranks the step's own copy.
        if (FileCause(exception) is { } cause)
        {
            // A file cause keeps its own words but takes the stage's fix, so a busy file during
            // Tooling shows no button.
            return (strings[cause], StageFix(stage));
        }

        // A transient cause gets the generic line and no button.
        if (SetupFailures.IsTransient(exception))
        {
            // A transient failure gets the generic line and no button, since picking a different
            // tool would not help.
            return (strings["CreateProject_Failed"], Fix.None);
        }

        // Another installer already holds the machine.
        if (exception is HubInstallException { Verdict: HubInstallVerdict.ProbeInconclusive or HubInstallVerdict.Busy })
        {
            // An inconclusive probe reads the same as a busy installer, because another installer
            // may still hold the machine.
            return (strings["CreateProject_FailedHubInstaller"], Fix.ChooseHub);
        }

        // Words for the step that actually failed, when it names a reason.
        if (SetupStepFailure(SetupStepException.Find(exception), strings, pinnedVersion) is { } step)
        {
            // A step reason overrides the stage copy only when SetupStepFailure maps it; unmapped
            // reasons return null here.
            return step;
        }

        // The last fallback, so every failure gets words and never a blank.
        return StageCopy(stage, strings, pinnedVersion);
    }

    /// <summary>Where each point-of-use refusal's fix lands, by stage.</summary>
    private static Fix StageFix(SetupStage stage) => stage switch
    {
        SetupStage.DownloadingUnityHub or SetupStage.InstallingUnityHub => Fix.ChooseHub,
        SetupStage.InstallingVrcGet or SetupStage.CreatingProject => Fix.None,
        _ => Fix.ChooseUnity,
    };

    /// <summary>
    /// The stage's own copy — the honest generic for everything unnamed.
    /// </summary>
    private static (string Words, Fix Fix) StageCopy(SetupStage stage, ILocalizedStrings strings, string pinnedVersion)
        => stage switch
        {
            SetupStage.DownloadingUnityHub or SetupStage.InstallingUnityHub => (strings["CreateProject_FailedHub"], Fix.ChooseHub),
            SetupStage.InstallingUnityEditor
                => (strings.Format("CreateProject_FailedEditorFormat", pinnedVersion), Fix.ChooseUnity),
            SetupStage.InstallingVrcGet => (strings["CreateProject_FailedTooling"], Fix.None),
            SetupStage.CreatingProject => (strings["CreateProject_FailedProject"], Fix.None),
            _ => (strings.Format("CreateProject_FailedEnvironmentFormat", pinnedVersion), Fix.ChooseUnity),
        };

    /// <summary>
    /// The failure when the thrown step carries a reason.
    /// <c>null</c> when there's no step or no named reason; the caller then falls
    /// through to the stage's own copy.
    /// </summary>
    private static (string Words, Fix Fix)? SetupStepFailure(
        SetupStepException? step, ILocalizedStrings strings, string pinned)
    {
        // A null step and an unlisted reason both reach default and return null.
        switch (step?.Reason)
        {
            case SetupStepReason.ProjectDirNotEmpty:
                return (strings["CreateProject_FailedFolderNotEmpty"], Fix.None);

            case SetupStepReason.EditorNotPresentAfterInstall:
                return (strings.Format("CreateProject_FailedEditorNotInstalledFormat", pinned), Fix.ChooseUnity);

            case SetupStepReason.EditorInstallFailed:
                // The install facts may be null; EditorInstallFailure then uses the generic
                // install line.
                return EditorInstallFailure(step.HubInstall, strings, pinned);

            // LowDisk without shortfall facts does not match here and falls to default, then to
            // the stage copy.
            case SetupStepReason.EditorInstallLowDisk when step.LowDisk is { } lowDisk:
                return (EditorLowDisk(lowDisk, strings, pinned), Fix.ChooseUnity);

            // Every evidence problem asks for a reinstall, and none offers a pick.
            case SetupStepReason.EditorEvidenceUnconfirmed
                or SetupStepReason.EditorEvidenceChanged
                or SetupStepReason.EditorEvidenceStatError:
                return (strings["CreateProject_FailedReinstall"], Fix.None);

            case SetupStepReason.VrcGetMissing or SetupStepReason.VrcGetHashMismatch:
                return (strings["CreateProject_FailedTooling"], Fix.None);

            // A missing vrc-get outranks the step's own copy.
            case SetupStepReason.VrcGetRepoFailed
                or SetupStepReason.VrcGetInstallFailed
                or SetupStepReason.VrcGetResolveFailed:
                if (step.VrcGet?.Cause == VrcGetCause.NotFound)
                {
                    return (strings["CreateProject_FailedVrcGetNotFound"], Fix.None);
                }
                // Fires only when the cause is not NotFound; each of the three reasons maps to its
                // own key.
                return (strings[step.Reason switch
                {
                    SetupStepReason.VrcGetRepoFailed => "CreateProject_FailedVrcGetRepo",
                    SetupStepReason.VrcGetInstallFailed => "CreateProject_FailedVrcGetInstall",
                    _ => "CreateProject_FailedVrcGetResolve",
                }], Fix.None);

            case SetupStepReason.EnvNotReady:
                return (strings.Format("CreateProject_FailedEnvironmentFormat", pinned), Fix.ChooseUnity);

            // Must stay ahead of the plain EditorRemoveFailed case, or a declined prompt would get
            // the generic remove words.
            case SetupStepReason.EditorRemoveFailed when step.InnerException is ElevationDeclinedException:
                return (strings.Format("CreateProject_FailedEditorRemoveDeclinedFormat", pinned), Fix.None);

            case SetupStepReason.EditorRemoveFailed:
                return (strings.Format("CreateProject_FailedEditorRemoveFormat", pinned), Fix.None);

            default:
                return null;
        }
    }

    /// <summary>
    /// Words for the headless install's facts; an unmapped cause gets the generic install line.
    /// </summary>
    private static (string Words, Fix Fix) EditorInstallFailure(
        HubEditorInstallFacts? facts, ILocalizedStrings strings, string pinned)
    {
        if (facts is not null)
        {
            switch (facts.Cause)
            {
                // Without a known drive, the break drops to the generic install line.
                case HubCause.DiskFull:
                    if (facts.InstallDrive is { Length: > 0 } drive)
                    {
                        return (strings.Format("CreateProject_FailedEditorDiskFullFormat", pinned, drive),
                            Fix.ChooseUnity);
                    }
                    break;

                case HubCause.AlreadyInstalled:
                    // A completed move takes precedence over the kept-leftover words.
                    if (facts.LeftoverMove == "moved" && facts.LeftoverFolder is { Length: > 0 } moved)
                    {
                        return (strings.Format("CreateProject_FailedEditorStillInstalledFormat", pinned, moved),
                            Fix.None);
                    }
                    if (facts.VersionFolder is { } folder && folder != VersionFolderState.Absent && facts.LeftoverFolder is { Length: > 0 } kept)
                    {
                        // Any LeftoverMove other than "declined" gets the plain leftover words.
                        bool declined = facts.LeftoverMove == "declined";
                        return (
                            strings.Format(
                                declined
                                    ? "CreateProject_FailedEditorLeftoverDeclinedFormat"
                                    : "CreateProject_FailedEditorLeftoverFormat",
                                pinned,
                                kept),
                            Fix.None);
                    }
                    // No leftover to name, so offer picking an existing Editor.
                    return (strings.Format("CreateProject_FailedEditorAlreadyInstalledFormat", pinned),
                        Fix.ChooseUnity);

                case HubCause.ElevationDeclined:
                    return (strings.Format("CreateProject_FailedEditorElevationDeclinedFormat", pinned), Fix.ChooseUnity);
            }
        }
        return (strings.Format("CreateProject_FailedEditorInstallFormat", pinned), Fix.ChooseUnity);
    }

    private static string EditorLowDisk(DiskShortfall lowDisk, ILocalizedStrings strings, string pinned)
        => lowDisk.Drive is { Length: > 0 } drive
            ? strings.Format("CreateProject_FailedEditorLowDiskFormat", pinned, drive,
                ByteSizeText.FormatDown(lowDisk.FreeBytes), ByteSizeText.Format(lowDisk.NeededBytes))
            : strings.Format("CreateProject_FailedEditorLowDiskNoDriveFormat", pinned,
                ByteSizeText.FormatDown(lowDisk.FreeBytes), ByteSizeText.Format(lowDisk.NeededBytes));

    /// <summary>
    /// The key for a full disk, a held vrc-get file, a busy file or a denied file — or <c>null</c>.
    /// </summary>
    private static string? FileCause(Exception exception)
    {
        // The vrc-get facts come from the step exception, when there is one.
        VrcGetFailure? vrcGet = SetupStepException.Find(exception)?.VrcGet;
        VrcGetCause? cause = vrcGet?.Cause;
        // A full disk is checked first, whether the IO error or vrc-get reports it.
        if (SetupIoCause.IsDiskFull(exception) || cause is VrcGetCause.DiskFull)
        {
            return "CreateProject_FailedDiskFull";
        }

        if (vrcGet?.IsHeldFile == true)
        {
            return "CreateProject_FailedVrcGetFileHeld";
        }

        // A held vrc-get file is already handled above, so only a general busy file lands here.
        if (SetupIoCause.IsFileInUse(exception))
        {
            return "CreateProject_FailedFileBusy";
        }

        // Access denied has the lowest priority; null lets DescribeFailure keep looking.
        return SetupIoCause.IsAccessDenied(exception) ? "CreateProject_FailedFileDenied" : null;
    }

    /// <summary>The failure surface's action label for <paramref name="fix"/>.</summary>
    public static string FixButtonText(Fix fix, ILocalizedStrings strings) => fix switch
    {
        Fix.ChooseUnity => strings["CreateProject_ChooseUnityButton"],
        Fix.ChooseHub => strings["CreateProject_ChooseHubButton"],
        _ => string.Empty,
    };

    /// <summary>
    /// Validate a pick and, when it checks out, store it. Hub picks
    /// are content-neutral (any Unity Hub.exe), the returned tag says why; Editor picks go
    /// through <c>UnityEditorExecutable.Inspect</c> against this version's pin — an unknown
    /// version is a refusal with its own words, never a guess-accept.
    /// </summary>
    public static (bool Accepted, string? Words, string Reason) ApplyPick(
        Fix fix,
        string picked,
        IAppSettingsService settings,
        KnownGoodVersions versions,
        ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(versions);
        ArgumentNullException.ThrowIfNull(strings);
        // Any fix other than ChooseHub, None included, goes down the Editor path.
        if (fix == Fix.ChooseHub)
        {
            // Only the file name is checked; the folder and the file's contents are not.
            if (!string.Equals(Path.GetFileName(picked), "Unity Hub.exe", StringComparison.OrdinalIgnoreCase))
            {
                return (false, strings["CreateProject_PickNotHub"], "notHub");
            }
            // Settings change only after validation passes; a refusal leaves them untouched.
            settings.Update(s => s with { UnityHubPath = picked });
            return (true, null, "accepted");
        }

        UnityEditorPick pick = UnityEditorExecutable.Inspect(picked, versions);
        string? refusal = pick.Verdict switch
        {
            UnityEditorPickVerdict.NotUnity => strings["CreateProject_PickNotUnity"],
            UnityEditorPickVerdict.WrongVersion => pick.Version is { } v
                ? strings.Format("CreateProject_PickWrongVersionFormat", v, versions.Unity.Version)
                : strings.Format("CreateProject_PickUnknownVersionFormat", versions.Unity.Version),
            _ => null,
        };
        if (refusal is not null)
        {
            // The reason tag separates a wrong version from an unreadable one, because only the
            // latter has no pick.Version.
            string reason = pick.Verdict == UnityEditorPickVerdict.NotUnity
                ? "notUnity"
                : pick.Version is null ? "unknownVersion" : "wrongVersion";
            return (false, refusal, reason);
        }

        settings.Update(s => s with { UnityEditorPath = picked });
        return (true, null, "accepted");
    }
}
