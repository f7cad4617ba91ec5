namespace TELNELIN.Core.Storage;

/// <summary>One process holding a directory move up. Kind is closed rather than
/// string-typed, because UI icon logic should not compare strings.</summary>
public sealed record LockHolder(
    int ProcessId,
    string Name,
    LockHolderKind Kind,
    bool Confirmed,
    DateTimeOffset? StartedAt = null);
