using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Outcome of syncing the built-in part overrides: how many parts were hidden and restored, the
/// container that holds the overrides, and the stored paths the scene no longer has. HiddenWith
/// and RefusedPaths may be missing from an older bridge, so callers read them as empty.
/// </summary>
public sealed record BridgeSyncBuiltinsResult(
    int Hidden,
    int Restored,
    string Container,
    IReadOnlyList<string> StalePaths,
    int RestApplied = 0,
    IReadOnlyList<BridgeHiddenWith>? HiddenWith = null,
    IReadOnlyList<BridgeRefusedPath>? RefusedPaths = null);
