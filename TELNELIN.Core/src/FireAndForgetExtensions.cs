namespace TELNELIN.Core;

/// <summary>
/// Starts work that nobody awaits without losing its faults: a faulted task is reported to the
/// optional handler and to <see cref="Observer"/>, which the host sets to its own log.
/// </summary>
public static class FireAndForgetExtensions
{
    /// <summary>Receives every fault of fire-and-forget work with the name of the operation; null reports nowhere.</summary>
    public static Action<string, Exception>? Observer { get; set; }

    /// <summary>Lets <paramref name="task"/> run on; a fault is reported, a cancellation is not.</summary>
    /// <param name="task">The running work.</param>
    /// <param name="operation">A short name for the work, carried with its fault.</param>
    /// <param name="onFault">Called with the fault before the observer.</param>
    public static void FireAndForget(this Task task, string operation, Action<Exception>? onFault = null)
    {
        ArgumentNullException.ThrowIfNull(task);
        _ = task.ContinueWith(
            faulted =>
            {
                var exception = faulted.Exception!.GetBaseException();
                onFault?.Invoke(exception);
                Observer?.Invoke(operation, exception);
            },
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }
}
