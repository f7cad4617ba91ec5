namespace TELNELIN.Core.Domain;

/// <summary>
/// The metadata of a texture file kept in the texture library.
/// </summary>
public sealed class LibraryTexture : IFormatStamped
{
    /// <see cref="IFormatStamped"/>.CurrentFormat — see its XML comment.
    int IFormatStamped.CurrentFormat => 1;

    /// <summary>
    /// Identifies the texture.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// The format the record was written in, set against IFormatStamped.CurrentFormat.
    /// </summary>
    public int Format { get; set; }

    /// <summary>
    /// The file's name.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// The name shown to users; null becomes empty.
    /// </summary>
    public string DisplayName
    {
        get;
        set => field = value ?? string.Empty;
    } = string.Empty;

    /// <summary>
    /// The file's size in bytes.
    /// </summary>
    public long ByteSize { get; set; }

    /// <summary>
    /// Pixel dimensions of the image.
    /// </summary>
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Where the image came from.
    /// </summary>
    public string SourceHint
    {
        get;
        set => field = value ?? string.Empty;
    } = string.Empty;

    /// <summary>
    /// The file's SHA-256 hash.
    /// </summary>
    public string Sha256 { get; set; } = string.Empty;

    /// <summary>
    /// Set in UTC when the record is first made.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}
