using System.Runtime.CompilerServices;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

public sealed record PieceSwitchPiece(string Path, string Label);

public sealed record PieceSwitchBlocked(
    string SwitchPath,
    PieceSwitchBlock Block,
    IReadOnlyList<string> Pieces);

public sealed record PieceSwitchPlan(
    IReadOnlyList<string> Animated,
    IReadOnlyList<string> AdoptParameters,
    IReadOnlyList<string> AdoptMenuPaths,
    IReadOnlyList<string> DrivenSwitchPaths,
    IReadOnlyList<PieceSwitchBlocked> Blocked,
    IReadOnlyList<string>? InvertedParameters = null,
    IReadOnlyList<string>? InvertedMenuPaths = null);

public static partial class PieceSwitchGate
{
    /// <summary>
    /// One driven switch: one menu path in one layering. A piece that cannot express this cannot
    /// be one of its targets — so grouping by it keeps "target coverage is uniform across a
    /// switch's pieces" a fact rather than an optimistic assumption.
    /// </summary>
    private readonly record struct SwitchKey(string MenuPath, object? Layers)
    {
        public static SwitchKey Of(PieceCoverage coverage) => new(coverage.MenuPath, coverage.StatedLayers);
        public static readonly IEqualityComparer<SwitchKey> Comparer = new KeyComparer();

        private sealed class KeyComparer : IEqualityComparer<SwitchKey>
        {
            public bool Equals(SwitchKey x, SwitchKey y)
                => string.Equals(x.MenuPath, y.MenuPath, StringComparison.Ordinal) && x.Layers == y.Layers;

            public int GetHashCode(SwitchKey key) => HashCode.Combine(
                StringComparer.Ordinal.GetHashCode(key.MenuPath), key.Layers is null ? 0 : RuntimeHelpers.GetHashCode(key.Layers));
        }
    }

    /// <summary>What <paramref name="piecePath"/> would do to every switch it attaches to, given
    /// its current draft targets plus that piece — the options editor's live read, one piece at a
    /// time. The draft is cloned only when it does not already include the piece, so the reading
    /// is identical to the one <see cref="Plan"/> gives the finished saved pieces.</summary>
    public static (PieceCoverage Coverage, PieceSwitchBlocked? Blocked) ForPiece(
        AbilityEffects effects,
        IEnumerable<BridgeMenuItem> shippedItems,
        AvatarProject project,
        string piecePath,
        AbilityToggle draft)
    {
        ArgumentNullException.ThrowIfNull(effects);
        ArgumentNullException.ThrowIfNull(shippedItems);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentException.ThrowIfNullOrEmpty(piecePath);

        var target = draft;
        // A null draft is passed through unchanged as the target. The match is ordinal, so paths
        // that differ only in case count as different pieces.
        if (draft is not null && !draft.PieceTargets.Any(p => string.Equals(p.Path, piecePath, StringComparison.Ordinal)))
        {
            // Clone before adding, so the caller's draft keeps its own target list and a live read
            // never writes into it.
            target = draft.Clone();
            target.PieceTargets.Add(new AbilityPieceTarget { Path = piecePath });
        }

        var coverage = effects.BuildPieceCoverage(shippedItems, project, target, piecePath);
        var plan = Plan(
            project,
            [new PieceSwitchPiece(piecePath, piecePath)],
            coverage,
            deniedParameters: null);

        // If coverage has no entry for the piece, the default value is returned. Only the first
        // blocked switch is reported, or null when none is blocked.
        return (coverage.GetValueOrDefault(piecePath), plan.Blocked is [var first, ..] ? first : null);
    }

    /// <summary>
    /// Which of a toggle's resolved pieces carry their effect in their own menu switch, and which
    /// the builder must drive as this one <i>whole-avatar</i> toggle. <paramref name="resolvedPaths"/>
    /// is the generator's resolution, so an authored path that resolves to nothing is not a piece
    /// here any more than it is there.
    /// </summary>
    public static PieceSwitchPlan Plan(
        AvatarProject project,
        AbilityToggle toggle,
        IReadOnlyList<string> resolvedPaths,
        IReadOnlyDictionary<string, PieceCoverage> coverage,
        IReadOnlySet<string>? deniedParameters = null)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        ArgumentNullException.ThrowIfNull(resolvedPaths);

        var pieces = new List<PieceSwitchPiece>();
        // Labels are taken by position, so resolvedPaths[i] must belong to PieceTargets[i]. A
        // resolvedPaths list longer than PieceTargets throws here.
        pieces.AddRange(resolvedPaths.Select((path, i) => new PieceSwitchPiece(path, Label(toggle.PieceTargets[i], path))));
        return Plan(project, pieces, coverage, deniedParameters);
    }

    private static string Label(AbilityPieceTarget piece, string path)
        => piece.DisplayName.Length > 0 ? piece.DisplayName : path;

    /// <summary>
    /// Which drive shapes may the shipped-default block use? Every inverted variant, but a regular
    /// variant only where it would tip no piece that already turns its share ON — see
    /// <see cref="SwitchDrive.AdoptMenuPaths"/> for the two mistakes the narrowing avoids. A
    /// null list is one the shipped toggle does not carry.
    /// </summary>
    private static List<string>? Agreed(List<string>? inverted, List<string>? usual)
    {
        // This keeps the inverted names that do not appear in usual, and keeps all of them when
        // usual is null. For example, inverted [a, b] with usual [b] gives [a].
        var agreed = (inverted ?? []).Where(name => usual is null || !usual.Contains(name, StringComparer.Ordinal)).ToList();
        // An empty result becomes null, matching the rule that a null list is one the toggle does
        // not carry.
        return agreed.Count > 0 ? agreed : null;
    }

    private static void AddOnce(ref List<string>? list, string value)
    {
        list ??= [];
        // Duplicates are checked ordinally, and the first insertion order is kept.
        if (!list.Contains(value, StringComparer.Ordinal)) list.Add(value);
    }
}
