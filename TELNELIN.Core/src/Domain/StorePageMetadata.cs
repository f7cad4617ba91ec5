namespace TELNELIN.Core.Domain;

/// <summary>
/// A store page an imported archive was matched to.
/// </summary>
public sealed class StorePageMetadata {
    public AssetStore Store { get; set; }
    public Uri Url { get; set; }

    /// <summary>Trimmed on assignment; blank text is stored as null.</summary>
    public string Title { get => title; set => title = string.IsNullOrWhiteSpace(value) ? null : value.Trim(); }

    public Uri ThumbnailUrl { get; set; }
    public DateTimeOffset ViewedAt { get; set; }
    public string ProductId { get; set; } = string.Empty;
    private string title;
}
