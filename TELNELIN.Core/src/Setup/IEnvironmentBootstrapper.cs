namespace TELNELIN.Core.Setup;

/// <summary>
/// Brings the machine to everything creating an avatar project needs.
/// </summary>
public interface IEnvironmentBootstrapper
{
    /// <summary>
    /// Installs what is missing. <paramref name="onUnityHubSignInNeeded"/> is awaited whenever the
    /// user has to act in Unity Hub first; without it the run never pauses.
    /// </summary>
    Task<EnvironmentStatus> EnsureReadyAsync(
        IProgress<SetupProgress>? progress = null,
        Func<UnityHubCheckpoint, CancellationToken, Task>? onUnityHubSignInNeeded = null,
        CancellationToken cancellationToken = default);
}
