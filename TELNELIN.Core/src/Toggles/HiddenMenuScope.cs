using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// The hidden-menu scope: which menu paths are hidden, over which moves.
/// </summary>
/// <remarks>
/// A scope path covers itself and every descendant. A moved path and
/// everything beneath it is outside the scope regardless of hide covers.
/// </remarks>
public sealed class HiddenMenuScope
{
    private readonly HashSet<string> _hidden;
    private readonly HashSet<string> _moved;

    private HiddenMenuScope(HashSet<string> hidden, HashSet<string> moved)
    {
        _hidden = hidden;
        _moved = moved;
    }

    /// <summary>No hidden scope: nothing is hidden.</summary>
    public static readonly HiddenMenuScope None = new([], []);

    /// <summary>An empty scope — every pass over it changes nothing.</summary>
    public bool IsEmpty => _hidden.Count == 0;

    /// <summary>
    /// Scope over committed menu paths. <paramref name="movedMenuPaths"/>
    /// lifts the scope off their subtrees.
    /// </summary>
    public static HiddenMenuScope Create(IEnumerable<string> hiddenMenuPaths, IEnumerable<string>? movedMenuPaths = null)
    {
        ArgumentNullException.ThrowIfNull(hiddenMenuPaths);
        return new HiddenMenuScope(
            [.. hiddenMenuPaths],
            movedMenuPaths == null ? [] : [.. movedMenuPaths]
        );
    }

    /// <summary>
    /// Hidden and moved paths taken from menu overrides: every
    /// <see cref="MenuOverride.Hide"/> path, and every path carrying a
    /// <see cref="MenuOverride.MoveTo"/>.
    /// </summary>
    public static (IReadOnlyList<string> Hidden, IReadOnlyList<string> Moved) PathsFrom(IEnumerable<MenuOverride> overrides)
    {
        ArgumentNullException.ThrowIfNull(overrides);
        List<string> hidden = [];
        List<string> moved = [];
        foreach (var entry in overrides)
        {
            if (entry.Hide)
                hidden.Add(entry.Path);
            // A hidden entry can also be moved; it then lands in both lists and the move wins in
            // IsHidden.
            if (!string.IsNullOrEmpty(entry.MoveTo))
                moved.Add(entry.Path);
        }
        return (hidden, moved);
    }

    /// <summary>Whether <paramref name="path"/> — or an ancestor of it — is a committed hide, and neither it nor an ancestor is moved.</summary>
    public bool IsHidden(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // A move wins over a hide at any depth: a path under both a hidden and a moved prefix is
        // visible.
        return CoversPath(_hidden, path) && !CoversPath(_moved, path);
    }

    /// <summary>
    /// Whether <paramref name="prefixes"/> cover <paramref name="path"/>
    /// — the path itself or an ancestor prefix. A hidden parent hides a
    /// visible child too.
    /// </summary>
    private static bool CoversPath(HashSet<string> prefixes, string path) =>
        prefixes.Contains(path)
        || prefixes.Any(p => path.Length > p.Length
            && path[p.Length] == '/'
            && path.StartsWith(p, StringComparison.Ordinal));

    /// <summary>
    /// Which of <paramref name="abilities"/> are fully hidden: their menu
    /// items in <paramref name="effects"/> are non-empty and all hidden
    /// under this scope.
    /// </summary>
    public Dictionary<BridgeFxAbility, bool> FullyHidden(AbilityEffects effects, IReadOnlyList<BridgeFxAbility> abilities)
    {
        ArgumentNullException.ThrowIfNull(effects);
        ArgumentNullException.ThrowIfNull(abilities);
        var verdict = new Dictionary<BridgeFxAbility, bool>(ReferenceEqualityComparer.Instance);
        foreach (var ability in abilities)
        {
            var menu = effects.MenuItemsFor(ability);
            // An ability with no menu items is never fully hidden, so its parameters stay in use.
            verdict[ability] = menu.Count > 0 && menu.All(i => IsHidden(i.Path));
        }
        return verdict;
    }
}
