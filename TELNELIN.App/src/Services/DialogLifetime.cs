using TELNELIN.Core;

namespace TELNELIN.App.Services;

/// <summary>
/// Closes with its <see cref="ContentDialog"/>.
/// </summary>
internal sealed class DialogLifetime
{
    private readonly CancellationTokenSource _closed;

    private DialogLifetime(CancellationTokenSource closed) => _closed = closed;

    /// <summary>
    /// Opened before the dialog.
    /// </summary>
    public static DialogLifetime Open() => new(new CancellationTokenSource());

    public CancellationToken Token => _closed.Token;

    public bool IsClosed => _closed.IsCancellationRequested;

    /// <summary>
    /// Call once the dialog resolves.
    /// </summary>
    public void Close() => _closed.Cancel();

    /// <param name="work">Untied from the dialog: only the wait ends when it closes.</param>
    /// <param name="operation">Surfaces a fault after the close; the work is neither awaited nor cancelled, by design.</param>
    public async Task UntilClosedAsync(Task work, string operation)
    {
        ArgumentNullException.ThrowIfNull(work);
        try
        {
            // WaitAsync ends the wait on close without touching the work; ConfigureAwait(true)
            // resumes on the dialog's UI context.
            await work.WaitAsync(Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException) when (IsClosed && !work.IsCompleted)
        {
            // Handing off keeps a later fault from going unobserved, since nothing awaits the work
            // after this.
            work.FireAndForget(operation);
            throw;
        }
    }
}
