namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// An import that has begun reshaping the project but has not yet been recorded by a commit.
///
/// Persisted BEFORE the first file is touched, and removed only after a commit -- so a
/// crash, power loss, or reboot between those two points leaves a marker behind, and the
/// next launch can recognise it and put the project back. Persisting it after the work
/// (as the import used to) covered every kind of failure *except* the kind we most need
/// to recover from: the machine going down.
///
/// Deliberately knows nothing about where the uploaded assets live beyond the entry paths
/// it remembers -- reverting reuses the uninstaller, which owns that knowledge.
/// </summary>
public sealed record PendingImport(
    Guid ProjectId,
    string PackagePath,
    IReadOnlyList<string> Entries,
    DateTimeOffset StartedAt,
    // The asset being reinstalled, so leaving it on boot can finish feeding the prefab to the
    // avatar detector -- which is what an install that finishes does, and what demoting
    // presence to a preference was waiting to lose.
    Guid? AssetId = null);
