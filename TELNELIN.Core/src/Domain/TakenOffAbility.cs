namespace TELNELIN.Core.Domain;

/// <summary>
/// A toggle an outfit deleted, kept with its targets — the whole item, pieces, or hues — so it can be restored.
/// </summary>
public sealed class TakenOffAbility
{
    /// <summary>
    /// The asset's id.
    /// </summary>
    public Guid AssetId { get; set; }

    /// <summary>
    /// The deleted toggle's id.
    /// </summary>
    public Guid ToggleId { get; set; }

    /// <summary>
    /// The deleted toggle, if kept.
    /// </summary>
    public AbilityToggle? Deleted { get; set; }

    /// <summary>
    /// The toggle's position at capture.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Whether the whole item is a target.
    /// </summary>
    public bool WholeItem { get; set; }

    /// <summary>
    /// The base folder the targets' paths are catalogued under.
    /// </summary>
    public string BaseKey { get; set; } = string.Empty;

    /// <summary>
    /// The prefab paths the part is known under.
    /// </summary>
    public IList<string> PrefabPaths { get; set; } = new List<string>();

    /// <summary>
    /// The shapes the restore accepts: each a prefab path with its renderers' paths.
    /// </summary>
    public IList<TakenOffPieceShape> Shapes { get; set; } = new List<TakenOffPieceShape>();

    /// <summary>
    /// The instance's hierarchy addresses from the root.
    /// </summary>
    public IList<string> Folders { get; set; } = new List<string>();

    /// <summary>
    /// Piece targets; HasTargets counts them.
    /// </summary>
    public IList<AbilityPieceTarget> Pieces { get; set; } = new List<AbilityPieceTarget>();
    /// <summary>
    /// Hue target paths; HasTargets counts them.
    /// </summary>
    public IList<string> HuePaths { get; set; } = new List<string>();

    /// <returns>
    /// Whether the whole item, or any piece or hue target, was kept.
    /// </returns>
    public bool HasTargets() => WholeItem || Pieces.Count > 0 || HuePaths.Count > 0;
}
