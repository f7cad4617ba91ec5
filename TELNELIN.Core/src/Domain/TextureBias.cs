namespace TELNELIN.Core.Domain;

/// <summary>
/// A quality bias for one texture slot of a renderer.
/// </summary>
public sealed class TextureBias
{
    /// <summary>
    /// The renderer's path under the prefab root.
    /// </summary>
    public string RendererPath
    {
        get;
        // Null becomes empty, so readers never need a null check.
        set => field = value ?? string.Empty;
    } = string.Empty;

    /// <summary>
    /// The texture slot.
    /// </summary>
    public int Slot { get; set; }

    /// <summary>
    /// The slot's quality bias; 1 by default.
    /// </summary>
    public double QualityBias { get; set; } = 1.0;
}
