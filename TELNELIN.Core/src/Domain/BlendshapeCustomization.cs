/*
 * Records one blendshape weight edit on a renderer, found by renderer path and shape name. The
 * weight before the edit is kept in OriginalWeight beside the new Weight.
 */
namespace TELNELIN.Core.Domain;

public sealed class BlendshapeCustomization
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string RendererPath { get; set; } = string.Empty;
    public string RendererName { get; set; } = string.Empty;
    public string ShapeName { get; set; } = string.Empty;
    public double Weight { get; set; }
    public double OriginalWeight { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}
