namespace TELNELIN.Core.Domain;

public static class AssetCategoryExtensions
{
    /// <summary>
    /// Only these four categories count as wearable. Every other category, including any added
    /// later, reports false.
    /// </summary>
    private static readonly HashSet<AssetCategory> Wearables = new() { AssetCategory.Outfit, AssetCategory.Hair, AssetCategory.Accessory, AssetCategory.Plug };
    public static bool IsWearable(this AssetCategory category) => Wearables.Contains(category);
}

/// <summary>
/// A single library item - one avatar or garment, however it's stored on disk.
///
/// How it's stored:
/// - A zip, kept as downloaded when ManagedArchive is set.
/// - A folder already on disk, referenced in place through SourcePath.
/// </summary>
public sealed class Asset : IFormatStamped
{
    public int Format { get; set; }
    /// <summary>
    /// The stamp this type expects is 1. Format itself starts at 0 on a new instance until it is
    /// set.
    /// </summary>
    int IFormatStamped.CurrentFormat => 1;

    /// <summary>
    /// A fresh Guid per construction, replaced whenever a stored Id is assigned.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name
    {
        get;
        // A null assignment is stored as empty, so Name is never null.
        set
        {
            // Normalize a null so callers can use Name without a null-check.
            field = value ?? string.Empty;
        }
    } = string.Empty;

    public AssetCategory Category { get; set; }

    /// <summary>
    /// UTC at construction, not local time.
    /// </summary>
    public DateTimeOffset ImportedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>Where this came from.</summary>
    public AssetStore Store { get; set; }

    /// <summary>The store's product id, verbatim; Store says which host it came from.</summary>
    public string? ProductId { get; set; }

    /// <summary>Web URL to open the entry on its store's site.</summary>
    public Uri? ProductUrl { get; set; }

    /// <summary>
    /// The zip exactly as downloaded, within the library directory - present only when
    /// ManagedArchive is set.
    /// </summary>
    public string? ArchivePath { get; set; }

    /// <summary>
    /// Where the zip was decompressed to, within the library directory.
    /// </summary>
    public string? ExtractedPath { get; set; }

    /// <summary>
    /// Creator's own folder, used in place.
    /// </summary>
    public string? SourcePath { get; set; }

    /// <summary>
    /// Whether ArchivePath is an archive the library manages itself rather than one
    /// it merely references.
    /// </summary>
    public bool ManagedArchive { get; set; }

    /// <summary>
    /// Set when the managed archive is password-protected and no password was found.
    /// </summary>
    public bool PasswordProtectedArchive { get; set; }

    /// <summary>
    /// The base an exported item is meant to fit.
    /// </summary>
    public string? TargetBase { get; set; }

    /// <summary>
    /// Results of running detection over this library item's content.
    /// </summary>
    public DetectionResult? Detection { get; set; }

    /// <summary>
    /// Which piece was last picked from a multi-piece archive.
    /// </summary>
    public PiecePick LastPiecePick { get; set; }

    /// <summary>
    /// Per-library-item custom thumbnail.
    /// </summary>
    public string? ThumbnailPath { get; set; }

    /// <summary>
    /// Sizes and digests of the asset's own files.
    /// </summary>
    public AssetIntegrity? Integrity { get; set; }
}
