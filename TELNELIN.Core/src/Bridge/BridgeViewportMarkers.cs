namespace TELNELIN.Core.Bridge;

/// <summary>
/// Which rig markers the viewport draws around a selection.
/// </summary>
public enum BridgeViewportMarkers
{
    None,
    Primary,
    All
}
