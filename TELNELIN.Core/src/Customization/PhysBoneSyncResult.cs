using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Result of syncing the PhysBone disable selections onto the live armature.
/// <c>PrunedSelections</c> accumulates every reason a selection could not be applied as
/// designed (unsupported authored value, scene restore miss, effector field miss) —
/// those selections are left active so the problem stays visible rather than silently
/// dropping the user's disable request.
/// </summary>
public sealed record PhysBoneSyncResult(
    int Applied,
    int DisabledAssetBones,
    int ReenabledAssetBones,
    IReadOnlyList<string> PrunedSelections);
