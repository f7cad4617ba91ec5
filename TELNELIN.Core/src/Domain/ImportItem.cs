/*
 * Records one archive in the import queue: where it came from and where it was extracted, its
 * status and any failure, its detection result, and the matched store page alongside alternative
 * candidate pages. Format holds the stamp stored with the item, and the explicit interface member
 * states the current one.
 */
namespace TELNELIN.Core.Domain;

/// <summary>
/// One archive in the import queue, with its detection result and store-page match.
/// </summary>
public sealed class ImportItem : IFormatStamped {
    public Guid Id { get; set; } = Guid.NewGuid();
    public int Format { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ArchivePath { get; set; }
    public string SourcePath { get; set; }
    public bool ManagedArchive { get; set; }
    public bool PasswordProtectedArchive { get; set; }
    public long SizeBytes { get; set; }
    public ImportSource Source { get; set; }
    public string ProjectBase { get; set; }
    public ImportStatus Status { get; set; }
    public string FailureReason { get; set; }
    public string FailureFormat { get; set; }
    public string ExtractedPath { get; set; }
    public DetectionResult Detection { get; set; }
    public MetadataConfidence MetadataConfidence { get; set; }
    public StorePageMetadata Page { get; set; }
    public List<StorePageMetadata> CandidatePages { get; set; } = new List<StorePageMetadata>();
    public string ThumbnailPath { get; set; }
    public bool IsPossibleDuplicate { get; set; }
    public Guid? AssetId { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// The current format is 1, while Format carries whatever value was stored with the item.
    /// </summary>
    int IFormatStamped.CurrentFormat => 1;
}
