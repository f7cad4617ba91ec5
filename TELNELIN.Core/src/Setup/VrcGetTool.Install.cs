using System.Security.Cryptography;

namespace TELNELIN.Core.Setup;

public sealed partial class VrcGetTool
{
    /// <summary>
    /// Downloads vrc-get into the tools folder when <see cref="Resolve"/> finds none. The download
    /// is retried on network failures, given up when it stalls, and checked against the pinned
    /// hash when there is one; it is written under a staging name and moved into place whole.
    /// </summary>
    public async Task EnsureInstalledAsync(CancellationToken cancellationToken = default)
    {
        if (Resolve() is not null)
            return;

        var url = _versions.VrcGet.WindowsX64Url;
        var bytes = await _retry.DownloadAsync("vrcGetDownload",
            ct => _retry.WithStallGuardAsync((guarded, touch) => DownloadOnceAsync(_httpClient, url, touch, guarded), ct),
            cancellationToken).ConfigureAwait(false);

        if (_versions.VrcGet.Sha256 is { Length: > 0 } pinned
            && !string.Equals(Convert.ToHexString(SHA256.HashData(bytes)), pinned, StringComparison.OrdinalIgnoreCase))
        {
            throw new SetupStepException(SetupStepReason.VrcGetHashMismatch, $"the vrc-get download from {url} does not have the pinned hash");
        }

        var staging = VendoredPath + TransientFiles.StagingSuffixes[1];
        await File.WriteAllBytesAsync(staging, bytes, cancellationToken).ConfigureAwait(false);
        await _retry.RetryWhileHeldAsync("vrcGetInstall", VendoredPath, () => File.Move(staging, VendoredPath, overwrite: true), cancellationToken)
            .ConfigureAwait(false);
    }
}
