/*
 * Immutable record grouping one bone chain's root path, category, joint, depth and chain counts,
 * PhysBone status flags, current selection and selectable presets.
 */
using System.Collections.Generic;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

public sealed record BoneChainView(
    string RootPath,
    string Name,
    ChainCategory Category,
    int Joints,
    int Depth,
    int Chains,
    bool HasAssetPhysBone,
    bool AssetDisabledByTelnelin,
    bool HasTelnelinPreset,
    PhysBoneSelection Selection,
    IReadOnlyList<PhysBonePresetDefinition> Presets);
