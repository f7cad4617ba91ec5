namespace TELNELIN.Core.Bridge;

/// <summary>
/// How long a build may go without visible progress, and whether the editor still vouches that a
/// build is in flight. Progress is any change in what the status reports; the budget restarts on
/// each. A status that says running while the editor's hello denies any build for longer than the
/// unvouched tolerance ends the wait too.
/// </summary>
internal sealed class BuildProgressBudget(TimeSpan budget, TimeSpan unvouchedTolerance, DateTimeOffset started)
{
    /// <summary>How often a running build is checked against the editor's own word.</summary>
    internal static readonly TimeSpan VouchInterval = TimeSpan.FromSeconds(30);

    private DateTimeOffset _lastProgress = started;
    private DateTimeOffset _lastVouch = started;
    private DateTimeOffset? _unvouchedSince;
    private string? _lastReading;
    private bool _running;

    /// <summary>The longest stretch without progress the wait allows.</summary>
    public TimeSpan Budget => budget;

    /// <summary>Whether the editor last denied a build the status still reports.</summary>
    public bool Unvouched => _unvouchedSince is not null;

    public void Observe(BridgeBuildStatus status, DateTimeOffset now)
    {
        var reading = string.Join('|', status.State, status.Stage, status.Detail, status.Progress?.Phase,
            status.Progress?.Subject, status.Progress?.Percent);
        if (reading != _lastReading)
        {
            _lastReading = reading;
            _lastProgress = now;
        }
        _running = status.State is not (BridgeBuildState.Done or BridgeBuildState.Cancelled or BridgeBuildState.Failed);
        if (!_running)
            _unvouchedSince = null;
    }

    /// <summary>Whether it is time to ask the editor whether a build is really in flight.</summary>
    public bool VouchDue(DateTimeOffset now) => _running && now - _lastVouch >= VouchInterval;

    /// <summary>The editor's milliseconds since its build started; null means it reports no build.</summary>
    public void ObserveVouch(long? msSinceBuildStarted, DateTimeOffset now)
    {
        _lastVouch = now;
        if (msSinceBuildStarted is null)
            _unvouchedSince ??= now;
        else
            _unvouchedSince = null;
    }

    /// <summary>The editor could not be asked; the next ask waits a full interval.</summary>
    public void VouchUnavailable(DateTimeOffset now) => _lastVouch = now;

    public bool IsExhausted(DateTimeOffset now) =>
        now - _lastProgress >= budget
        || (_unvouchedSince is { } since && now - since >= unvouchedTolerance);
}
