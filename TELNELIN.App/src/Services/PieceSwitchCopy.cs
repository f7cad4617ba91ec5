using TELNELIN.Core.Toggles;

namespace TELNELIN.App.Services;

/// <summary>
/// Words for the piece switch rules: the note on a card whose reach inside the avatar was checked, and the
/// refusal every surface shows when a toggle asks for something a showing switch keeps from being hidden.
/// </summary>
public static class PieceSwitchCopy
{
    /// <summary>
    /// Note for a card's toggle row, from its checked block. Null: no note. FolderHidden: the folder line.
    /// Any other block: the visible switch line.
    /// </summary>
    public static (bool Show, string? Key) EditorBlock(PieceSwitchBlock? block) => block switch
    {
        null => (false, null),
        PieceSwitchBlock.FolderOnly => (true, "Abilities_DialogPieceSwitchFolderHiddenFormat"),
        _ => (true, "Abilities_DialogPieceSwitchVisibleFormat"),
    };

    /// <summary>
    /// Words for a toggle error, with the switch refusal promoted over the generic line so every surface
    /// shows the same words for the same refusal, naming the blocked switches. <paramref name="format"/> is
    /// the surfaces' string.Format.
    /// </summary>
    public static string DescribeToggleError(ToggleException exception, Func<string, string> lookup, Func<string, object?[], string> format)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(lookup);
        // The switch refusal wins only when it names an ability and at least one blocked switch.
        // Otherwise the generic line keyed by the error name is used.
        return exception is { Error: ToggleError.PieceSwitchNotHidden, Ability: { } ability, BlockedSwitches.Count: > 0 } refused
            ? Refusal(format, ability, refused.BlockedSwitches)
            : lookup("Abilities_Error" + exception.Error);
    }

    /// <summary>
    /// Words for refusing to hide a piece while a switch that would keep it showing is on. When a refused
    /// switch is blocked by its folder, a second line names those switches.
    /// </summary>
    public static string Refusal(Func<string, object?[], string> format, string ability, IReadOnlyList<PieceSwitchBlocked> blocked)
    {
        ArgumentNullException.ThrowIfNull(format);
        ArgumentNullException.ThrowIfNull(blocked);
        // Every blocked switch is listed here, including those blocked by their folder.
        var line = format("Abilities_ErrorPieceSwitchNotHiddenFormat", [ability, string.Join(", ", blocked.Select(b => b.SwitchPath))]);
        // Folder-blocked switches are named a second time so the user sees why hiding them fails.
        var folderOnly = blocked.Where(b => b.Block == PieceSwitchBlock.FolderOnly).Select(b => b.SwitchPath).ToList();
        return folderOnly.Count == 0
            ? line
            : line + " " + format("Abilities_ErrorPieceSwitchFolderOnlyFormat", [string.Join(", ", folderOnly)]);
    }
}
