using System.Threading;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Thread-safe in-flight counter.  <see cref="Begin"/> returns a scope that ends the
/// operation when disposed; <see cref="IsBusy"/> is true while any scope is open.
/// </summary>
public sealed class EditorBusyTracker : IEditorBusyTracker
{
    private int _inFlight;

    /// <summary>
    /// Volatile.Read pairs with the Interlocked writes, so any thread sees the current count.
    /// </summary>
    public bool IsBusy => Volatile.Read(ref _inFlight) > 0;

    /// <summary>
    /// The count rises before the scope exists. A caller that never disposes it leaves IsBusy true
    /// for good.
    /// </summary>
    public IDisposable Begin()
    {
        Interlocked.Increment(ref _inFlight);
        return new Scope(this);
    }

    private sealed class Scope(EditorBusyTracker owner) : IDisposable
    {
        /// <summary>
        /// 0 means still open and 1 means ended. Interlocked.Exchange ensures only the first
        /// Dispose decrements.
        /// </summary>
        private int _disposed;

        public void Dispose()
        {
            // Exactly once, even when several awaited continuations unwind the same `using`.
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                Interlocked.Decrement(ref owner._inFlight);
        }
    }
}
