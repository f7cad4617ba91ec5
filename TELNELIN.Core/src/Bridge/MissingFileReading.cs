namespace TELNELIN.Core.Bridge;

/// <summary>
/// What one missing file came to.
///
/// There is a verdict per reference, and <see cref="MissingFilesPlace"/> rolls
/// them up over the list.
/// </summary>
public sealed record MissingFileReading(
    MissingFileVerdict Verdict,
    MissingFileItem? Item = null,
    string? KeptFolder = null)
{
    /// <summary>
    /// One shared instance serves every reading that could not be placed; records compare by value,
    /// so sharing is harmless.
    /// </summary>
    public static MissingFileReading Unknown { get; } = new(MissingFileVerdict.Unknown);
}
