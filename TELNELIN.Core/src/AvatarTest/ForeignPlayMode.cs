using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.AvatarTest;

/// <summary>Play-mode-is-foreign detection, shared by the CLI and GUI surfaces.</summary>
public static class ForeignPlayMode
{
    /// <summary>Whether an exception is the bridge's play-mode precondition refusal.</summary>
    public static bool IsRefusal(Exception exception)
    {
        // Walks inner exceptions so a wrapped refusal, such as inside AvatarTestException, is
        // still recognized.
        for (Exception? e = exception; e is not null; e = e.InnerException)
        {
            if (e is BridgeException { Code: BridgeErrorCode.Precondition, Reason: "playMode" })
                return true;
        }
        return false;
    }

    /// <summary>Whether a status read means a play session the tool did not start: play mode is on
    /// while the test session is idle or failed.</summary>
    public static bool IsForeign(BridgeTestStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Building, Starting, Ready or Stopping with play mode on means this tool's own session,
        // so it is not foreign.
        return status.PlayMode && status.State is BridgeTestState.Idle or BridgeTestState.Failed;
    }
}
