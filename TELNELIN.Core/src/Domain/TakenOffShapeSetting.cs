namespace TELNELIN.Core.Domain;

/// <summary>
/// A blend shape weight of a removed piece, kept so it can be restored.
/// </summary>
public sealed class TakenOffShapeSetting
{
    /// <summary>
    /// One blend shape weight, found by the renderer and shape names under the instance.
    /// </summary>
    public Guid AssetId { get; set; }
    public string BaseKey { get; set; } = string.Empty;
    public string InstanceName { get; set; } = string.Empty;
    public string RendererPath { get; set; } = string.Empty;
    public string RendererName { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;
    public string ShapeName { get; set; } = string.Empty;
    /// <summary>
    /// No default is set here, so a new record starts at 0, unlike the weights of 1 elsewhere.
    /// </summary>
    public double Weight { get; set; }
}
