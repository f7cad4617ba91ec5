using System.Collections.Concurrent;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Import;

/// <summary>
/// Keeps library assets' extracted files usable: when an asset's extraction is gone, its stored
/// archive is extracted again beside the old place, checked against the asset's integrity
/// baseline, and moved into place. Callers pin an asset while they work with its files.
/// </summary>
public sealed class ExtractionCacheService(IAssetRepository assets, IArchiveExtractor extractor, ExtractionGate gate) : IExtractionCache
{
    private readonly ConcurrentDictionary<Guid, int> _pins = new();

    /// <inheritdoc />
    public async Task<EnsureExtractedResult> EnsureExtractedAsync(Guid assetId, CancellationToken cancellationToken = default)
    {
        if (assets.Find(assetId) is not { } asset)
        {
            return new(EnsureExtractedOutcome.AssetGone);
        }

        if (asset.ExtractedPath is not { Length: > 0 } target || Directory.Exists(target))
        {
            return new(EnsureExtractedOutcome.Present);
        }

        if (asset.ArchivePath is not { Length: > 0 } archive || !File.Exists(archive))
        {
            return new(EnsureExtractedOutcome.ArchiveMissing);
        }

        using (await gate.EnterAsync(cancellationToken).ConfigureAwait(false))
        {
            // Another caller may have rebuilt it while this one waited.
            if (Directory.Exists(target))
            {
                return new(EnsureExtractedOutcome.Present);
            }

            var staging = target + ".rebuild";
            if (await extractor.ExtractAsync(archive, staging, cancellationToken: cancellationToken).ConfigureAwait(false) != ExtractionOutcome.Success)
            {
                return new(EnsureExtractedOutcome.ArchiveCorrupt, ArchiveDiagnosis.FailureCode(archive, new InvalidDataException("the archive did not extract")));
            }

            if (!MatchesBaseline(asset, staging))
            {
                Directory.Delete(staging, recursive: true);
                return new(EnsureExtractedOutcome.ArchiveCorrupt, "baseline-mismatch");
            }

            try
            {
                Directory.Move(staging, target);
                return new(EnsureExtractedOutcome.Rebuilt);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                return new(EnsureExtractedOutcome.RebuildBlocked, error is UnauthorizedAccessException ? "access-denied" : "in-use");
            }
        }
    }

    /// <inheritdoc />
    public IDisposable Pin(Guid assetId)
    {
        _pins.AddOrUpdate(assetId, 1, (_, count) => count + 1);
        return new Unpin(this, assetId);
    }

    /// <summary>True while some caller holds a pin on the asset.</summary>
    public bool IsPinned(Guid assetId) => _pins.TryGetValue(assetId, out var count) && count > 0;

    /// <summary>Every file the baseline records is there with its length and hash; an asset
    /// without a baseline has nothing to be checked against.</summary>
    private static bool MatchesBaseline(Domain.Asset asset, string folder)
    {
        if (asset.Integrity?.Files is not { Count: > 0 } recorded)
        {
            return true;
        }

        var found = IntegrityBaseline.Capture(folder).Files.ToDictionary(f => f.Path, StringComparer.Ordinal);
        return recorded.All(r => found.TryGetValue(r.Path, out var f) && f.Length == r.Length && f.Sha256 == r.Sha256);
    }

    private sealed class Unpin(ExtractionCacheService cache, Guid assetId) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                cache._pins.AddOrUpdate(assetId, 0, (_, count) => Math.Max(0, count - 1));
            }
        }
    }
}
