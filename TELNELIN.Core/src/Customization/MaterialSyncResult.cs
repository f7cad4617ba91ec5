using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Result of syncing the material editor's per-shader property values onto the live
/// avatar at the current frame. <c>Restored</c> counts tracked renderer slots whose
/// shader is not a supported target on the current body — the sync returns those to
/// their tracked original material.
/// </summary>
public sealed record MaterialSyncResult(
    int Applied,
    int Restored,
    IReadOnlyList<string> PrunedEntries,
    IReadOnlyList<string> RestoreFailures,
    bool HueLockSafetyStale = false);
