namespace TELNELIN.Core.Bridge;

/// <summary>
/// One material override for a renderer slot. <paramref name="Colors"/>/<paramref name="Floats"/>/<paramref name="Textures"/>/<paramref name="Vectors"/>/<paramref name="TextureST"/> write
/// shader properties, <paramref name="Keywords"/>/<paramref name="KeywordsOff"/> turn shader keywords on or off,
/// <paramref name="Shader"/> swaps the shader, <paramref name="RenderQueue"/> sets the render queue and <paramref name="SwapPath"/> names a material to swap in.
/// </summary>
public sealed record BridgeMaterialOverrideSpec(
    string RendererPath,
    int Slot,
    string OriginalPath,
    IReadOnlyDictionary<string, string>? Colors = null,
    IReadOnlyDictionary<string, double>? Floats = null,
    IReadOnlyDictionary<string, string>? Textures = null,
    IReadOnlyList<string>? Keywords = null,
    string? Shader = null,
    IReadOnlyDictionary<string, IReadOnlyList<double>>? Vectors = null,
    IReadOnlyDictionary<string, IReadOnlyList<double>>? TextureST = null,
    IReadOnlyList<string>? KeywordsOff = null,
    int? RenderQueue = null,
    string? SwapPath = null);

/// <summary>Result of syncing material overrides: how many were applied and restored, how many material copies were deleted, the copies folder, the restores that failed and the properties that were skipped.</summary>
public sealed record BridgeSyncMaterialsResult(
    int Applied, int Restored, int DeletedCopies, string CopiesFolder, IReadOnlyList<string> RestoreFailures,
    IReadOnlyList<string>? SkippedProps = null);

/// <summary>Result of a material preview: how many properties were applied and which were skipped.</summary>
public sealed record BridgeMaterialPreviewResult(int Applied, IReadOnlyList<string>? SkippedProps = null);

/// <summary>One bone chain on the loaded avatar, with its joint count, depth, chain count and physics-bone state.</summary>
public sealed record BridgeBoneChain(
    string Path, string Name, int Joints, int Depth, int Chains, bool HasAssetPhysBone, bool AssetDisabledByTelnelin, bool HasTelnelinPreset);
