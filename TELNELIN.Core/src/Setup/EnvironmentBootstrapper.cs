/*
 * Brings the machine to a ready state by ensuring the Unity editor and vrc-get are installed. It
 * then re-runs the environment check and throws SetupStepException if the check still reports not
 * ready. When a sign-in callback is supplied, it first installs the Hub if no editor is found and
 * pauses at the terms and license checkpoints. Without a callback those pauses are skipped
 * entirely.
 */
namespace TELNELIN.Core.Setup;

/// <summary>Brings a machine to everything Create UCP needs — editor and tool.</summary>
public sealed class EnvironmentBootstrapper(
    IUnityInstaller unityInstaller,
    IVrcGetTool vrcGet,
    IEnvironmentService environment,
    IUnityHubTerms hubTerms,
    IUnityLicenseProbe license) : IEnvironmentBootstrapper
{
    public async Task<EnvironmentStatus> EnsureReadyAsync(IProgress<SetupProgress>? progress = null, Func<UnityHubCheckpoint, CancellationToken, Task>? onUnityHubSignInNeeded = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new SetupProgress(SetupStage.CheckingEnvironment));
        if (onUnityHubSignInNeeded is not null)
        {
            // Editor absence is sampled once, before any install runs, and decides both the Hub
            // install and the terms pause.
            var editorMissing = environment.Check().Unity is null;
            if (editorMissing)
                await unityInstaller.EnsureHubInstalledAsync(progress, cancellationToken).ConfigureAwait(false);

            // Terms, then license, then the editor. The license gate is not sticky: a license
            // may land after account creation, so it is checked on every call and once more
            // after the pause.
            if (editorMissing && hubTerms.CheckAccepted() is not true)
                await PauseForHubAsync(UnityHubCheckpoint.EditorInstall, onUnityHubSignInNeeded, progress, cancellationToken).ConfigureAwait(false);
            // Only an explicit false pauses here; a null result, where the license state is
            // unknown, goes straight on.
            if (license.HasLicense() is false)
            {
                await PauseForHubAsync(UnityHubCheckpoint.License, onUnityHubSignInNeeded, progress, cancellationToken).ConfigureAwait(false);
                // If the license is still missing after the first pause, it pauses once more with
                // a different checkpoint. It then continues to the editor install whatever the
                // result.
                if (license.HasLicense() is false)
                    await PauseForHubAsync(UnityHubCheckpoint.LicenseNotFoundYet, onUnityHubSignInNeeded, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        // Runs on every call, with or without the sign-in callback.
        await unityInstaller.EnsureEditorInstalledAsync(progress, cancellationToken).ConfigureAwait(false);

        progress?.Report(new SetupProgress(SetupStage.InstallingVrcGet));
        await vrcGet.EnsureInstalledAsync(cancellationToken).ConfigureAwait(false);

        // The status is read again after the installs rather than assumed from their success.
        var status = environment.Check();
        if (!status.Ready)
        {
            throw new SetupStepException(SetupStepReason.EnvNotReady, $"environment bootstrap completed but the status check still reports not ready (unity: {status.Unity?.Version ?? "missing"}, vrc-get: {status.VrcGetPath ?? "missing"})");
        }

        progress?.Report(new SetupProgress(SetupStage.Ready));
        return status;
    }

    /// <summary>
    /// Reports the waiting stage before handing control to the callback. Setup resumes when the
    /// callback's task completes, and any exception or cancellation from it propagates to the
    /// caller.
    /// </summary>
    private static async Task PauseForHubAsync(UnityHubCheckpoint reason, Func<UnityHubCheckpoint, CancellationToken, Task> onUnityHubSignInNeeded, IProgress<SetupProgress>? progress, CancellationToken cancellationToken)
    {
        progress?.Report(new SetupProgress(SetupStage.WaitingForUnityHubSignIn));
        await onUnityHubSignInNeeded(reason, cancellationToken).ConfigureAwait(false);
    }
}
