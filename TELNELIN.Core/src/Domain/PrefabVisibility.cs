namespace TELNELIN.Core.Domain;

/// <summary>
/// Orders prefab rows so that those known to show nothing come last.
/// </summary>
public static class PrefabVisibility
{
    /// <summary>
    /// The ranked set reordered. Where some rows are known to show something and some to show nothing, the latter move to the end; a <c>null</c> verdict counts as showing something. Where no row is known to show something, rows flagged by <paramref name="olderNothing"/> move to the end instead.
    /// </summary>
    public static List<T> HelpersLast<T>(
        IReadOnlyList<T> ranked, Func<T, bool?> showsSomething, Func<T, bool>? olderNothing = null)
    {
        ArgumentNullException.ThrowIfNull(ranked);
        ArgumentNullException.ThrowIfNull(showsSomething);
        var known = ranked.Select(showsSomething).ToList();
        // Reordering needs both verdicts present; with all rows agreeing the ranked order stays
        // untouched.
        if (known.Contains(true) && known.Contains(false))
        {
            var ordered = new List<T>();
            // Both passes keep the ranked order inside their group, so the ranking holds among the
            // visible rows and among the hidden ones.
            ordered.AddRange(ranked.Where((_, i) => known[i] != false));
            ordered.AddRange(ranked.Where((_, i) => known[i] == false));
            return ordered;
        }
        // The older flag only counts when no row is known to show something; one true verdict with
        // no false ones returns the list unchanged.
        if (olderNothing is not null && !known.Contains(true))
        {
            // Without a row known to show something, fall back to the older flag; the order within each group stays.
            var flagged = ranked.Select(olderNothing).ToList();
            if (flagged.Contains(true) && flagged.Contains(false))
            {
                var ordered = new List<T>();
                ordered.AddRange(ranked.Where((_, i) => !flagged[i]));
                ordered.AddRange(ranked.Where((_, i) => flagged[i]));
                return ordered;
            }
        }
        // A fresh copy, so callers may change the result without touching ranked.
        return ranked.ToList();
    }
}
