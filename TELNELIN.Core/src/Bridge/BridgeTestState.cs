namespace TELNELIN.Core.Bridge;

/// <summary>
/// The state of the Play Mode avatar test in the editor.
/// </summary>
public enum BridgeTestState
{
    Idle,
    Starting,
    Building,
    Ready,
    Stopping,
    Failed
}
