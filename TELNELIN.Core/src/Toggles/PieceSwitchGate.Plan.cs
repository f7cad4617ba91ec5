using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

public static partial class PieceSwitchGate
{
    /// <summary>
    /// Plans the given pieces against the shipped switches that cover them, one switch at a time
    /// (<see cref="SwitchKey"/>). A piece no switch covers is animated by the toggle itself. A
    /// covered piece can only be taken over through its switch, and only once the user hid that
    /// switch at its own path: a visible switch blocks it (<see cref="PieceSwitchBlock.Visible"/>),
    /// and so does one hidden only by a folder above it (<see cref="PieceSwitchBlock.FolderOnly"/>).
    /// A hidden switch of a class the menu takes over is driven: through its write-pair parameter
    /// unless the budget denied it, else through its menu path; an inverted or backwards class is
    /// driven inverted. A hidden switch that cannot be taken over, or whose parameter was denied
    /// and that has no menu-path form, leaves its pieces to be animated. Without a coverage read
    /// (null) no piece is known to be covered, so all are animated and none is blocked.
    /// </summary>
    public static PieceSwitchPlan Plan(
        AvatarProject project,
        IReadOnlyList<PieceSwitchPiece> pieces,
        IReadOnlyDictionary<string, PieceCoverage>? coverage,
        IReadOnlySet<string>? deniedParameters = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(pieces);
        coverage ??= new Dictionary<string, PieceCoverage>();

        var animated = new List<string>();
        List<string>? adoptParameters = null, adoptMenuPaths = null;
        List<string>? invertedParameters = null, usualParameters = null;
        List<string>? invertedMenuPaths = null, usualMenuPaths = null;
        var driven = new List<string>();
        var blocked = new List<PieceSwitchBlocked>();

        var groups = new Dictionary<SwitchKey, List<PieceSwitchPiece>>(SwitchKey.Comparer);
        var order = new List<SwitchKey>();
        foreach (var piece in pieces)
        {
            if (!coverage.TryGetValue(piece.Path, out var covered))
            {
                animated.Add(piece.Path);
                continue;
            }

            var key = SwitchKey.Of(covered);
            if (!groups.TryGetValue(key, out var group))
            {
                groups[key] = group = [];
                order.Add(key);
            }

            group.Add(piece);
        }

        foreach (var key in order)
        {
            var group = groups[key];
            var paths = group.Select(p => p.Path).ToList();
            var cover = coverage[group[0].Path];
            if (!ToggleService.IsHiddenByOverride(project, cover.MenuPath))
            {
                blocked.Add(new PieceSwitchBlocked(cover.MenuPath, PieceSwitchBlock.Visible, [.. group.Select(p => p.Label)]));
                continue;
            }

            if (!ToggleService.IsDeferredSwitchResolvable(project, cover.MenuPath))
            {
                blocked.Add(new PieceSwitchBlocked(cover.MenuPath, PieceSwitchBlock.FolderOnly, [.. group.Select(p => p.Label)]));
                continue;
            }

            if (!cover.TakeOverClass)
            {
                animated.AddRange(paths);
                continue;
            }

            var inverted = cover.Backwards || cover.Drive(paths) == SwitchDrive.Inverted;
            if (cover.AdoptableParameter is { Length: > 0 } parameter && deniedParameters?.Contains(parameter) != true)
            {
                AddOnce(ref adoptParameters, parameter);
                if (inverted) AddOnce(ref invertedParameters, parameter);
                else AddOnce(ref usualParameters, parameter);
            }
            else if (cover.AdoptableByMenuPath || cover.Backwards)
            {
                AddOnce(ref adoptMenuPaths, cover.MenuPath);
                if (inverted) AddOnce(ref invertedMenuPaths, cover.MenuPath);
                else AddOnce(ref usualMenuPaths, cover.MenuPath);
            }
            else
            {
                animated.AddRange(paths);
                continue;
            }

            if (!driven.Contains(cover.MenuPath, StringComparer.Ordinal))
                driven.Add(cover.MenuPath);
        }

        return new PieceSwitchPlan(
            animated,
            adoptParameters ?? [],
            adoptMenuPaths ?? [],
            driven,
            blocked,
            Agreed(invertedParameters, usualParameters),
            Agreed(invertedMenuPaths, usualMenuPaths));
    }
}
