using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>What the abilities attributed to one menu item do: the objects they toggle and the blendshapes they drive.</summary>
public sealed record AbilityEffectSummary(IReadOnlyList<string> ToggledObjects, IReadOnlyList<BridgeFxBlendshape> Blendshapes);
