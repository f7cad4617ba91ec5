using TELNELIN.Core.Settings;

namespace TELNELIN.Core.Updates;

/// <summary>
/// The self-update over an <see cref="IUpdateFeedSource"/>: a check finds a newer release on the
/// channel followed (the settings' <see cref="AppSettings.UpdateChannelOverride"/>, else the
/// installed package's channel), or, when that is up to date, a newer build on the other channel;
/// the same candidate is then downloaded and staged, and handed to the updater on exit. A staged
/// release wins over every later check.
/// </summary>
public sealed class UpdateService(IUpdateFeedSource source, IAppSettingsService settings) : IUpdateService
{
    /// <summary>The beta channel's name.</summary>
    public const string BetaChannel = "beta";

    /// <summary>The stable channel's name, the one a beta copy switches back to.</summary>
    public const string StableChannel = "stable";

    private readonly Lock _gate = new();
    private UpdateCheckResult? _last;
    private IUpdateCandidate? _available;
    private IUpdateCandidate? _otherChannel;
    private string? _otherChannelName;
    private IUpdateCandidate? _staged;

    /// <inheritdoc />
    public string? InstalledChannel => source.InstalledChannel;

    /// <inheritdoc />
    public bool IsFollowingBeta => string.Equals(FollowedChannel, BetaChannel, StringComparison.OrdinalIgnoreCase);

    /// <summary>The channel checks follow; <c>null</c> for a copy that is not installed and has no override.</summary>
    private string? FollowedChannel => settings.Current.UpdateChannelOverride ?? InstalledChannel;

    /// <inheritdoc />
    public UpdateCheckResult? LastResult
    {
        get { lock (_gate) { return _last; } }
    }

    /// <inheritdoc />
    public bool UpdatePendingOnExit
    {
        get { lock (_gate) { return _staged is not null; } }
    }

    /// <inheritdoc />
    public event EventHandler? Changed;

    /// <inheritdoc />
    public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            if (_staged is not null && _last is not null)
            {
                return _last;
            }
        }
        var followed = FollowedChannel;
        IUpdateCandidate? found;
        try
        {
            // The feed is opened on the override only where it differs from the installed channel.
            var feed = source.Open(string.Equals(followed, InstalledChannel, StringComparison.OrdinalIgnoreCase) ? null : followed);
            // A copy that is not installed (a developer build) has no feed to read.
            if (!feed.IsInstalled)
            {
                return Publish(new UpdateCheckResult(UpdateState.NotInstalled));
            }
            found = await feed.CheckAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return Publish(new UpdateCheckResult(UpdateState.Failed));
        }
        if (found is not null)
        {
            return Publish(new UpdateCheckResult(UpdateState.Available, found.Version), available: found);
        }

        // Only an up-to-date channel looks at the other one.
        if (followed is null)
        {
            return Publish(new UpdateCheckResult(UpdateState.UpToDate));
        }
        var otherIsBeta = !string.Equals(followed, BetaChannel, StringComparison.OrdinalIgnoreCase);
        var otherName = otherIsBeta ? BetaChannel : StableChannel;
        IUpdateCandidate? other;
        try
        {
            other = await source.Open(otherName).CheckAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The other channel is only an offer; failing to read it leaves the result up to date.
            other = null;
        }
        return Publish(
            new UpdateCheckResult(UpdateState.UpToDate,
                OtherChannel: other is null ? null : new OtherChannelUpdate(other.Version, otherIsBeta)),
            otherChannel: other,
            otherChannelName: otherName);
    }

    /// <inheritdoc />
    public Task<UpdateCheckResult> DownloadAndStageAsync(CancellationToken cancellationToken = default) =>
        StageAsync(switching: false, cancellationToken);

    /// <inheritdoc />
    public Task<UpdateCheckResult> SwitchToOtherChannelAndStageAsync(CancellationToken cancellationToken = default) =>
        StageAsync(switching: true, cancellationToken);

    /// <inheritdoc />
    public void ApplyStagedOnExit(bool launchApplied)
    {
        IUpdateCandidate? staged;
        lock (_gate)
        {
            // Handed over once: a second call finds nothing staged.
            staged = _staged;
            _staged = null;
        }
        staged?.WaitExitThenApply(launchApplied);
    }

    /// <summary>
    /// Downloads the candidate the last check kept (the other channel's when switching) and stages
    /// it. With a release already staged, or no candidate, the last result is returned as it is; a
    /// failed download returns <see cref="UpdateState.Failed"/> and keeps the last result, so the
    /// same candidate can be fetched again. A staged switch makes the other channel the one followed.
    /// </summary>
    private async Task<UpdateCheckResult> StageAsync(bool switching, CancellationToken cancellationToken)
    {
        IUpdateCandidate? candidate;
        string? switchTo;
        UpdateCheckResult? last;
        lock (_gate)
        {
            candidate = _staged is not null ? null : switching ? _otherChannel : _available;
            switchTo = switching ? _otherChannelName : null;
            last = _last;
        }
        if (candidate is null)
        {
            return last ?? new UpdateCheckResult(UpdateState.UpToDate);
        }
        try
        {
            await candidate.DownloadAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return new UpdateCheckResult(UpdateState.Failed, candidate.Version);
        }
        if (switchTo is not null)
        {
            settings.Update(s => s with { UpdateChannelOverride = switchTo });
        }
        UpdateCheckResult staged;
        lock (_gate)
        {
            _staged = candidate;
            _available = null;
            _otherChannel = null;
            _last = staged = new UpdateCheckResult(UpdateState.Staged, candidate.Version);
        }
        Changed?.Invoke(this, EventArgs.Empty);
        return staged;
    }

    /// <summary>Keeps a check's outcome and its candidates, unless a release was staged meanwhile.</summary>
    private UpdateCheckResult Publish(
        UpdateCheckResult result, IUpdateCandidate? available = null,
        IUpdateCandidate? otherChannel = null, string? otherChannelName = null)
    {
        lock (_gate)
        {
            if (_staged is not null && _last is not null)
            {
                return _last;
            }
            _last = result;
            _available = available;
            _otherChannel = otherChannel;
            _otherChannelName = otherChannelName;
        }
        Changed?.Invoke(this, EventArgs.Empty);
        return result;
    }
}
