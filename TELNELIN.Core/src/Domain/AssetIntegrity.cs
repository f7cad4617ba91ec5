namespace TELNELIN.Core.Domain;

/// <summary>Identity of an asset's files: every file's length and digest, plus the owned archive's.</summary>
public sealed class AssetIntegrity
{
    /// <summary>
    /// UTC at construction.
    /// </summary>
    public DateTimeOffset CapturedAt { get; set; } = DateTimeOffset.UtcNow;
    public long TotalBytes { get; set; }
    /// <summary>
    /// Null when no archive length was recorded; ArchiveSha256 is likewise optional.
    /// </summary>
    public long? ArchiveLength { get; set; }
    public string? ArchiveSha256 { get; set; }
    public IList<AssetFileRecord> Files { get; set; } = new List<AssetFileRecord>();
}

public sealed class AssetFileRecord
{
    /// <summary>Relative to the asset's folder, forward slashes.</summary>
    public string Path { get; set; } = string.Empty;
    /// <summary>
    /// Length in bytes of the single file at Path.
    /// </summary>
    public long Length { get; set; }
    /// <summary>SHA-256 as lowercase hex.</summary>
    public string Sha256 { get; set; } = string.Empty;
}

/// <summary>A record of a removed asset, kept as proof the Guid was issued.</summary>
public sealed class AssetTombstone
{
    /// <summary>
    /// Defaults to Guid.Empty and must be assigned to record a real asset.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTimeOffset DeletedAt { get; set; } = DateTimeOffset.UtcNow;
}
