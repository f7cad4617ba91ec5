namespace TELNELIN.App.Services;

/// <summary>
/// The answer to one question: is this application still here?
///
/// Dispatch lands on the dispatcher queue rather than inside the call that queued it, so every
/// continuation that touches a dialog first asks here -- see <see cref="Ended"/>.
/// </summary>
internal sealed class UiLifetime
{
    /// <summary>
    /// One process-wide lifetime, created at type initialization.
    /// </summary>
    public static UiLifetime App { get; } = Begin();

    private readonly CancellationTokenSource _ended;

    // The sites already answered for, so a repeated turning-away is reported once.
    private readonly HashSet<string> _turnedAway = new(StringComparer.Ordinal);

    private UiLifetime(CancellationTokenSource ended)
    {
        _ended = ended;
    }

    public static UiLifetime Begin() => new(new CancellationTokenSource());

    /// <summary>Cancelled once the lifetime has ended.</summary>
    public CancellationToken Token => _ended.Token;

    /// <summary>
    /// Read directly where a caller only needs to know, without reporting a turning-away;
    /// <see cref="Ended"/> is the normal path.
    /// </summary>
    public bool HasEnded => _ended.IsCancellationRequested;

    /// <summary>
    /// Where each turning-away is reported, once per site, so a refusal is findable rather than
    /// merely the absence of an effect.
    /// </summary>
    public Action<string>? TurnedAway { get; set; }

    /// <summary>
    /// Cancel is idempotent, so ending twice is harmless.
    /// </summary>
    public void End() => _ended.Cancel();

    public bool Ended(string site)
    {
        // Before the end nothing is recorded, so a site can still be reported after the lifetime
        // ends.
        if (!HasEnded)
        {
            return false;
        }

        Action<string>? action = null;
        // The set is guarded because sites may be checked from more than one thread; the hook runs
        // outside the lock.
        lock (_turnedAway)
        {
            if (_turnedAway.Add(site))
            {
                action = TurnedAway;
            }
        }

        // The hook may belong to a window already on its way out, so a throw from it is ignored;
        // the bookkeeping above has already happened.
        try
        {
            action?.Invoke(site);
        }
        catch
        {
            // The refusal itself is what mattered, and that did not need the hook.
        }

        return true;
    }
}
