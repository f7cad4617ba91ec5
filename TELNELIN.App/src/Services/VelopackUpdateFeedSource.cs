/*
 * Adapts Velopack's UpdateManager to the app's update interfaces. Open builds one manager over the
 * hosted feed or an override; Feed reports install state and checks for updates, and each update
 * found becomes a Candidate that reuses that same manager to download and apply.
 */
using TELNELIN.Core.Updates;
using Velopack;
using Velopack.Locators;

namespace TELNELIN.App.Services;

/// <summary>The production <see cref="IUpdateFeedSource"/>: the hosted Velopack feed, read from
/// the locally installed package.</summary>
/// <remarks>
/// A non-empty <c>TELNELIN_UPDATE_FEED</c> environment variable replaces the hosted feed.
/// </remarks>
public sealed class VelopackUpdateFeedSource : IUpdateFeedSource
{
    private const string FeedOverrideVariable = "TELNELIN_UPDATE_FEED";
    private const string FeedUrl = "https://updates.example";

    /// <inheritdoc />
    public string? InstalledChannel => VelopackLocator.CreateDefaultForPlatform().Channel;

    /// <inheritdoc />
    public IUpdateFeed Open(string? explicitChannel)
    {
        // An unset or empty variable falls back to the hosted feed. A null channel passes no
        // options at all, rather than options with an empty channel.
        var feedOverride = Environment.GetEnvironmentVariable(FeedOverrideVariable);
        return new Feed(new UpdateManager(string.IsNullOrEmpty(feedOverride) ? FeedUrl : feedOverride,
            explicitChannel is null ? null : new UpdateOptions { ExplicitChannel = explicitChannel }));
    }

    private sealed class Feed(UpdateManager manager) : IUpdateFeed
    {
        public bool IsInstalled => manager.IsInstalled;

        public string? CurrentVersion => manager.CurrentVersion?.ToString();

        public async Task<IUpdateCandidate?> CheckAsync(CancellationToken cancellationToken)
        {
            var update = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            // When no update is found, this returns null instead of a candidate.
            return update is null ? null : new Candidate(manager, update);
        }
    }

    private sealed class Candidate(UpdateManager manager, UpdateInfo update) : IUpdateCandidate
    {
        /// <summary>
        /// Reports the target full release's version.
        /// </summary>
        public string Version => update.TargetFullRelease.Version.ToString();

        public Task DownloadAsync(CancellationToken cancellationToken) =>
            manager.DownloadUpdatesAsync(update, null, cancellationToken);

        /// <summary>
        /// Applies silently once this process exits; restart decides whether the app starts again
        /// afterward.
        /// </summary>
        public void WaitExitThenApply(bool restart) =>
            manager.WaitExitThenApplyUpdates(update, silent: true, restart: restart);
    }
}
