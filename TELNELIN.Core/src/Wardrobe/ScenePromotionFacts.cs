namespace TELNELIN.Core.Wardrobe;

/// <summary>Facts about a scene that could not be promoted to the world base's.</summary>
public sealed record ScenePromotionFacts(
    string RootSource,
    int DetectionRootCount,
    int? BridgeRootCount,
    bool RootQuoted,
    bool Retried);

/// <summary>Wire values for <c>last_promote_miss.reason</c>.</summary>
public static class SceneMissReason
{
    /// <summary>
    /// Values are compared ordinally through All, so a change of case here breaks a round-trip
    /// check.
    /// </summary>
    public const string RootMissing = "rootMissing";
    public const string OtherSceneActive = "otherSceneActive";
    /// <summary>
    /// Scene classes outside the three mapped in For yield null rather than a reason, so a caller
    /// must handle a missing reason.
    /// </summary>
    public const string UntitledSceneActive = "untitledSceneActive";

    /// <summary>The miss reason for a scene class, or <c>null</c> for any class not mapped.</summary>
    public static string? For(string sceneClass) => sceneClass switch
    {
        "telnelinScene" => RootMissing,
        "untitled" => UntitledSceneActive,
        "other" => OtherSceneActive,
        _ => null,
    };

    /// <summary>Every accepted value, for a caller that must check one survived a text round-trip.</summary>
    public static IReadOnlySet<string> All { get; } =
        new HashSet<string>(StringComparer.Ordinal) { RootMissing, OtherSceneActive, UntitledSceneActive };
}
