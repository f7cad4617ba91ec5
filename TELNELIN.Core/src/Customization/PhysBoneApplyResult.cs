namespace TELNELIN.Core.Customization;

/// <summary>
/// Result of applying PhysBone selections in one scene edit
/// (<see cref="ICustomizationService.ApplyPhysBonesAsync"/>): the components the bridge added,
/// and the asset PhysBones it disabled or turned back on.
/// </summary>
public sealed record PhysBoneApplyResult(
    int Applied,
    int DisabledAssetBones,
    int ReenabledAssetBones);
