namespace TELNELIN.Core.Setup;

/// <summary>
/// A stalled install step waiting for an answer: retry, or keep waiting.
/// </summary>
public sealed class EditorInstallStall
{
    /// <summary>
    /// Continuations run asynchronously so Retry or KeepWaiting called from the UI thread does not
    /// run the installer's wait loop inline.
    /// </summary>
    private readonly TaskCompletionSource<bool> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public EditorInstallStall(EditorInstallPhase phase, TimeSpan quiet, bool canRetry)
    {
        Phase = phase;
        Quiet = quiet;
        CanRetry = canRetry;
    }

    public EditorInstallPhase Phase { get; }

    public TimeSpan Quiet { get; }

    public bool CanRetry { get; }

    /// <summary>Completes with the answer: <see langword="true"/> for a retry.</summary>
    internal Task<bool> Answer => _answer.Task;

    /// <summary>
    /// Answers with a retry, when one is allowed.
    /// </summary>
    public void Retry()
    {
        // A retry that is not allowed is ignored and the stall stays unanswered.
        if (CanRetry)
        {
            _answer.TrySetResult(true);
        }
    }

    /// <summary>Answers that the step should keep waiting.</summary>
    public void KeepWaiting() => _answer.TrySetResult(false);
}
