using System.Collections.Concurrent;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>Carries the snapshot of an item observed by the runner.</summary>
public sealed class ImportItemEventArgs : EventArgs
{
    public ImportItemEventArgs(ImportItem item) => Item = item;

    public ImportItem Item { get; }
}

/// <summary>
/// Raised once a mesh asset and a material asset have been paired, carrying only the two asset ids.
/// </summary>
public sealed class CompanionPairedEventArgs : EventArgs
{
    public CompanionPairedEventArgs(Guid meshAssetId, Guid materialAssetId)
    {
        MeshAssetId = meshAssetId;
        MaterialAssetId = materialAssetId;
    }

    public Guid MeshAssetId { get; }

    public Guid MaterialAssetId { get; }
}

/// <summary>
/// Reports a change of activity for one import item, keyed by the item id so handlers can find the
/// row to update.
/// </summary>
public sealed class ImportItemActivityEventArgs : EventArgs
{
    public ImportItemActivityEventArgs(Guid itemId, ImportActivity activity)
    {
        ItemId = itemId;
        Activity = activity;
    }

    public Guid ItemId { get; }

    public ImportActivity Activity { get; }
}

/// <summary>
/// Byte progress of a (possibly multi-stage) download. <see cref="TotalBytes"/> is the
/// total the downloader already knows (a sterilize redirect target's remote length) or
/// null when unknown; <see cref="Fraction"/> folds both into one 0..1 value for a bar.
/// </summary>
public readonly record struct DownloadProgress(long BytesReceived, long? TotalBytes)
{
    /// <summary>
    /// Fraction is null when the total is unknown or zero, so a bar can show indeterminate progress
    /// instead of dividing by zero. The clamp keeps an overrun at 1, so 150 bytes of a 100-byte
    /// total still reads as full.
    /// </summary>
    public double? Fraction => TotalBytes is { } total and > 0
        ? Math.Clamp(BytesReceived / (double)total, 0, 1)
        : null;
}

/// <summary>
/// Carries one byte-progress tick for an item's download. Throttled by the
/// coordinator to whole-percent steps, so handlers need no throttling of their own.
/// </summary>
public sealed class ImportItemDownloadProgressEventArgs : EventArgs
{
    public ImportItemDownloadProgressEventArgs(Guid itemId, DownloadProgress progress)
    {
        ItemId = itemId;
        Progress = progress;
    }

    public Guid ItemId { get; }

    public DownloadProgress Progress { get; }
}

/// <summary>
/// Settled outcome of asset detection. A null category or target base leaves that choice
/// unresolved, and NotAnAsset marks an item that should not become an asset.
/// </summary>
public sealed record DetectionResolution
{
    public AssetCategory? Category { get; init; }

    public string? TargetBase { get; init; }

    public bool DetectedBases { get; init; }

    public string? MainPrefabPath { get; init; }

    public bool NotAnAsset { get; init; }

    public string? NewBaseName { get; init; }

    public bool KeepMaterialPackages { get; init; }

    public bool Sample { get; init; }
}

/// <summary>
/// What came out of re-running detection on an already-made asset. <see cref="Status"/>
/// reflects persistence and takes precedence over the verdict of <see cref="Verdict"/>.
/// </summary>
public sealed record RedetectOutcome(
    RedetectStatus Status,
    DetectionResult Verdict,
    AssetCategory PreviousCategory,
    string? PreviousTargetBase);

/// <summary>
/// An existing package archive reused as a finished import's download payload — either
/// one the item already had on disk or a byte-identical one already stored in the
/// library as a part of another asset. Recorded on the item so the retry flow and its
/// prompt share one decision.
/// </summary>
public sealed record PayloadReuse
{
    /// <summary>Archive the new package's part file will link to once retagged.</summary>
    public required string ManagedArchivePath { get; init; }

    /// <summary>
    /// The archive's extracted directory the new asset merges its files into, when the
    /// archive was extracted here — null when its contents are already scanned under
    /// another asset and the merge carries no files.
    /// </summary>
    public string? ExtractedPath { get; init; }
}
