using TELNELIN.Core;
using TELNELIN.Core.Bridge;
namespace TELNELIN.App.Services;
/// <summary>
/// One step's result: what the next step is, plus the failure behind it when
/// there was one worth reporting.
/// </summary>
internal sealed record AttestOutcome(AttestNext Next, Exception? Failure = null);
/// <summary>
/// Runs the attest wizard's editor step, the SDK panel push and the login read
/// as one advance, bounded by the dialog's lifetime.
///
/// A newer advance supersedes an older one: the older run still finishes, but
/// reports <see cref="AttestNext.Superseded"/> so only the newer one's outcome
/// is acted on.
/// </summary>
internal sealed class AttestAdvance
{
    readonly DialogLifetime _lifetime;
    /// <summary>
    /// Generation counter: each run and each Supersede bumps it, and a run whose number no longer
    /// matches is stale.
    /// </summary>
    int _current;
    /// <summary>
    /// The generation of the run in progress; -1 means none.
    /// </summary>
    int _running;
    /// <param name="lifetime">The wizard's lifetime; every step is bounded by it.</param>
    public AttestAdvance(DialogLifetime lifetime)
    {
        _lifetime = lifetime;
        _running = -1;
    }
    /// <summary>
    /// Supersede whatever a running <see cref="RunAsync"/> is doing without asking
    /// it to stop; it finishes and reports <see cref="AttestNext.Superseded"/>.
    /// </summary>
    public void Supersede()
    {
        _current++;
    }
    /// <summary>
    /// True when an advance is running and nothing has superseded it — the only
    /// state a step may end in as anything but <see cref="AttestNext.Superseded"/>.
    /// </summary>
    public bool InFlight => _running >= 0 && _running == _current;
    /// <summary>
    /// Forget the running advance without reporting a result.
    /// </summary>
    public void Leave()
    {
        _running = -1;
    }
    /// <summary>
    /// Run the editor step and the status read until the editor answers.
    /// </summary>
    /// <param name="ensureEditorReady">The editor readiness step.</param>
    /// <param name="openSdkPanel">Push the SDK panel.</param>
    /// <param name="readLogin">Read a settled login answer back.</param>
    /// <returns>
    /// What the wizard does next, plus the failure behind it when there was one.
    /// Comes back <see cref="AttestNext.Superseded"/> with nothing to report when
    /// a newer advance took over — that one reports in this one's place.
    /// </returns>
    public async Task<AttestOutcome> RunAsync(
        Func<Task> ensureEditorReady,
        Func<CancellationToken, Task> openSdkPanel,
        Func<CancellationToken, Task<BridgeLoginStatus>> readLogin)
    {
        ArgumentNullException.ThrowIfNull(ensureEditorReady);
        ArgumentNullException.ThrowIfNull(openSdkPanel);
        ArgumentNullException.ThrowIfNull(readLogin);
        // Taking a new number supersedes any older run still awaiting.
        var advance = ++_current;
        _running = advance;
        try
        {
            // Every step's wait is cut off once the dialog closes.
            await _lifetime.UntilClosedAsync(ensureEditorReady(), "upload editor wait after the wizard closed").ConfigureAwait(true);
            await openSdkPanel(_lifetime.Token).ConfigureAwait(true);
            var status = await readLogin(_lifetime.Token).ConfigureAwait(true);
            // A dialog closed mid-wait reports as nothing asked, not as an answer
            // acted on after someone closed it.
            _lifetime.Token.ThrowIfCancellationRequested();
            // Checked only after every await, so a supersede at any point in the chain wins.
            if (advance != _current)
                return new AttestOutcome(AttestNext.Superseded);
            return new AttestOutcome(status.LoggedIn ? AttestNext.ReadyToUpload
                : status.HasStoredCredentials ? AttestNext.AskPassword
                : AttestNext.LoginFailed);
        }
        catch (Exception ex) when (ex is not OperationCanceledException
                                   && !_lifetime.IsClosed
                                   && advance != _current)
        {
            // The newer advance reports in this one's place; the failure goes to
            // the fire-and-forget handler instead of the dialog.
            Task.FromException(ex).FireAndForget("superseded upload attest step", null);
            return new AttestOutcome(AttestNext.Superseded);
        }
        catch (Exception ex) when (ex is not OperationCanceledException && !_lifetime.IsClosed)
        {
            return new AttestOutcome(AttestNext.Failed, ex);
        }
        finally
        {
            // Only the run that still owns the slot clears it, so an old run finishing never
            // clears a newer one's marker.
            if (_running == advance)
            {
                _running = -1;
            }
        }
    }
}
