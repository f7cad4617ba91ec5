namespace TELNELIN.Core.Customization;

public sealed partial record MaterialPresetPlan
{
    /// <summary>How many values the plan writes: every float, colour, vector, tiling and HDR
    /// intensity, and the rendering mode when there is one.</summary>
    public int Count =>
        Floats.Count + Colors.Count + Vectors.Count + TextureTilings.Count + HdrIntensities.Count
        + (LilRenderingMode is null ? 0 : 1);
}
