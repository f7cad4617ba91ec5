namespace TELNELIN.Core.Bridge;

/// <summary>
/// Why a bridge call failed. The declared order is read by range checks: everything up to Refused
/// means the connection would not open, up to NotConnected that no answer came, up to VersionTooNew
/// that the editor is busy or away for now; the codes above InvalidRequest are answered failures,
/// and ScriptError through ReplyTooLarge are failures a relaunch cannot help. Keep new codes inside
/// the group they belong to.
/// </summary>
public enum BridgeErrorCode
{
    BridgeUnavailable,
    PipeUnavailable,
    BridgeUnreachable,
    Unreachable,
    Refused,
    ConnectionLost,
    Disconnected,
    EditorNotRunning,
    NotConnected,
    Timeout,
    TimedOut,
    BridgeNotResponding,
    EditorNotResponding,
    CompileInProgress,
    NotInitialized,
    ShutDown,
    VersionTooNew,
    InvalidRequest,
    BadResponse,
    DeserializationFailed,
    CommandFailed,
    NotFound,
    Precondition,
    InvalidTarget,
    SlotNotFound,
    RootMissing,
    State,
    StateConflict,
    PlayMode,
    NotRunning,
    NotCheckedOut,
    Reloading,
    DialogBlocked,
    ReadbackPending,
    FrameSuperseded,
    NoSharedMemory,
    LollipopUnavailable,
    BridgeFailed,
    BridgeAuthenticationFailed,
    EditorStartFailed,
    WrongProject,
    ScriptError,
    ProjectCompileErrors,
    CompileFailed,
    ProtocolMismatch,
    LicenseRequired,
    UnityLicenseNeeded,
    LicensingClient,
    ProjectInUse,
    OversizedMessage,
    ReplyTooLarge,
    None
}
