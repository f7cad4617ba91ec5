using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Core.Dialogs;

/// <summary>
/// Modal-dialog gate keyed <b>by dialog instance</b>: a dialog root object has
/// at most ONE claim at a time. Roots are compared by reference.
///
/// <para>A claim may be marked Shown and, once its close has begun, Closing.
/// A caller that finds a root Closing can await the holder's release with
/// <see cref="WaitForCloseAsync"/>, bounded by a caller-supplied timeout.
/// All state changes are synchronous and happen under a single lock.</para>
/// </summary>
public sealed class DialogSlot
{
    /// <summary>
    /// This is a two-second default that callers may pass as the bound to WaitForCloseAsync.
    /// </summary>
    public static readonly System.TimeSpan ClosingWait = System.TimeSpan.FromSeconds(2);

    /// <summary>One claim per root dialog instance. The claim object's
    /// identity is the release token. It holds two independent flags —
    /// <c>Shown</c> and <c>Closing</c>; neither affects whether
    /// <see cref="TryClaim(object, out object)"/> is refused.</summary>
    private sealed class Claim { public bool Shown { get; set; } public TaskCompletionSource? Closing { get; set; } }

    /// <summary>
    /// Roots are keyed by reference, so two dialog objects that compare equal still get separate
    /// claims.
    /// </summary>
    private readonly Dictionary<object, Claim> _held = new(ReferenceEqualityComparer.Instance);
    private readonly Lock _lock = new();

    /// <summary>True while this root dialog instance is held. Reference
    /// equality on the root.</summary>
    public bool IsHeld(object root)
    {
        ArgumentNullException.ThrowIfNull(root);
        lock (_lock) return _held.ContainsKey(root);
    }

    public bool TryClaim(object root) => TryClaim(root, out _);

    public bool TryClaim(object root, out object claim)
    {
        ArgumentNullException.ThrowIfNull(root);
        lock (_lock)
        {
            // A fresh Claim is created even when TryAdd fails. In that case the out token matches
            // no held claim, so MarkShown, MarkClosing and Release all treat it as a non-holder.
            var claimRef = new Claim();
            claim = claimRef;
            return _held.TryAdd(root, claimRef);
        }
    }

    /// <summary>Record that <paramref name="claim"/> (the live holder for
    /// <paramref name="root"/>) has been Shown. No-op when the caller doesn't
    /// hold this root — a released or superseded claim.</summary>
    public void MarkShown(object root, object claim)
    {
        lock (_lock) if (Holding(root, claim) is { } c) c.Shown = true;
    }

    /// <summary>True once the current holder of <paramref name="root"/> has
    /// been Shown. A root with no current claim is not Shown.</summary>
    public bool IsShown(object root)
    {
        ArgumentNullException.ThrowIfNull(root);
        lock (_lock) return _held.TryGetValue(root, out var c) && c.Shown;
    }

    /// <summary>Record that the holder for <paramref name="root"/> has
    /// begun closing. It stays held (IsHeld/TryClaim still see it) until
    /// its Release. The TaskCompletionSource created here completes at that
    /// Release (<see cref="Release(object, object)"/>), so a claimant that
    /// has observed <see cref="IsClosing"/> can wait for it. No-op when the
    /// caller doesn't hold this root.</summary>
    public void MarkClosing(object root, object claim)
    {
        lock (_lock)
        {
            // Only the first MarkClosing creates the source, so a repeated call keeps the task
            // that earlier waiters already hold instead of orphaning it.
            if (Holding(root, claim) is { } c && c.Closing == null) c.Closing = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    /// <summary>True while the holder for <paramref name="root"/> is
    /// marked Closing and not yet released. A root with no current claim
    /// is not Closing.</summary>
    public bool IsClosing(object root)
    {
        ArgumentNullException.ThrowIfNull(root);
        lock (_lock) return _held.TryGetValue(root, out var c) && c.Closing != null;
    }

    /// <summary>Await, bounded to <paramref name="bound"/>, for the
    /// current holder of <paramref name="root"/> to be released.
    /// Returns <see langword="false"/> immediately when there is no current
    /// holder marked Closing, and <see langword="false"/> when the bound
    /// elapses; <see langword="true"/> on release. Never blocks the calling
    /// thread.</summary>
    public async System.Threading.Tasks.Task<bool> WaitForCloseAsync(object root, System.TimeSpan bound)
    {
        ArgumentNullException.ThrowIfNull(root);
        System.Threading.Tasks.Task closing;
        lock (_lock)
        {
            // The task is captured under the lock but awaited outside it. Awaiting while holding
            // the lock would block Release, which needs that same lock to remove the claim.
            if (!_held.TryGetValue(root, out var c) || c.Closing == null) return false;
            closing = c.Closing.Task;
        }
        try
        {
            // WaitAsync throws TimeoutException when the bound elapses. The wait itself is never
            // cancelled, and a release that comes later still completes the task for any other
            // waiter.
            await closing.WaitAsync(bound).ConfigureAwait(false);
            return true;
        }
        catch (System.TimeoutException)
        {
            // The close was not released within the bound.
            return false;
        }
    }

    /// <summary>Release the claim only if the caller is the current holder.</summary>
    public bool Release(object root, object claim)
    {
        TaskCompletionSource? closing;
        lock (_lock)
        {
            if (Holding(root, claim) is not { } c) return false;
            _held.Remove(root);
            // The claim is removed before the task completes. A continuation that runs on
            // completion therefore already sees the root as free and can claim it.
            closing = c.Closing;
        }
        // Complete outside the lock. The TCS exists only when this holder
        // was marked Closing before its release.
        closing?.TrySetResult();
        return true;
    }

    /// <summary>Release whatever claim is held for this root (for paths
    /// that didn't capture the token).</summary>
    public void Release(object root)
    {
        ArgumentNullException.ThrowIfNull(root);
        object? claim;
        // The token is looked up and then released in two separate lock sections. If another claim
        // replaces it in between, the second Release call is refused as a non-holder rather than
        // freeing the newcomer.
        lock (_lock) claim = _held.GetValueOrDefault(root);
        if (claim != null) Release(root, claim);
    }

    private Claim? Holding(object root, object claim)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(claim);
        // The root must be present and mapped to this exact claim object. A stale token from a
        // released claim fails here even if the same root has since been claimed again.
        return _held.TryGetValue(root, out var c) && ReferenceEquals(c, claim) ? c : null;
    }
}
