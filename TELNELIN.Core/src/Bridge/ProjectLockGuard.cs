namespace TELNELIN.Core.Bridge;

/// <summary>The state the wait ended in, and how long it had waited when it ended.</summary>
public readonly record struct ProjectLockWait(ProjectLockState State, TimeSpan Waited)
{
    /// <summary>
    /// The lock was free by the time the wait ended — because it came free, because it was
    /// already free, or because there was never anything to wait for. Only <see cref="ProjectLockState.Held"/> is false.
    /// </summary>
    public bool Released => State != ProjectLockState.Held;
}

/// <summary>
/// The wait before a change. Stateless: the state lives in the probe and the disk, so the guard
/// holds nothing of the project and needs nothing disposing.
/// </summary>
public static class ProjectLockGuard
{
    /// <summary>How often the wait looks again.</summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Waits while anything has the project open, up to <paramref name="timeout"/>. It never
    /// reports a failure: the state the wait ended in is the answer.
    /// </summary>
    /// <remarks>
    /// Clocked by <paramref name="time"/>, so a fake clock decides this in tests.
    /// </remarks>
    public static async Task<ProjectLockWait> WaitForReleaseAsync(
        IProjectLockProbe probe,
        string projectPath,
        TimeSpan timeout,
        TimeProvider time,
        CancellationToken cancellationToken = default)
    {
        // The project path is not checked here; an empty path fails on the first probe instead.
        ArgumentNullException.ThrowIfNull(probe);
        ArgumentNullException.ThrowIfNull(time);

        // One start timestamp for the whole wait, so time spent inside Probe also counts against
        // the timeout.
        var started = time.GetTimestamp();
        while (true)
        {
            // Probing before checking the timeout means even a zero timeout gets one probe and a
            // real answer.
            var state = probe.Probe(projectPath);
            var waited = time.GetElapsedTime(started);
            // Absent and Free both end the wait at once. A wait that is still Held only ends once
            // the timeout has passed, and then it returns Held.
            if (state != ProjectLockState.Held || waited >= timeout) return new ProjectLockWait(state, waited);

            // The last sleep is cut short to end at the timeout. For example, with 1s and 900ms
            // already waited, it sleeps 100ms, not 250ms.
            var remaining = timeout - waited;
            await Task.Delay(remaining < PollInterval ? remaining : PollInterval, time, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The same wait for callers off the async path.
    /// </summary>
    public static ProjectLockWait WaitForRelease(
        IProjectLockProbe probe, string projectPath, TimeSpan timeout, TimeProvider time)
        => WaitForReleaseAsync(probe, projectPath, timeout, time).GetAwaiter().GetResult();
}
