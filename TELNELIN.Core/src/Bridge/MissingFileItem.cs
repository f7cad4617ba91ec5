namespace TELNELIN.Core.Bridge;

/// <summary>
/// The item a missing file was matched to.
/// </summary>
public sealed record MissingFileItem(Guid AssetId, string Name, bool Wearable)
{
}
