using Microsoft.UI.Dispatching;

namespace TELNELIN.App.Controls;

/// <summary>
/// Holds back a value that changes quickly (a dragged slider, a number being typed) and commits
/// only the last one, once the value has been still for the delay. Used on the UI thread only.
/// </summary>
public sealed class DelayedValueCommitter
{
    private readonly DispatcherQueueTimer _timer;
    private Action? _pending;

    public DelayedValueCommitter(TimeSpan delay)
    {
        _timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _timer.Interval = delay;
        _timer.IsRepeating = false;
        _timer.Tick += (_, _) => Flush();
    }

    /// <summary>Replaces any pending commit with <paramref name="commit"/> and restarts the wait.</summary>
    public void Schedule(Action commit)
    {
        _pending = commit;
        _timer.Stop();
        _timer.Start();
    }

    /// <summary>Runs the pending commit now, if there is one.</summary>
    public void Flush()
    {
        _timer.Stop();
        var commit = _pending;
        _pending = null;
        commit?.Invoke();
    }

    /// <summary>Drops the pending commit without running it.</summary>
    public void Cancel()
    {
        _timer.Stop();
        _pending = null;
    }
}
