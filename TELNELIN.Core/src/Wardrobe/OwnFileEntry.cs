namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// One file or folder an outfit asset owns in the project.
/// </summary>
public sealed record OwnFileEntry(
    string AssetGuid,
    string ProjectPath,
    bool IsFolder);
