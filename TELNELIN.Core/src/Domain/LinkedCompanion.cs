/*
 * Mutable data holder for one linked asset; ProbeAsset and Signal may be null, and PackagePath
 * defaults to empty.
 */
namespace TELNELIN.Core.Domain;

/// <summary>One linked source asset.</summary>
public sealed class LinkedCompanion
{
    public Guid AssetId { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    public string? ProbeAsset { get; set; }
    public string? Signal { get; set; }
    public bool SuppliesModels { get; set; }
}
