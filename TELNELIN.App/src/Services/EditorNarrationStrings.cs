/*
 * Builds the localized sentences for editor-startup progress, bridge errors, editor dialogs, disk
 * shortfalls, and toggle and wardrobe errors, as extension methods on ILocalizedStrings. Each
 * method picks a resource key by pattern-matching fields of its input, often building the key from
 * an enum or reason name. It then either looks the key up or formats it with values from the
 * input. Every low-disk sentence goes through FormatLowDisk, and package failures share
 * PackageCopyKey and PackageToastKey, so several cases reach the same copy. DescribeWardrobeError
 * recurses into nested failures and hands toggle and bridge exceptions to their own describers.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Services;

/// <summary>
/// Turns editor-startup narration and bridge, toggle and wardrobe failures into the sentences the
/// user sees.
/// </summary>
public static class EditorNarrationStrings
{
    public static string Describe(this ILocalizedStrings strings, EditorStartupNarration narration)
    {
        // Most steps read a key built from the step name, so a step X reads Bridge_NarrationX.
        // Only a restart that carries attempt data and the three world-count steps pass arguments,
        // and RestartingEditor without restart data uses its plain key.
        var baseLine = narration.Step switch
        {
            EditorNarrationStep.RestartingEditor => narration.Restart is { } restarting
                ? strings.Format("Bridge_NarrationRestartingEditor", restarting.Attempt, restarting.MaxAttempts)
                : strings[$"Bridge_Narration{narration.Step}"],
            EditorNarrationStep.DisablingDisabledLayoutWorlds
                or EditorNarrationStep.DisablingSystemLayoutWorlds
                or EditorNarrationStep.DegreeWorldsPubliclyClaimed
                => strings.Format($"Bridge_Narration{narration.Step}", narration.Count),
            _ => strings[$"Bridge_Narration{narration.Step}"],
        };

        // When restart data is present but the step is something else, the step's line is wrapped
        // in the restart prefix with the attempt and maximum. The RestartingEditor line already
        // names the attempt, so it is not wrapped a second time.
        return narration is { Restart: { } restart } && narration.Step != EditorNarrationStep.RestartingEditor
            ? strings.Format("Bridge_NarrationRestartPrefixFormat", restart.Attempt, restart.MaxAttempts, baseLine)
            : baseLine;
    }

    /// <summary>
    /// The sentence for a bridge failure: the editor-start, root, compile, licensing and dialog
    /// cases each get their own copy; anything else falls back to an instantiate refusal or the
    /// error code's own template.
    /// </summary>
    public static string DescribeBridgeError(this ILocalizedStrings strings, BridgeException exception)
    {
        // This runs before the switch, so a missing descriptor reads as the not-an-avatar copy
        // whatever code the exception carries.
        if (BridgeRefusalReason.IsNoDescriptor(exception))
            return strings["Wardrobe_ErrorBaseNotAvatar"];

        // The first matching case wins. For each code and reason, the narrower patterns (with
        // shortfall data, a named dialog or a titled dialog) sit above their broader fallbacks.
        switch (exception)
        {
            // A root miss raised by promoteSceneAvatar leaves the switch, so the root-not-found
            // copies below are skipped and the code after the switch decides.
            case { Code: BridgeErrorCode.RootMissing, Reason: "rootNotFound", Method: "promoteSceneAvatar" }:
                break;
            case { Code: BridgeErrorCode.RootMissing, Reason: "rootNotFound", RootMiss.ActiveScene: "other" or "untitled" }:
                return strings["Bridge_ErrorRootNotFoundOtherScene"];
            case { Code: BridgeErrorCode.RootMissing, Reason: "rootNotFound" }:
                return strings["Bridge_ErrorRootNotFound"];
            // With a shortfall the sentence names the drive and sizes; without one, the next
            // case's plain low-disk copy is used.
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "lowDisk", LowDisk: { } shortfall }:
                return FormatLowDisk(strings, "Bridge_ErrorStartLowDiskFormat", shortfall);
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "lowDisk" }:
                return strings["Bridge_ErrorStartLowDisk"];
            // A start blocked by, or ended after, the low-disk dialog reuses the sized low-disk
            // copy when sizes are known. Without sizes, the two reasons split into the blocked and
            // closed copies that follow.
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "dialogBlocked" or "editorExited", Dialog: "lowDiskSpace", LowDisk: { } shortfall }:
                return FormatLowDisk(strings, "Bridge_ErrorStartLowDiskFormat", shortfall);
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "dialogBlocked", Dialog: "lowDiskSpace" }:
                return strings["Bridge_ErrorStartLowDisk"];
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "editorExited", Dialog: "lowDiskSpace" }:
                return strings["Bridge_ErrorStartUnityClosedLowDisk"];
            // A file-system package failure that comes with a shortfall reads as low disk, ahead
            // of the package-files copy that PackageCopyKey would otherwise give.
            case { Code: BridgeErrorCode.EditorStartFailed, PackageFailure: "fileSystem", LowDisk: { } shortfall }:
                return FormatLowDisk(strings, "Bridge_ErrorStartLowDiskFormat", shortfall);
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "dialogBlocked", Dialog: "packageManagerError" }:
                return strings[PackageCopyKey(exception.PackageFailure)];
            // A blocking dialog with a non-empty title is named by that title, and its button line
            // is added only when it has at least one button.
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "dialogBlocked", DialogContent: { Title.Length: > 0 } startupDialog }:
                return startupDialog.Buttons is { Count: > 0 }
                    ? strings.Format("Bridge_ErrorStartDialogBlockedNamedFormat", startupDialog.Title, startupDialog.ButtonLine)
                    : strings.Format("Bridge_ErrorStartDialogBlockedTitledFormat", startupDialog.Title);
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "dialogBlocked" }:
                return strings["Bridge_ErrorStartDialogBlocked"];
            // A null PackageFailure does not match here, but in the packagesUnresolved case below
            // it reaches PackageCopyKey and gets the download copy.
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "editorExited", PackageFailure: not null }:
                return strings[PackageCopyKey(exception.PackageFailure)];
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "packagesUnresolved" }:
                return strings[PackageCopyKey(exception.PackageFailure)];
            case { Code: BridgeErrorCode.EditorStartFailed, Reason: "unityMissing" }:
                return strings["Bridge_ErrorStartUnityMissing"];
            // The sessionEnding and stoppedByTelnelin reasons match whatever the code is.
            case { Reason: "sessionEnding" }:
                return strings["Bridge_ErrorStartSessionEnding"];
            case { Reason: "stoppedByTelnelin" }:
                return strings["Bridge_ErrorStartStoppedByTelnelin"];
            case { Code: BridgeErrorCode.State, Reason: "playMode" }:
                return strings["Bridge_ErrorPlayMode"];
            case { Code: BridgeErrorCode.ProjectCompileErrors, CompileCulprit: { Kind: "pinnedPackage", Folder: { } folder } }:
                return strings.Format("Bridge_ErrorProjectCompileErrorsPinnedFormat",
                    CompileCulpritCopy.PackageIdOf(folder));
            // An empty message gets the unnamed copy instead of a template with a blank slot. A
            // message that matches neither this case nor the kept-editor case falls through to the
            // code after the switch.
            case { Code: BridgeErrorCode.ProjectCompileErrors, Message: "" }:
                return strings["Bridge_ErrorProjectCompileErrorsUnnamed"];
            case { Code: BridgeErrorCode.ProjectCompileErrors, EditorKept: true }:
                return strings.Format("Bridge_ErrorProjectCompileErrorsKept", exception.Message);
            case { Code: BridgeErrorCode.LicensingClient, Reason: "licensingClient" }:
                return strings["Bridge_ErrorUnityLicensingClient"];
            case { Code: BridgeErrorCode.DialogBlocked, DialogContent: { Title.Length: > 0 } dialog }:
                return dialog.Buttons is { Count: > 0 }
                    ? strings.Format("Bridge_ErrorDialogBlockedNamedFormat", dialog.Title, dialog.ButtonLine)
                    : strings.Format("Bridge_ErrorDialogBlockedTitledFormat", dialog.Title);
        }

        // Unmatched cases end here. An instantiate refusal picks a key from its name; otherwise
        // the key is built from the error code and formatted with the message, so code State with
        // no matching reason reads Bridge_ErrorState.
        return InstantiateRefusals.From(exception) is { } instantiateRefusal
            ? strings[$"Bridge_ErrorInstantiate{instantiateRefusal}"]
            : strings.Format($"Bridge_Error{exception.Code}", exception.Message);
    }

    /// <summary>
    /// Toast copy for a dialog the editor raised mid-job. A low-disk shortfall names the drive and
    /// sizes; a package-manager error is classified into its package copy; any other dialog is
    /// named by its title and buttons when it has them.
    /// </summary>
    public static string DescribeUnityDialogToast(this ILocalizedStrings strings, string token, EditorDialogContent? content, DiskShortfall? lowDisk = null)
    {
        // This runs before the switch, so a package-manager dialog that comes with a shortfall
        // reads as low disk instead of as a package error.
        if (token == "packageManagerError" && lowDisk is not null)
            return FormatLowDisk(strings, "AppShell_UnityDialogToastLowDiskFormat", lowDisk);
        // For a package-manager dialog, the text is classified together with its file-system
        // check, and PackageToastKey turns the class into a key. An empty or missing text gives
        // null, which maps to the generic package toast.
        return token switch
        {
            "lowDiskSpace" when lowDisk is not null => FormatLowDisk(strings, "AppShell_UnityDialogToastLowDiskFormat", lowDisk),
            "lowDiskSpace" => strings["AppShell_UnityDialogToastLowDiskMessage"],
            "packageManagerError" => strings[PackageToastKey(content is { Text.Length: > 0 }
                ? PackageFailureClass.Classify(content.Text, PackageFailureClass.OpensFileSystemBlock(content.Text))
                : null)],
            _ => content is { Title: { Length: > 0 } } && content.Buttons is { Count: > 0 }
                ? strings.Format("AppShell_UnityDialogToastNamedFormat", content.Title, content.ButtonLine)
                : content is { Title: { Length: > 0 } }
                    ? strings.Format("AppShell_UnityDialogToastTitledFormat", content.Title)
                    : strings["AppShell_UnityDialogToastMessage"],
        };
    }

    /// <summary>The low-disk dialog's message.</summary>
    public static string DescribeLowDiskPrompt(this ILocalizedStrings strings, DiskShortfall shortfall)
        => FormatLowDisk(strings, "LowDisk_MessageFormat", shortfall);

    /// <summary>The shortfall copy shown before an operation runs.</summary>
    public static string DescribeLowDiskPreflight(this ILocalizedStrings strings, DiskShortfall shortfall)
        => FormatLowDisk(strings, "LowDisk_MessageFormat", shortfall);

    /// <summary>
    /// The keys differ exactly in carrying the drive slot, so the dispatch lives in one place
    /// instead of every call site. Free space is formatted down; the needed size stays exact.
    /// </summary>
    private static string FormatLowDisk(this ILocalizedStrings strings, string key, DiskShortfall shortfall)
    {
        var free = ByteSizeText.FormatDown(shortfall.FreeBytes);
        var needed = ByteSizeText.Format(shortfall.NeededBytes);
        // Without a drive, the Format in the key becomes NoDriveFormat, so LowDisk_MessageFormat
        // becomes LowDisk_MessageNoDriveFormat, and only the two sizes are passed.
        return shortfall.Drive is { } drive
            ? strings.Format(key, drive, free, needed)
            : strings.Format(key.Replace("Format", "NoDriveFormat", StringComparison.Ordinal), free, needed);
    }

    /// <summary>The error resource key for a package failure class.</summary>
    internal static string PackageCopyKey(string? packageFailure) => packageFailure switch
    {
        "serverMissing" => "Bridge_ErrorStartUnityBroken",
        "serverBlocked" => "Bridge_ErrorStartUnityBlocked",
        "fileSystem" => "Bridge_ErrorStartPackageFiles",
        _ => "Bridge_ErrorStartPackageDownload",
    };

    /// <summary>The toast resource key for a package failure class.</summary>
    internal static string PackageToastKey(string? packageFailure) => packageFailure switch
    {
        "serverMissing" => "AppShell_UnityDialogToastUnityBroken",
        "serverBlocked" => "AppShell_UnityDialogToastUnityBlocked",
        "fileSystem" => "AppShell_UnityDialogToastPackageFiles",
        _ => "AppShell_UnityDialogToastPackageMessage",
    };

    /// <summary>
    /// The choice of copy is handed to PieceSwitchCopy, with a plain lookup delegate and a format
    /// delegate both backed by these strings.
    /// </summary>
    public static string DescribeToggleError(this ILocalizedStrings strings, ToggleException exception)
        => PieceSwitchCopy.DescribeToggleError(
            exception,
            key => strings[key],
            (key, arguments) => strings.Format(key, arguments));

    /// <summary>
    /// Arms are tried in order, so the specific WardrobeException shapes come before the catch-all
    /// arm, which reads Wardrobe_Error plus the error name. SwapIncomplete describes its inner
    /// exception recursively. EditionSwitchIncomplete does so only for an AggregateException with
    /// exactly two inner exceptions; any other count falls to the catch-all. Exceptions that match
    /// no arm use the unexpected-error template with their message.
    /// </summary>
    public static string DescribeWardrobeError(this ILocalizedStrings strings, Exception exception) => exception switch
    {
        WardrobeException { Error: WardrobeError.ImportCompileFailed, CompileFailure: { } failure }
            => strings.DescribeCompileFailure(failure),
        WardrobeException { Error: WardrobeError.ScenePromotionFailed, PromotionRefusal: { } refusal }
            => strings[$"Wardrobe_ErrorPromotion{refusal}"],
        WardrobeException { Error: WardrobeError.SceneOutOfSync, Reason: "otherSceneActive" or "untitledSceneActive" }
            => strings["Wardrobe_ErrorSceneOutOfSyncOtherScene"],
        WardrobeException { Error: WardrobeError.SwapIncomplete, InnerException: { } inner }
            => strings.Format("Wardrobe_ErrorSwapIncomplete", strings.DescribeWardrobeError(inner)),
        WardrobeException { Error: WardrobeError.EditionSwitchIncomplete, InnerException: AggregateException { InnerExceptions: [var first, var second] } }
            => strings.Format("Wardrobe_ErrorEditionSwitchIncomplete",
                strings.DescribeWardrobeError(first), strings.DescribeWardrobeError(second)),
        WardrobeException { Error: WardrobeError.ItemNotFound or WardrobeError.ItemInUse or WardrobeError.ItemAlreadyExists, Subject: { } subject } wardrobe
            => strings.Format($"Wardrobe_Error{wardrobe.Error}Format", subject),
        WardrobeException wardrobe => strings[$"Wardrobe_Error{wardrobe.Error}"],
        ToggleException toggle => strings.DescribeToggleError(toggle),
        BridgeException bridge => strings.DescribeBridgeError(bridge),
        _ => strings.Format("Error_UnexpectedFormat", exception.Message),
    };

    private static string DescribeCompileFailure(this ILocalizedStrings strings, WardrobeCompileFailure failure)
    {
        // When the import kept the files that were already there, this copy wins over any rollback
        // detail.
        if (failure.KeptExistingFiles)
            return strings.Format("Wardrobe_ErrorImportCompileFailedKeptFormat", failure.Summary);

        // ImportedRoots are listed when there are any; otherwise Roots are listed.
        var roots = failure.ImportedRoots.Count > 0 ? failure.ImportedRoots : failure.Roots;
        // No rollback, or one that removed nothing, says the roots were not removed. A healed
        // rollback reads as rolled back, or as the world-asset copy when ReferencesUdon is set. A
        // rollback that still fails to compile reports its error count, with 0 when the count is
        // unknown. Anything else is unconfirmed.
        return failure.Rollback switch
        {
            null or { RemovedRoots.Count: 0 }
                => strings.Format("Wardrobe_ErrorImportCompileFailedNotRemovedFormat", failure.Summary, string.Join(", ", roots)),
            { Healed: true } => failure.ReferencesUdon
                ? strings.Format("Wardrobe_ErrorImportCompileFailedWorldAssetFormat", failure.Summary)
                : strings.Format("Wardrobe_ErrorImportCompileFailedRolledBackFormat", failure.Summary),
            { CompileFailed: true } rollback
                => strings.Format("Wardrobe_ErrorImportCompileFailedStillBrokenFormat", failure.Summary, rollback.CompileErrors ?? 0),
            _ => strings.Format("Wardrobe_ErrorImportCompileFailedUnconfirmedFormat", failure.Summary),
        };
    }
}
