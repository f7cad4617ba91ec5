namespace TELNELIN.Core.Wardrobe;

/// <summary>The disk identity of one archive entry as the import guard observed it.</summary>
public sealed record ImportGuardEntry(
    string AssetGuid,
    string? ProjectPath,
    bool IsFolder,
    ImportEntryVerdict Verdict,
    string? Blocker = null);
