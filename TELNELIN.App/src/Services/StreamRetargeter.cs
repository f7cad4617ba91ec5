using System;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Bridge;

namespace TELNELIN.App.Services;

/// <summary>
/// Owns the pending flag's whole lifecycle: <see cref="Request"/> on every retarget need, and a
/// start's generation is recorded BEFORE it runs, so a newer request is never credited to an
/// older start. Callers consume verdicts rather than touching the flag themselves.
/// </summary>
public sealed class StreamRetargeter
{
    /// <summary>
    /// Generation counters: a retarget is pending while requests run ahead of satisfied.
    /// </summary>
    private long _requested;
    private long _satisfied;
    /// <summary>
    /// A counter, not a flag, so overlapping passes each keep Running true until they finish.
    /// </summary>
    private int _running;

    public bool Pending => Interlocked.Read(in _requested) > Interlocked.Read(in _satisfied);

    public bool Running => Volatile.Read(in _running) > 0;

    /// <summary>Mark that the content folder now needs the held stream retargeted.</summary>
    public void Request() => Interlocked.Increment(ref _requested);

    /// <summary>The generation a start that's about to be attempted will carry — stamp it before the start runs.</summary>
    public long BeginStart() => Interlocked.Read(in _requested);

    /// <summary>
    /// A start with that generation left the stream live. Monotonic — a superseded attempt
    /// landing late never rewinds a newer one's claim.
    /// </summary>
    public void StartLanded(long begun)
    {
        for (;;)
        {
            long current = Interlocked.Read(in _satisfied);
            // Never move satisfied backward; an older generation landing late is ignored.
            if (begun <= current)
            {
                return;
            }
            // CAS retry loop: a concurrent landing changed satisfied, so reread and try again.
            if (Interlocked.CompareExchange(ref _satisfied, begun, current) == current)
            {
                return;
            }
        }
    }

    /// <summary>Credit every generation requested so far.</summary>
    public void Clear() => StartLanded(Interlocked.Read(in _requested));

    /// <summary>
    /// The setup-success start. Stamp-then-start; the stamped generation is credited only when
    /// the stream is known to be down, and a throwing start credits nothing.
    /// </summary>
    public async Task RestartAsync(Func<CancellationToken, Task> start, bool streamKnownDown, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(start);
        // Stamp before start, so a Request made during the start stays pending.
        long begun = BeginStart();
        // If start throws, nothing is credited and the request stays pending.
        await start(cancellationToken).ConfigureAwait(true);
        if (streamKnownDown)
        {
            StartLanded(begun);
        }
    }

    /// <summary>
    /// The retarget pass itself: stamp, run under the running guard reported through
    /// <see cref="Running"/>, and credit the generation only on restart. The verdict returns
    /// for whatever a caller reports.
    /// </summary>
    public async Task<(StreamRetargetOutcome Outcome, BridgeException? Failure)> RetargetAsync(
        Func<CancellationToken, Task> stop, Func<CancellationToken, Task> start, CancellationToken cancellationToken)
    {
        // Example: with requested at 3 the stamp is 3; a Request during the pass makes it 4, so
        // Pending stays true afterward.
        long begun = BeginStart();
        Interlocked.Increment(ref _running);
        try
        {
            (StreamRetargetOutcome outcome, BridgeException? failure) = await StageRealign.RetargetAsync(stop, start, cancellationToken).ConfigureAwait(true);
            // StopFailed, StartFailed and Cancelled credit nothing, so the next answered status
            // retries.
            if (outcome == StreamRetargetOutcome.Restarted)
            {
                StartLanded(begun);
            }
            return (outcome, failure);
        }
        finally
        {
            Interlocked.Decrement(ref _running);
        }
    }

    /// <summary>
    /// The answered-status pass: retry whatever is pending while streaming without a hazard and
    /// nothing else is running, and hand the verdict back. Null = nothing was run.
    /// </summary>
    public async Task<(StreamRetargetOutcome Outcome, BridgeException? Failure)?> OnAnsweredStatusAsync(
        bool streaming, bool hazard, Func<CancellationToken, Task> stop, Func<CancellationToken, Task> start, CancellationToken cancellationToken)
    {
        // The non-short-circuit & has the same effect here on bools. Running skips an overlapping
        // pass, though the check and the increment are not atomic.
        if (!(streaming & !hazard) || !Pending || Running)
        {
            return null;
        }
        return await RetargetAsync(stop, start, cancellationToken).ConfigureAwait(true);
    }
}
