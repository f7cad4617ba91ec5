namespace TELNELIN.Core.Domain;

/// <summary>An optional clothing piece that a toggle also shows or hides. OutfitAssetId names the library outfit to look the piece up in; Path is the prefab-relative path within that outfit; DisplayName is a snapshot of the piece's name.</summary>
public sealed class AbilityPieceTarget
{
    /// <summary>
    /// Nullable, so a target can carry a Path with no outfit named.
    /// </summary>
    public Guid? OutfitAssetId { get; set; }
    /// <summary>
    /// Path and DisplayName default to empty, never null.
    /// </summary>
    public string Path { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
