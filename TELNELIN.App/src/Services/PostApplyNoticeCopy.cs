using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Services;

/// <summary>
/// What the notice card says: one line per distinct notice, in the order they were earned.
/// Core raises the notices; the wording lives here where the Strings tree lives.
/// </summary>
public static class PostApplyNoticeCopy
{
    /// <summary>The tool title when every notice is about a left-out editor tool, else the general title.</summary>
    public static string Title(ILocalizedStrings strings, IReadOnlyList<PostApplyNotice> pending)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(pending);
        // An empty list counts as all tool notices and gets the tool title.
        return pending.All(n => n is EditorToolNotice)
            ? strings["AppShell_PostApplyToolTitle"]
            : strings["AppShell_PostApplyTitle"];
    }

    public static string Message(ILocalizedStrings strings, IReadOnlyList<PostApplyNotice> pending)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(pending);
        // Notices that produce the same words show once, in first-earned order.
        return string.Join(Environment.NewLine, pending.Select(n => Line(strings, n)).Distinct(StringComparer.Ordinal));
    }

    /// <summary>
    /// A tool notice with no tool name is worded as a package. Any other notice type throws.
    /// </summary>
    public static string Line(ILocalizedStrings strings, PostApplyNotice notice) => notice switch
    {
        EditorToolNotice { ToolName: { } tool } e => strings.Format("Wardrobe_EditorToolLeftOutFormat", tool, e.ItemName),
        EditorToolNotice e => strings.Format("Wardrobe_EditorToolLeftOutPackageFormat", e.ItemName),
        MissingScriptsStrippedNotice m => strings.Format("Wardrobe_MissingScriptsStrippedFormat", m.Count, m.BaseName, m.AvatarName),
        EarlierBaseFilesKeptNotice a => strings.Format("Wardrobe_KeptEarlierBaseFilesFormat", a.BaseName, a.AvatarName),
        _ => throw new ArgumentOutOfRangeException(nameof(notice), notice.GetType().Name, "a notice with no words"),
    };
}
