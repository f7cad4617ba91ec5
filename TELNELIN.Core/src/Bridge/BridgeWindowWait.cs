namespace TELNELIN.Core.Bridge;

/// <summary>
/// The wait for an editor window that blocks bridge calls, scoped to the async flow that began it:
/// while a scope is open, a call the editor refuses because a dialog holds it can ask
/// <see cref="Current"/> whether to try again once the dialog is answered.
/// </summary>
public sealed class BridgeWindowWait : IDisposable
{
    /// <summary>
    /// Waits out the window behind <paramref name="held"/>; true when the call should be tried again.
    /// <paramref name="heldFor"/> is how long this call has been held so far, <paramref name="first"/>
    /// whether this is its first hold.
    /// </summary>
    public delegate Task<bool> Policy(BridgeException held, TimeSpan heldFor, bool first, CancellationToken cancellationToken);

    private static readonly AsyncLocal<BridgeWindowWait?> CurrentScope = new();

    private readonly Policy _policy;
    private readonly Action? _leave;
    private readonly BridgeWindowWait? _outer;

    private BridgeWindowWait(Policy policy, Action? leave, BridgeWindowWait? outer)
    {
        _policy = policy;
        _leave = leave;
        _outer = outer;
    }

    /// <summary>The innermost open scope of this async flow, or null.</summary>
    public static BridgeWindowWait? Current => CurrentScope.Value;

    /// <summary>Opens a scope; <paramref name="leave"/> runs after every wait, whatever it came to.</summary>
    public static BridgeWindowWait Begin(Policy policy, Action? leave = null)
    {
        ArgumentNullException.ThrowIfNull(policy);
        var scope = new BridgeWindowWait(policy, leave, CurrentScope.Value);
        CurrentScope.Value = scope;
        return scope;
    }

    /// <summary>Waits out the window under the scope's policy; true when the held call should be tried again.</summary>
    public async Task<bool> WaitAsync(BridgeException held, TimeSpan heldFor, bool first, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(held);
        try
        {
            return await _policy(held, heldFor, first, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _leave?.Invoke();
        }
    }

    /// <summary>Closes the scope, making the one it opened inside current again.</summary>
    public void Dispose()
    {
        if (ReferenceEquals(CurrentScope.Value, this))
        {
            CurrentScope.Value = _outer;
        }
    }
}
