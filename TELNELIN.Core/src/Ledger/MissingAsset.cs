namespace TELNELIN.Core.Ledger;

/// <summary>An asset whose payload is no longer on disk — found by the same check rollback and doctor ride.</summary>
public sealed record MissingAssetReference(Guid AssetId, string Name, MissingAssetReason Reason);

/// <summary>An asset together with whether its payload is on disk.</summary>
public sealed record AssetStatus(Domain.Asset Asset, AssetPresence Presence);
