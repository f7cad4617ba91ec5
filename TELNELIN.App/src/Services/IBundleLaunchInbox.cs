namespace TELNELIN.App.Services;

/// <summary>
/// Bundle packages handed to the app from a launch, waiting for the shell to import them.
/// </summary>
public interface IBundleLaunchInbox
{
    /// <summary>Raised after a bundle was queued.</summary>
    event EventHandler? Enqueued;

    /// <summary>Queues a bundle file for import.</summary>
    void Enqueue(string bundlePath);

    /// <summary>The oldest queued bundle, removed from the queue, or <c>null</c> when none waits.</summary>
    string? TakePending();
}
