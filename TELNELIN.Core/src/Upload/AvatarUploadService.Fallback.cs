using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

public sealed partial class AvatarUploadService
{
    private sealed partial class DetailsFallbackException
    {
        /// <summary>A details-only upload that must run as a full upload instead.</summary>
        /// <param name="reason">The wire token journaled as the fallback's reason.</param>
        /// <param name="changed">What changed since the last build, when that is the reason.</param>
        public DetailsFallbackException(string reason, IReadOnlyList<string> changed)
            : base("the details-only upload falls back to a full upload: " + reason)
        {
            Reason = reason;
            Changed = changed;
        }
    }
}

public sealed partial class AvatarUploadService
{
    /// <summary>
    /// An attempt left while the editor may still be building: in the background the build is
    /// cancelled and its status polled until it settles, or until the build-progress budget runs
    /// out, and only then is the busy mark released. A caller never waits on this.
    /// </summary>
    private void SettleAbandonedBuildAsync(IDisposable? busy) =>
        SettleAsync(busy).FireAndForget("abandoned upload settle");

    private async Task SettleAsync(IDisposable? busy)
    {
        try
        {
            var deadline = _time.GetUtcNow() + _options.BuildProgressTimeout;
            var cancelled = await TryCancelBuildAsync().ConfigureAwait(false);
            while (cancelled && _time.GetUtcNow() < deadline)
            {
                BridgeBuildStatus status;
                try
                {
                    status = await _bridge.GetBuildStatusAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch (BridgeException)
                {
                    break;
                }

                if (status.State != BridgeBuildState.Running)
                {
                    break;
                }

                await Task.Delay(_options.PollInterval, _time, CancellationToken.None).ConfigureAwait(false);
            }
        }
        finally
        {
            Release(busy);
        }
    }
}
