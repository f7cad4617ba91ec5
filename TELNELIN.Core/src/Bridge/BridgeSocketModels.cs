/*
 * Immutable records for the bridge's sockets: a full socket spec, a partial override addressed by
 * path, and the counts and lists that a socket sync returns.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeSocketSpec(
    System.Guid Id,
    string Name,
    string BonePath,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    bool Deformation,
    BridgeSocketMode Mode,
    bool LegacyCompatible,
    bool MenuToggle,
    string MenuName,
    bool IncludeInAuto,
    string? IconPath = null);

/// <summary>
/// Every field except Path is nullable and defaults to null, so a caller sets only the fields it
/// names.
/// </summary>
public sealed record BridgeSocketOverrideSpec(
    string Path,
    bool? Removed = null,
    bool? Deformation = null,
    BridgeSocketMode? Mode = null,
    bool? LegacyCompatible = null,
    bool? MenuToggle = null,
    string? MenuName = null,
    bool? IncludeInAuto = null,
    string? IconPath = null);

/// <summary>
/// Five counters sit beside three lists of sockets, stale entries and missing icons.
/// </summary>
public sealed record BridgeSyncSocketsResult(
    int Applied,
    int Created,
    int Renamed,
    int Moved,
    int Removed,
    IReadOnlyList<BridgeSocketPath> Sockets,
    IReadOnlyList<BridgeStaleSocket> Stale,
    IReadOnlyList<BridgeMissingIcon> MissingIcons);

/// <summary>
/// Pairs a socket's Guid with its path.
/// </summary>
public sealed record BridgeSocketPath(System.Guid Id, string Path);
