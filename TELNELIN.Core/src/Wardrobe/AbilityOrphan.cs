using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

public sealed partial record AbilityOrphan
{
    /// <summary>
    /// Whether stripping the dead references would leave the toggle naming nothing: no live
    /// outfit, piece, hue path or blendshape. Such a toggle is removed rather than stripped.
    /// </summary>
    public bool NothingLeft =>
        Toggle.TargetAssetIds.All(DeadAssetIds.Contains)
        && Toggle.PieceTargets.All(DeadPieces.Contains)
        && Toggle.HueRendererPaths.All(p => DeadHuePaths.Contains(p, StringComparer.Ordinal))
        && Toggle.Blendshapes.Count == 0;
}
