namespace TELNELIN.Core.Ledger;

/// <summary>Whether an asset's payload is on disk.</summary>
public enum AssetPresence
{
    Present,
    Missing,
}

/// <summary>The verdict of an asset's integrity check.</summary>
public enum IntegrityStatus
{
    /// <summary>Every recorded file matched.</summary>
    Intact,

    /// <summary>At least one recorded file did not match.</summary>
    Corrupt,

    /// <summary>The asset has no integrity record to check against.</summary>
    NoBaseline,

    /// <summary>The asset's payload is not on disk.</summary>
    PayloadMissing,
}

/// <summary>How one recorded file failed its check.</summary>
public enum IntegrityIssueKind
{
    MissingFile,
    SizeMismatch,
    HashMismatch,
    Unreadable,
}

/// <summary>Why an asset a project names is not usable.</summary>
public enum MissingAssetReason
{
    /// <summary>The asset was deleted from the library.</summary>
    RecordDeleted,

    /// <summary>The asset is listed but its files are gone.</summary>
    FilesMissing,
}
