using System.Collections.Generic;

namespace TELNELIN.Core.Bridge
{
    /// <summary>One renderer of an avatar with its material slots, each tagged with its shader kind. The avatar's total
    /// material work for encoder rules (texture warnings/ignores, missing-material hints), which reaches the
    /// parameter-driven paths no material wildcard can see.</summary>
    public sealed record BridgeRendererMaterials(string Path, string Name, IReadOnlyList<BridgeMaterialSlot> Slots,
        bool Active = true);
}
