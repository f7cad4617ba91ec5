namespace TELNELIN.Core.Bridge;

/// <summary>
/// What the editor is told when an avatar test starts: the avatar root, the library assets the
/// avatar uses, the asset paths to leave out of the build, the gesture debounce mode, and the stage
/// the editor shows while it builds. A null member is not sent, and the bridge uses its own default.
/// </summary>
public sealed record BridgeTestStartRequest(
    IReadOnlyList<string>? UsedAssetKeys = null,
    string? AvatarRoot = null,
    IReadOnlyList<string>? IgnoredAssetPaths = null,
    string? GestureDebounceMode = null,
    string? StageId = null,
    string? StageLabel = null);
