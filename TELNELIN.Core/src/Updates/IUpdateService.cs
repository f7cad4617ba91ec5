namespace TELNELIN.Core.Updates;

/// <summary>
/// The program's self-update: checks the channel it follows (and, when that is up to date, the
/// other channel), downloads and stages a release, and applies the staged release on exit.
/// </summary>
public interface IUpdateService
{
    /// <summary>The installed package's channel; <c>null</c> for a copy that is not installed.</summary>
    string? InstalledChannel { get; }

    /// <summary>Whether this copy follows the beta channel.</summary>
    bool IsFollowingBeta { get; }

    /// <summary>The latest outcome kept for the update banner; <c>null</c> before the first check.</summary>
    UpdateCheckResult? LastResult { get; }

    /// <summary>Whether a release is staged and will be applied when the program exits.</summary>
    bool UpdatePendingOnExit { get; }

    /// <summary>Raised, possibly off the UI thread, whenever <see cref="LastResult"/> changes.</summary>
    event EventHandler? Changed;

    /// <summary>Checks the channel followed; a release already staged is kept and reported as it is.</summary>
    Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default);

    /// <summary>Downloads the release the last check found and stages it for exit.</summary>
    Task<UpdateCheckResult> DownloadAndStageAsync(CancellationToken cancellationToken = default);

    /// <summary>Downloads the other channel's newer build and stages it, which moves this copy to that channel.</summary>
    Task<UpdateCheckResult> SwitchToOtherChannelAndStageAsync(CancellationToken cancellationToken = default);

    /// <summary>On exit: hands a staged release to the updater.</summary>
    /// <param name="launchApplied">Whether the updated program is started again afterwards.</param>
    void ApplyStagedOnExit(bool launchApplied);
}
