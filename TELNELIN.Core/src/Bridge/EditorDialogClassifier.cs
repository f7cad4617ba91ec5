namespace TELNELIN.Core.Bridge;

/// <summary>
/// Pure rules for which owned top-level windows are blocking dialogs, kept separate from the
/// enumeration so they can be tested.
/// </summary>
internal static class EditorDialogClassifier
{
    public const string NativeDialogClass = "#32770";

    /// <summary>Progress UI that must never count as a blocker.</summary>
    private static readonly string[] TransientTitlePrefixes =
    [
        "Hold On", "Importing", "Compiling", "Progress", "Starting Unity", "Reloading Domain",
    ];

    private const string PackageManagerProgressTitle = "Unity Package Manager";
    private const string BusyMarker = "(busy for ";

    /// <summary>Unity's own transient notifications are excluded wherever they appear.</summary>
    public static bool IsTransientTitle(string title) =>
        TransientTitlePrefixes.Any(prefix => title.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        || title.Contains(BusyMarker, StringComparison.OrdinalIgnoreCase)
        || string.Equals(title.Trim(), PackageManagerProgressTitle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A window that can block the editor. A native <c>#32770</c> dialog is one by definition; a
    /// Unity frame window counts only when it is owned, disables its owner and has a title, which
    /// excludes the editor's ordinary top-level windows.
    /// </summary>
    public static bool IsDialog(TopLevelWindow window)
    {
        // Disabled windows are passed over, and progress windows matching a transient title never
        // count, even as native dialogs.
        if (!window.Enabled || IsTransientTitle(window.Title))
        {
            return false;
        }

        if (window.ClassName == NativeDialogClass)
        {
            return true;
        }

        // The "Unity" class prefix check is case-sensitive, unlike the title checks.
        return window.ClassName.StartsWith("Unity", StringComparison.Ordinal)
            && window.Owner != 0
            && window.DisablesOwner
            && !string.IsNullOrWhiteSpace(window.Title);
    }

    /// <summary>
    /// The dialogs on screen, ordered so the one to act on first leads: visible dialogs first, then
    /// hidden native dialogs, then hidden frame dialogs.
    /// </summary>
    public static IReadOnlyList<TopLevelWindow> Dialogs(IEnumerable<TopLevelWindow> windows)
    {
        List<TopLevelWindow> all = [.. windows];
        // Owners disabled by a native dialog. Frame dialogs under these owners are not themselves
        // the blocker, because the native dialog holds them.
        HashSet<nint> held = all
            .Where(IsHolder)
            .Select(window => window.Owner)
            .ToHashSet();

        List<TopLevelWindow> found = all.Where(window =>
            IsDialog(window)
            // Native dialogs always stay; a frame window drops out while a native dialog holds its
            // owner or root owner.
            && (window.ClassName == NativeDialogClass
                || (!held.Contains(window.Owner) && !held.Contains(window.RootOwner))))
            .ToList();

        // The order is stable inside each group: visible ones first, then hidden native, then
        // hidden frame. Callers treat the head of the list as the one to act on.
        List<TopLevelWindow> ordered = [];
        ordered.AddRange(found.Where(window => window.Visible));
        ordered.AddRange(found.Where(window => !window.Visible && window.ClassName == NativeDialogClass));
        ordered.AddRange(found.Where(window => !window.Visible && window.ClassName != NativeDialogClass));
        return ordered;
    }

    /// <summary>
    /// An enabled native dialog that is owned and disables its owner; that owner counts as held.
    /// </summary>
    public static bool IsHolder(TopLevelWindow window) =>
        window.ClassName == NativeDialogClass
        && window.Enabled
        && window.Owner != 0
        && window.DisablesOwner;

    /// <summary>Classifies a dialog by keywords in the window title Unity gave it.</summary>
    public static string TokenForTitle(string title)
    {
        // The first match wins, so order matters. "Package Manager Safe Mode" maps to
        // packageManagerError, and any title mentioning disk space maps to lowDiskSpace whatever
        // else it says.
        if (Contains(title, "disk space"))
        {
            return "lowDiskSpace";
        }

        if (Contains(title, "Package Manager"))
        {
            return "packageManagerError";
        }

        if (Contains(title, "API Update") || Contains(title, "Script Updating"))
        {
            return "apiUpdate";
        }

        if (Contains(title, "Safe Mode"))
        {
            return "safeMode";
        }

        if (Contains(title, "VRChat") || Contains(title, "VRCSDK") || Contains(title, "VRC SDK"))
        {
            return "vrcSdk";
        }

        if (Contains(title, "Unity Hub"))
        {
            return "unityHub";
        }

        return "unknownDialog";
    }

    private static bool Contains(string title, string keyword) =>
        title.Contains(keyword, StringComparison.OrdinalIgnoreCase);
}
