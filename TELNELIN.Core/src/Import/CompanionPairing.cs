using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// One formed pair: the ready mesh + material assets and the linked companions
/// that ship the counterpart file as a standalone prefab, per companion direction.
/// Pure planning — no disk or index I/O; the caller persists the updates.
/// </summary>
public sealed record CompanionPairResult
{
    public required Guid MeshAssetId { get; init; }
    public required Guid MaterialAssetId { get; init; }
    /// <summary>
    /// Holds the linked companions for each direction, so one pair can update several companion
    /// records at once.
    /// </summary>
    public required IReadOnlyList<LinkedCompanion> Companions { get; init; }
}

/// <summary>
/// A forming half repaired with a resolved model-supply decision: one or more prefab
/// files, bundle-relative paths, none to be found when empty. Pure planning like
/// <see cref="CompanionPairResult"/>; <see cref="Companions"/> holds every
/// direction-sharing needy sibling, not just the needy subject.
/// </summary>
public sealed record ModelSupplyResult
{
    public required Guid NeedyAssetId { get; init; }
    /// <summary>
    /// Paths are relative to the bundle, and an empty list records that no prefab could be found
    /// rather than that none was asked for.
    /// </summary>
    public required IReadOnlyList<string> ResolvedPrefabPaths { get; init; }
    public required IReadOnlyList<LinkedCompanion> Companions { get; init; }
}

/// <summary>
/// Reusable policy that recognizes matching companion items after each import has
/// persisted. Callers bind the result to their package/companion owner and save it:
/// callback handlers must never do filesystem, index, or settings I/O.
/// </summary>
public interface ICompanionPairing
{
    /// <summary>
    /// Returns one result per formed pair, and an empty list when the subject has no matching
    /// counterpart among the candidates. Planning only: the caller persists whatever it returns.
    /// </summary>
    IReadOnlyList<CompanionPairResult> FindPairs(
        PairingItem subject,
        IReadOnlyList<PairingItem> candidates);

    /// <summary>
    /// Needy model suppliers that can supply <paramref name="subject"/>, resolved down
    /// to prefab paths. Default empty so every implementer keeps compiling.
    /// </summary>
    IReadOnlyList<ModelSupplyResult> FindModelSuppliers(
        PairingItem subject,
        IReadOnlyList<PairingItem> candidates)
        => Array.Empty<ModelSupplyResult>();
}
