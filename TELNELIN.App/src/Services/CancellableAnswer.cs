namespace TELNELIN.App.Services;
/// <summary>
/// Waits on a dialog answer a cancellation can win against.
///
/// When the token is cancelled before the dialog answers, the caller gets the
/// fallback at once and the dialog is closed through the given callback.
/// </summary>
static class CancellableAnswer
{
    /// <summary>
    /// A yes/no dialog answer: true only on an answer that allows.
    /// </summary>
    /// <param name="answer">The dialog's own result.</param>
    /// <param name="onCancelled">Closes the dialog when the cancellation wins.</param>
    /// <param name="cancellationToken">Given up on through it.</param>
    public static Task<bool> RaceAsync(
        Task<bool> answer,
        Action onCancelled,
        CancellationToken cancellationToken)
        => RaceAsync(answer, fallback: false, onCancelled, cancellationToken);
    /// <summary>
    /// A dialog answer a value of its own: whatever the answer settles, else
    /// <paramref name="fallback"/> — closing the dialog included.
    /// </summary>
    public static async Task<T> RaceAsync<T>(
        Task<T> answer,
        T fallback,
        Action onCancelled,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(answer);
        ArgumentNullException.ThrowIfNull(onCancelled);
        // Continuations run asynchronously so the token's callback never runs the rest of this
        // method inline.
        var cancelled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The registration is disposed on both paths, so a later cancellation does nothing.
        using (cancellationToken.Register(() => cancelled.TrySetResult()))
        {
            if (ReferenceEquals(await Task.WhenAny(answer, cancelled.Task).ConfigureAwait(false), answer))
            {
                // A faulted or cancelled answer falls back rather than throwing.
                return answer.IsCompletedSuccessfully ? answer.Result : fallback;
            }
        }
        // Called outside the using, after the registration is released; it runs only when the
        // cancellation won.
        onCancelled();
        return fallback;
    }
}
