using TELNELIN.Core.Bridge;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Services;

/// <summary>The one fix a compile-culprit offer puts on its primary button.</summary>
public enum CompileCulpritAction
{
    /// <summary>Nothing to do but close.</summary>
    None,
    /// <summary>Remove the library item's files from the project, then retry.</summary>
    Remove,
    /// <summary>Take the item off the avatar, strip its files, then retry.</summary>
    TakeOffAndRemove,
    /// <summary>Reveal the folder Unity named.</summary>
    ShowFolder,
    /// <summary>Put a pinned package back to its shipped version, then retry.</summary>
    RepairPackage,
}

/// <summary>What the user chose in a compile-culprit dialog.</summary>
public enum CompileCulpritChoice
{
    /// <summary>Closed, declined, or not shown.</summary>
    None,
    Remove,
    TakeOffAndRemove,
    ShowFolder,
    RepairPackage,
}

/// <summary>How the start flow helps with a compile failure.</summary>
public enum CompileFixKind
{
    /// <summary>No fix to offer.</summary>
    None,
    /// <summary>No culprit was named, but removable embedded packages were found: offer their removal.</summary>
    RemoveEmbedded,
    /// <summary>Offer the culprit's own fix.</summary>
    Offer,
}

/// <summary>
/// A compile-culprit dialog's copy: its fix, title, body and buttons. A null
/// <paramref name="PrimaryLabel"/> shows only the close button.
/// </summary>
public sealed record CompileCulpritOffer(
    CompileCulpritAction Primary, string Title, string Body, string? PrimaryLabel, string CloseLabel);

/// <summary>The start flow's plan for a compile failure.</summary>
public sealed record CompileFixPlan(CompileFixKind Kind, CompileCulpritOffer? Offer);

/// <summary>
/// What the app says and offers about the project part Unity's compile errors trace back to
/// (<see cref="CompileCulprit"/>), and the journal tokens for the offer and its answer.
/// </summary>
public static class CompileCulpritCopy
{
    private const string PackagesPrefix = "Packages/";

