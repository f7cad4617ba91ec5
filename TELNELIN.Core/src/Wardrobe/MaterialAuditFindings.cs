namespace TELNELIN.Core.Wardrobe;

/// <param name="RendererPath">Hierarchy path as TELNELIN writes into TelnelinWardrobeBase.prefab.</param>
/// <param name="RendererName">Last path segment, for display or log text.</param>
/// <param name="Slot">Zero-based material slot index.</param>
/// <param name="MaterialName">Exact material name, including any trailing spaces; null for an empty slot.</param>
/// <param name="ShaderName">Exact shader name, when one was recorded.</param>
public sealed record MaterialAuditIssue(
    string RendererPath,
    string RendererName,
    int Slot,
    string? MaterialName,
    string? ShaderName);

/// <summary>
/// One outfit instance whose material slots are empty, together with the package that should have
/// brought those materials.
/// </summary>
/// <param name="AssetId">The asset the instance comes from.</param>
/// <param name="AssetName">The asset's name, for display.</param>
/// <param name="InstanceName">The instance's name in the scene.</param>
/// <param name="EmptySlots">How many material slots are empty.</param>
/// <param name="Evidence">Which kind of evidence the finding rests on.</param>
/// <param name="MissingPackageName">The package that should have supplied the materials.</param>
public sealed record MissingMaterialFinding(
    Guid AssetId,
    string AssetName,
    string InstanceName,
    int EmptySlots,
    MissingMaterialEvidence Evidence,
    string MissingPackageName);

