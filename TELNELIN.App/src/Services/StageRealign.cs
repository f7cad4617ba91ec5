using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.History;

namespace TELNELIN.App.Services;

/// <summary>
/// The half of a live history restore the surfaces owe after the core commits:
/// Play Mode's stream is rebound and a moved content root retargets a stream that stayed live.
/// Pure decisions only — the awaits and the window handle stay with the caller.
/// </summary>
public static class StageRealign
{
    /// <summary>Did the Base domain (the avatar itself) change — the one change that needs the stream's root too.</summary>
    public static bool ReplacesRoot(IReadOnlyCollection<RecipeDomain> changed)
    {
        ArgumentNullException.ThrowIfNull(changed);
        // Only a Base change replaces the stream's root; any other domain leaves it alone.
        return changed.Contains(RecipeDomain.Base);
    }

    /// <summary>
    /// The whole decision the editor status handler runs on every answered status: start, stop,
    /// restart or leave the stream alone. Restart needs the root to have been replaced; an
    /// unchanged root means nothing to realign. Pure over the facts; no timer, window, or await.
    /// </summary>
    public static StageRealignStep Decide(bool streaming, bool previewable, bool rootReplaced)
        => (streaming, previewable) switch
        {
            (false, true) => StageRealignStep.Start,
            (false, false) => StageRealignStep.None,
            (true, false) => StageRealignStep.Stop,
            (true, true) when rootReplaced => StageRealignStep.Restart,
            (true, true) => StageRealignStep.None,
        };

    /// <summary>Whether a replaced root asks for a retarget: only while streaming or busy.</summary>
    public static bool RequestsRetarget(bool rootReplaced, bool streaming, bool busy)
        => rootReplaced && (streaming || busy);

    /// <summary>Restart folder: the folder the restore recorded, else the held one.</summary>
    public static string? Target(string? recorded, string? held)
        => recorded ?? held;

    /// <summary>
    /// The result a card reloads from after an edition switch: the switch's own result, else the
    /// one that stopped half way — only when it actually changed something.
    /// </summary>
    public static RestoreResult? EditionSwitchReload(RestoreResult? switched, RestoreResult? stoppedHalfWay)
    {
        // The switch's own result wins; the half-way result is used only when there is none.
        RestoreResult? source = switched ?? stoppedHalfWay;
        // An empty Changed set means nothing to reload, so null.
        return source is { Changed.Count: > 0 } ? source : null;
    }

    /// <summary>Run <paramref name="operation"/>, then hand a result produced meanwhile to <paramref name="follow"/> — even when it throws.</summary>
    public static async Task FollowingAsync(Func<Task> operation, Func<RestoreResult?> moved, Action<RestoreResult> follow)
    {
        ArgumentNullException.ThrowIfNull(operation);
        ArgumentNullException.ThrowIfNull(moved);
        ArgumentNullException.ThrowIfNull(follow);
        try
        {
            // ConfigureAwait(true) keeps follow on the caller's context, which the surfaces need.
            await operation().ConfigureAwait(true);
        }
        finally
        {
            // Runs on failure too, so a result recorded before a throw is still followed; the
            // operation's exception propagates afterward.
            RestoreResult? later = moved();
            if (later is not null)
            {
                follow(later);
            }
        }
    }

    /// <summary>
    /// Whether a failed live stop proves the stream is already down. Only the
    /// two contract codes that say so count (<see cref="BridgeErrorCode.NotRunning"/> and
    /// <see cref="BridgeErrorCode.NotCheckedOut"/>); a transport failure leaves the outcome unknown.
    /// </summary>
    public static bool StopProvesStreamGone(BridgeErrorCode code)
        => code is BridgeErrorCode.NotRunning or BridgeErrorCode.NotCheckedOut;

    /// <summary>
    /// Stop the held stream and restart it at the new root. Cancellation is a
    /// quiet stop for every caller. A stop that says the stream is already down is the
    /// precondition a restart wants anyway; any other stop failure means the stop outcome is
    /// undecided (<see cref="StreamRetargetOutcome.StopFailed"/>). <see cref="StreamRetargetOutcome.StartFailed"/>
    /// is a decided start refusal.
    /// </summary>
    public static async Task<(StreamRetargetOutcome Outcome, BridgeException? Failure)> RetargetAsync(
        Func<CancellationToken, Task> stop, Func<CancellationToken, Task> start, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stop);
        ArgumentNullException.ThrowIfNull(start);

        try
        {
            // A stop that fails with NotRunning or NotCheckedOut still lets the start run; every
            // other failure stops before start.
            await stop(cancellationToken).ConfigureAwait(true);
        }
        catch (Exception stopping) when (BridgeException.IsCancellation(stopping))
        {
            // Cancelled mid-handoff: the caller is leaving, so no start.
            return (StreamRetargetOutcome.Cancelled, null);
        }
        catch (BridgeException bridgeFailure) when (!StopProvesStreamGone(bridgeFailure.Code))
        {
            // The stop outcome is unknown here, so no start is attempted.
            return (StreamRetargetOutcome.StopFailed, bridgeFailure);
        }
        catch (BridgeException)
        {
            // NotRunning/NotCheckedOut: already down.
        }

        // Exceptions that are neither cancellations nor BridgeException escape to the caller.
        try
        {
            await start(cancellationToken).ConfigureAwait(true);
            return (StreamRetargetOutcome.Restarted, null);
        }
        catch (Exception starting) when (BridgeException.IsCancellation(starting))
        {
            return (StreamRetargetOutcome.Cancelled, null);
        }
        catch (BridgeException startFailure)
        {
            return (StreamRetargetOutcome.StartFailed, startFailure);
        }
    }

    /// <summary>
    /// Outcome word handed to the card's <c>reason</c> — all four cases must match the card's labels.
    /// </summary>
    public static string OutcomeWord(StreamRetargetOutcome outcome) => outcome switch
    {
        StreamRetargetOutcome.Restarted => "restarted",
        StreamRetargetOutcome.StopFailed => "stopFailed",
        StreamRetargetOutcome.StartFailed => "startFailed",
        _ => "cancelled",
    };

    /// <summary>
    /// Whether an outcome queues follow-ups: only a refused start, since a removed stream
    /// won't rebind itself the way a stalled one does.
    /// </summary>
    public static bool QueuesFollowUps(StreamRetargetOutcome outcome) => outcome == StreamRetargetOutcome.StartFailed;

    /// <summary>
    /// Whether a recovery ends: it was recovering, nothing is still preparing, and no retarget is pending.
    /// </summary>
    public static bool RecoveryEnds(bool recovering, bool stillPreparing, bool retargetPending)
        => recovering && !stillPreparing && !retargetPending;

    /// <summary>
    /// Whether a pending retarget waits instead of running: a Test transition owns the stream right
    /// now, or the Editor is busy — the next answered status rechecks and resumes.
    /// </summary>
    public static bool HoldsRetarget(bool testTransition, bool editorBusy)
        => testTransition || editorBusy;
}
