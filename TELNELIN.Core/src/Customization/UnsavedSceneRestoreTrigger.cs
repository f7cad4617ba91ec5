namespace TELNELIN.Core.Customization;

/// <summary>
/// Runs <see cref="UnsavedSceneRestore"/> on the worker pool for whichever project is ready,
/// without making the caller wait on it.
///
/// When the restore is held, its resume action is dispatched through the host's post
/// callback, which starts a fresh run.
/// </summary>
public sealed class UnsavedSceneRestoreTrigger
{
    private readonly UnsavedSceneRestore _restore;
    private readonly Func<Guid?> _readyProject;
    private readonly Action<Action> _post;

    /// <summary>
    /// Fires after a pass that found unsaved edits to replay, with its result.
    /// </summary>
    public event Action<Guid, UnsavedSceneRestoreResult>? Completed;

    /// <param name="readyProject">The project to restore; null while there is none.</param>
    /// <param name="post">Runs the action on the host's thread.</param>
    public UnsavedSceneRestoreTrigger(UnsavedSceneRestore restore, Func<Guid?> readyProject, Action<Action> post)
    {
        _restore = restore;
        _readyProject = readyProject;
        _post = post;
    }

    /// <summary>The replay's continuation, or null when there is nothing armed to replay for.</summary>
    public Task? Run()
    {
        // Returns null when no project is ready. Nothing is started in that case and Completed
        // does not fire.
        if (_readyProject() is not { } projectId) return null;
        return RunAsync(projectId);
    }

    private async Task RunAsync(Guid projectId)
    {
        // Task.Run moves the restore's synchronous start, including the repository reads, off the
        // caller's thread.
        var result = await Task.Run(() => _restore.RestoreAsync(
            projectId,
            resumeAfterPlayMode: () => _post(() => Run()?.FireAndForget("unsaved scene restore"))))
            .ConfigureAwait(false);
        // Nothing covers both a project without unsaved edits and a call skipped because a pass
        // was already running. Neither is reported.
        if (result.Outcome != UnsavedSceneRestoreOutcome.Nothing) Completed?.Invoke(projectId, result);
    }
}
