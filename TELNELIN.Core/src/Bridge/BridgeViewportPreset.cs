namespace TELNELIN.Core.Bridge;

/// <summary>
/// The framing presets of the viewport camera.
/// </summary>
public enum BridgeViewportPreset
{
    FullBody,
    Face,
    Feet
}
