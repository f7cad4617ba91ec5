using TELNELIN.Core.Bridge;

namespace TELNELIN.App.Controls;

/// <summary>
/// What the viewport host draws from and steers: the shared frame reader of the editor's stream, and
/// the camera and resolution requests its pointer, wheel and size changes turn into.
/// </summary>
public interface IViewportFrameSource
{
    /// <summary>The open frame reader, or null while no stream runs.</summary>
    ViewportFrameReader? Reader { get; }

    /// <summary>Asks the editor to render at the panel's pixel size.</summary>
    void RequestResolution(int pixelWidth, int pixelHeight);

    /// <summary>Reports the frame rate the host actually presented.</summary>
    void ReportPresentedFps(double fps);

    /// <summary>Orbits the camera by these angles.</summary>
    void AddOrbit(double yawDegrees, double pitchDegrees);

    /// <summary>Zooms the camera by this factor.</summary>
    void AddZoom(double factor);

    /// <summary>Pans the camera by these fractions of the panel.</summary>
    void AddPan(double panX, double panY);
}
