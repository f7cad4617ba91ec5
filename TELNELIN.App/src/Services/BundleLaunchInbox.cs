namespace TELNELIN.App.Services;
/// <summary>
/// Holds bundle packages handed to the app before any window exists to import
/// them into — cold start from a double-click's command line, or a second
/// instance forwarding its arguments.
/// </summary>
public sealed class BundleLaunchInbox : IBundleLaunchInbox
{
    /// <summary>
    /// FIFO: bundles are taken in the order they were handed over. Not synchronized, so callers
    /// share one thread.
    /// </summary>
    readonly Queue<string> _pending = new();
    public event EventHandler? Enqueued;
    public void Enqueue(string bundlePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(bundlePath);
        _pending.Enqueue(bundlePath);
        // Raised after enqueuing, so a handler calling TakePending always finds the path.
        Enqueued?.Invoke(this, EventArgs.Empty);
    }
    public string? TakePending()
        => _pending.TryDequeue(out var path) ? path : null;
}