    /// <summary>The offer for <paramref name="culprit"/>, or null when there is nothing to offer.</summary>
    public static CompileCulpritOffer? Offer(ILocalizedStrings strings, CompileCulprit culprit)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(culprit);
        var close = strings["CompileCulprit_CloseButton"];
        return culprit.Kind switch
        {
            "libraryItem" when culprit.TakeOff => new(CompileCulpritAction.TakeOffAndRemove,
                strings["CompileCulprit_ItemTitle"],
                strings.Format("CompileCulprit_ItemTakeOffBodyFormat", culprit.AssetName ?? string.Empty),
                strings["CompileCulprit_TakeOffButton"], close),
            "libraryItem" when culprit.Removable => new(CompileCulpritAction.Remove,
                strings["CompileCulprit_ItemTitle"],
                strings.Format("CompileCulprit_ItemRemoveBodyFormat", culprit.AssetName ?? string.Empty),
                strings["CompileCulprit_RemoveButton"], close),
            "libraryItem" => ShowOffer(strings, culprit, "CompileCulprit_ItemTitle",
                strings.Format("CompileCulprit_ItemShowBodyFormat", culprit.AssetName ?? string.Empty), close),
            "pinnedPackage" when culprit.Folder is { } folder => new(CompileCulpritAction.RepairPackage,
                strings["CompileCulprit_PinnedTitle"],
                strings.Format("CompileCulprit_PinnedBodyFormat", PackageIdOf(folder)),
                strings["CompileCulprit_RepairButton"], close),
            "unmapped" when culprit.Folder is { } folder => ShowOffer(strings, culprit, "CompileCulprit_UnmappedTitle",
                strings.Format("CompileCulprit_UnmappedBodyFormat", folder), close),
            _ => null,
        };
    }

    /// <summary>
    /// The start flow's plan: the culprit's own offer when one was named; otherwise the blanket
    /// embedded-package removal, asked of <paramref name="diagnoseEmbedded"/> only then.
    /// </summary>
    public static CompileFixPlan PlanStageFix(ILocalizedStrings strings, CompileCulprit culprit, Func<bool> diagnoseEmbedded)
    {
        ArgumentNullException.ThrowIfNull(diagnoseEmbedded);
        if (Offer(strings, culprit) is { } offer)
        {
            return new CompileFixPlan(CompileFixKind.Offer, offer);
        }

        return culprit.Kind == CompileCulprit.Nothing.Kind && diagnoseEmbedded()
            ? new CompileFixPlan(CompileFixKind.RemoveEmbedded, null)
            : new CompileFixPlan(CompileFixKind.None, null);
    }

    /// <summary>The fix chosen: the offer's primary on a Primary answer, else none.</summary>
    public static CompileCulpritChoice Choice(CompileCulpritOffer offer, bool? answer)
    {
        ArgumentNullException.ThrowIfNull(offer);
        if (answer != true)
        {
            return CompileCulpritChoice.None;
        }

        return offer.Primary switch
        {
            CompileCulpritAction.Remove => CompileCulpritChoice.Remove,
            CompileCulpritAction.TakeOffAndRemove => CompileCulpritChoice.TakeOffAndRemove,
            CompileCulpritAction.ShowFolder => CompileCulpritChoice.ShowFolder,
            CompileCulpritAction.RepairPackage => CompileCulpritChoice.RepairPackage,
            _ => CompileCulpritChoice.None,
        };
    }

    /// <summary>The offered fix as the journal names it.</summary>
    public static string OfferToken(CompileCulpritOffer offer) => offer.Primary switch
    {
        CompileCulpritAction.Remove => "remove",
        CompileCulpritAction.TakeOffAndRemove => "takeOff",
        CompileCulpritAction.ShowFolder => offer.PrimaryLabel is null ? "none" : "showFolder",
        CompileCulpritAction.RepairPackage => "repair",
        _ => "none",
    };

    /// <summary>The answer as the journal names it: the fix taken, "declined", or "notShown".</summary>
    public static string AnswerToken(CompileCulpritOffer offer, bool? answer) => answer switch
    {
        null => "notShown",
        true when offer.PrimaryLabel is not null => OfferToken(offer),
        _ => "declined",
    };

    /// <summary>The culprit's folder on disk, or null when it is not known or no longer there.</summary>
    public static string? FolderOnDisk(string projectPath, string? folder)
    {
        if (string.IsNullOrEmpty(folder))
        {
            return null;
        }

        var full = Path.GetFullPath(Path.Combine(projectPath, folder));
        return Directory.Exists(full) ? full : null;
    }

    /// <summary>The package id of an embedded package folder: "Packages/com.x.y" gives "com.x.y".</summary>
    public static string PackageIdOf(string folder)
    {
        var trimmed = folder.Replace('\\', '/').TrimEnd('/');
        if (trimmed.StartsWith(PackagesPrefix, StringComparison.OrdinalIgnoreCase))
        {
            trimmed = trimmed[PackagesPrefix.Length..];
        }

        var slash = trimmed.IndexOf('/');
        return slash < 0 ? trimmed : trimmed[..slash];
    }

    /// <summary>Whether the wardrobe refused the take-off for a reason the user can act on.</summary>
    public static bool IsRefusal(WardrobeError error) => error is WardrobeError.CompileCulpritNotInScene
        or WardrobeError.CompileCulpritInUse or WardrobeError.CompileCulpritFilesKept;

    /// <summary>The offer after a refused take-off: why, and the folder to look at when it is known.</summary>
    public static CompileCulpritOffer? Refused(ILocalizedStrings strings, CompileCulprit culprit, WardrobeError error)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(culprit);
        if (!IsRefusal(error))
        {
            return null;
        }

        return ShowOffer(strings, culprit, "CompileCulprit_ItemTitle",
            strings.Format("CompileCulprit_Refused" + error + "Format", culprit.AssetName ?? string.Empty),
            strings["CompileCulprit_CloseButton"]);
    }

    /// <summary>Whether the removal took every root it set out to remove.</summary>
    public static bool RemoveSettled(WardrobeRollbackResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        return result.FailedRoots.Count == 0;
    }

    /// <summary>The retry button's label when the offer names none.</summary>
    public static string RetryLabel(ILocalizedStrings strings, CompileCulprit culprit) =>
        strings["CompileCulprit_RetryButton"];

    // Showing the folder needs a folder; without one the dialog only explains.
    private static CompileCulpritOffer ShowOffer(ILocalizedStrings strings, CompileCulprit culprit, string titleKey,
        string body, string close) =>
        new(CompileCulpritAction.ShowFolder, strings[titleKey], body,
            culprit.Folder is null ? null : strings["CompileCulprit_ShowButton"], close);
}
