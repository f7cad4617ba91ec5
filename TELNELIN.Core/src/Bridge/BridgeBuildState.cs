namespace TELNELIN.Core.Bridge;

/// <summary>
/// The state of the editor's build or upload run. Done, Cancelled and Failed are terminal; a failed
/// run says why in its status code.
/// </summary>
public enum BridgeBuildState
{
    Idle,
    Running,
    Done,
    Cancelled,
    Failed
}
