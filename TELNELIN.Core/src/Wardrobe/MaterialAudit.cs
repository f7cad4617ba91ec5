using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Result of a (renderer-materials enumeration + classification) audit pass.
/// Empty issue lists => "everything in the bridge state resolves".
/// MissingMaterials lists materials known to belong to the outfit but not yet loaded.
/// </summary>
public sealed record MaterialAuditResult(
    int SlotsChecked,
    IReadOnlyList<MaterialAuditIssue> BrokenSlots,
    IReadOnlyList<MaterialAuditIssue> EmptySlots,
    IReadOnlyList<MissingMaterialFinding> MissingMaterials)
{
    /// <summary>
    /// Only broken slots decide this; empty slots and missing materials can be listed while the
    /// result still reports true.
    /// </summary>
    public bool Clean => BrokenSlots.Count == 0;

    /// <summary>
    /// Number of stored materials whose load order was upgraded during the audit.
    /// </summary>
    public int LegacyMaterialsUpgraded { get; init; }
}

/// <summary>
/// Pure-logic audit: walks a list of renderer-material records and classifies each
/// slot as Resolved, Broken (missing/replaced shader), or Empty (no material at all).
/// No MonoBehaviour, no file I/O — fully unit-testable.
/// </summary>
public static class MaterialAudit
{
    /// <summary>
    /// True for shaders that should never be considered "correctly resolved":
    /// missing/empty shader names and Unity's InternalErrorShader (the magenta error
    /// material). The check is a case-insensitive substring match.
    /// </summary>
    public static bool IsBrokenShader(string? shaderName)
        => string.IsNullOrWhiteSpace(shaderName) ||
           shaderName!.Contains("InternalErrorShader", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Classifies a snapshot of renderer materials. Slots with a material count toward
    /// <see cref="MaterialAuditResult.SlotsChecked"/>; Empty/Broken go into their
    /// respective lists. No Unity calls, no TELNELIN state.
    /// </summary>
    public static MaterialAuditResult Run(IReadOnlyList<BridgeRendererMaterials> renderers)
    {
        ArgumentNullException.ThrowIfNull(renderers);

        var broken = new List<MaterialAuditIssue>();
        var empty = new List<MaterialAuditIssue>();
        int checked_ = 0;

        // With no renderers, or renderers with no slots, the result is zero checked, all lists are
        // empty, and the result counts as passing.
        foreach (BridgeRendererMaterials renderer in renderers)
        {
            foreach (BridgeMaterialSlot slot in renderer.Slots)
            {
                // Empty: bridge reports null MaterialName — no material assigned at this slot.
                if (slot.MaterialName is null)
                {
                    // An empty slot has no shader, so it records an empty string and skips
                    // counting and the broken-shader check.
                    empty.Add(new MaterialAuditIssue(renderer.Path, renderer.Name, slot.Slot, null, string.Empty));
                    continue;
                }

                // Only slots holding a material are counted, so SlotsChecked is the total number
                // of slots minus the empty ones.
                checked_++;
                // A null, blank or whitespace shader name counts as broken here, as does any name
                // containing the error shader's name.
                if (IsBrokenShader(slot.ShaderName))
                {
                    broken.Add(new MaterialAuditIssue(
                        renderer.Path, renderer.Name, slot.Slot,
                        slot.MaterialName, slot.ShaderName));
                }
            }
        }

        // This pass never fills MissingMaterials and leaves LegacyMaterialsUpgraded at its default
        // of zero.
        return new MaterialAuditResult(
            SlotsChecked: checked_,
            BrokenSlots: broken,
            EmptySlots: empty,
            MissingMaterials: System.Array.Empty<MissingMaterialFinding>());
    }
}
