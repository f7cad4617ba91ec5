namespace TELNELIN.Core.Domain;

/// <summary>
/// A piece's shape: its prefab path and the paths of its renderers.
/// </summary>
public sealed class TakenOffPieceShape
{
    /// <summary>
    /// Restoring accepts this shape only when the prefab path matches.
    /// </summary>
    public string PrefabPath { get; set; } = string.Empty;

    public IList<string> RendererPaths { get; set; } = new List<string>();
}
