namespace TELNELIN.Core.Bridge;

using System;

/// <summary>
/// A point on the rendered frame in normalized image space: x, y in [0, 1], y measured downward
/// from the top edge — the frame's own coordinate convention (row 0 is the top row, matching
/// ViewportFrameInfo and the P/Invoke frame view). Produced from panel coordinates by
/// ViewportFrameMapping.Map; a value, not a screen pixel, so motion can carry it unchanged.
/// </summary>
public readonly record struct ViewportFramePoint(double X, double Y)
{
    /// <summary>True when the point lies on the frame itself; letterbox points are outside.</summary>
    public bool IsInside => X is >= 0 and <= 1 && Y is >= 0 and <= 1;

    /// <summary>The point clamped onto the frame — motion that left the viewport ends at its edge.</summary>
    public ViewportFramePoint Clamped() => new(Math.Clamp(X, 0, 1), Math.Clamp(Y, 0, 1));
}

/// <summary>
/// The letterbox policy for the viewport texture (ROADMAP 16.3.7 / H2). The panel's image keeps
/// its aspect ratio and fits strictly inside the panel — Uniform, never UniformToFill — so the
/// texture's empty borders are visible. The 2026-07-14 report ("roughly image matches control but
/// it is zoomed and far to bottom-right") was PanelToFrame treating the panel as if it were
/// filled to the control's bounds; this type is that function, written down so the test pins the
/// policy instead of the prose. WPF stretches the image element to the panel's own size, so the
/// element's Actual size stands in for the panel here: the panel IS what sees the picks.
/// </summary>
public sealed record ViewportFrameMapping(int PanelWidth, int PanelHeight, int FrameWidth, int FrameHeight)
{
    /// <summary>A mapping with no frame yet.</summary>
    public static readonly ViewportFrameMapping None = new(1, 1, 0, 0);

    /// <summary>Both dimension pairs present — no mapping (texture unavailable, or layout unmeasured).</summary>
    public bool HasFrame => FrameWidth > 0 && FrameHeight > 0 && PanelWidth > 0 && PanelHeight > 0;

    /// <summary>
    /// The rendered image's rectangle inside its panel as (OffsetX, OffsetY, Width, Height): the
    /// frame scaled by the smaller of the two axis ratios (min of panel/frame, so it falls fully
    /// inside), centered on both axes. The unused panel space is the letterbox by construction.
    /// </summary>
    public (double OffsetX, double OffsetY, double Width, double Height) Letterbox()
    {
        // With no frame, the whole panel is returned and kept at least 1 wide and high, so callers
        // dividing by the size never divide by zero.
        if (!HasFrame)
        {
            return (0, 0, Math.Max(1, PanelWidth), Math.Max(1, PanelHeight));
        }

        // Example: panel 800x600 and frame 1280x720 give factor min(0.625, 0.833) = 0.625, an
        // image of 800x450 placed at offset (0, 75).
        var factor = Math.Min(PanelWidth / (double)FrameWidth, PanelHeight / (double)FrameHeight);
        var width = FrameWidth * factor;
        var height = FrameHeight * factor;
        return ((PanelWidth - width) / 2, (PanelHeight - height) / 2, width, height);
    }

    /// <summary>
    /// The frame point under a panel point, or null when the mapping has no frame yet. Points in
    /// the letterbox or outside the panel map to negative / above-1 coordinates — the
    /// drag-out-of-bounds contract rides on that; callers clamp if they want an edge instead.
    /// </summary>
    public ViewportFramePoint? Map(double panelX, double panelY)
    {
        // Non-finite input is rejected so NaN or infinity never reaches a frame point.
        if (!HasFrame || !double.IsFinite(panelX) || !double.IsFinite(panelY))
        {
            return null;
        }

        var (offsetX, offsetY, width, height) = Letterbox();
        // Continuing the example, panel y 75 maps to 0 and y 40 maps to about -0.078, which lies
        // in the letterbox.
        return new ViewportFramePoint((panelX - offsetX) / width, (panelY - offsetY) / height);
    }

    /// <summary>
    /// Distance between two frame points in native image pixels — the "same spot" measure the
    /// click cycle uses, denominated in the texture the renderer produced rather than in panel
    /// pixels that depend on zoom.
    /// </summary>
    public double PixelDistance(ViewportFramePoint a, ViewportFramePoint b)
    {
        // Normalized differences are scaled back by frame size, so on a 1280x720 frame a 0.005
        // step in x is 6.4 pixels.
        var dx = (a.X - b.X) * FrameWidth;
        var dy = (a.Y - b.Y) * FrameHeight;
        return Math.Sqrt((dx * dx) + (dy * dy));
    }
}
