namespace TELNELIN.Core.Bridge;

/// <summary>
/// The reasons the bridge gives when it refuses a command on the scene it sees.
/// </summary>
public static class BridgeRefusalReason
{
    /// <summary>The object the command names carries no avatar descriptor.</summary>
    public const string NoDescriptor = "noDescriptor";

    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        NoDescriptor, "rootNotFound", "otherSceneActive", "targetInsideObject", "notAttachable", "boneNotFound",
        "anchorNotFound", "goGoLocoMissing", "playMode",
    };

    /// <summary>A precondition refusal because the target is not an avatar.</summary>
    public static bool IsNoDescriptor(BridgeException exception) =>
        exception is { Code: BridgeErrorCode.Precondition, Reason: NoDescriptor };
}
