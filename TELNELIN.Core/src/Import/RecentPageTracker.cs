using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// The in-memory recent-pages store.
/// Page metadata only; one entry per store and product id, compared
/// case-insensitively, ordered oldest-first and capped at Capacity entries.
/// </summary>
public sealed class RecentPageTracker : IRecentPageTracker
{
    // The number of pages kept; the oldest are dropped past it.
    private const int Capacity = 64;

    private readonly TimeProvider _time;
    private readonly Lock _gate = new();
    private readonly List<StorePageMetadata> _pages = [];

    public RecentPageTracker(TimeProvider? timeProvider = null) => _time = timeProvider ?? TimeProvider.System;

    public void Record(StorePageMetadata page)
    {
        ArgumentNullException.ThrowIfNull(page);
        lock (_gate)
        {
            // Removing an existing entry before adding moves a re-viewed page to the newest end
            // instead of keeping a duplicate.
            _pages.RemoveAll(p => p.Store == page.Store &&
                                  string.Equals(p.ProductId, page.ProductId, StringComparison.OrdinalIgnoreCase));
            _pages.Add(page);
            // Trimming from the front drops the oldest entries; at most one entry is over Capacity
            // after each add.
            if (_pages.Count > Capacity) _pages.RemoveRange(0, _pages.Count - Capacity);
        }
    }

    /// <summary>Newest first; no limit beyond the age.</summary>
    public IReadOnlyList<StorePageMetadata> GetRecent(TimeSpan maxAge)
    {
        // The cutoff comes from the injected clock, so tests can fix "now"; an entry viewed
        // exactly at the cutoff is kept.
        var cutoff = _time.GetUtcNow() - maxAge;
        // The result is copied inside the lock so callers never see a list that is changing.
        lock (_gate) return _pages.Where(p => p.ViewedAt >= cutoff).OrderByDescending(p => p.ViewedAt).ToList();
    }

    public void Clear()
    {
        lock (_gate) _pages.Clear();
    }
}
