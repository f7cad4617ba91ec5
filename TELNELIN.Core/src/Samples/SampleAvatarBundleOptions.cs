namespace TELNELIN.Core.Samples;

/// <summary>
/// Parameters for the bundled sample packages in <c>Assets/Sample</c>:
/// <list type="bullet">
/// <item><description><c>otto_avatar.unitypackage</c> — the Otto base avatar.</description></item>
/// <item><description><c>traffic_cone_hat.unitypackage</c> — the Traffic Cone Hat accessory.</description></item>
/// </list>
/// </summary>
public sealed record SampleAvatarBundleOptions
{
    /// <summary>The bundled-samples directory (Assets\Sample\ under the app folder).</summary>
    public string Directory { get; init; } =
        Path.Combine(AppContext.BaseDirectory, "Assets", "Sample");

    /// <summary>The Otto base-avatar package's file name.</summary>
    public string BasePackageFileName { get; init; } = "otto_avatar.unitypackage";

    /// <summary>The base package's display name.</summary>
    public string BaseDisplayName { get; init; } = "Otto";

    /// <summary>The base package's thumbnail PNG file name.</summary>
    public string BaseThumbnailFileName { get; init; } = "otto_avatar.png";

    /// <summary>The cone accessory package's file name.</summary>
    public string OutfitPackageFileName { get; init; } = "traffic_cone_hat.unitypackage";

    /// <summary>The outfit package's display name.</summary>
    public string OutfitDisplayName { get; init; } = "Traffic Cone Hat";

    /// <summary>The outfit package's thumbnail PNG file name.</summary>
    public string OutfitThumbnailFileName { get; init; } = "traffic_cone_hat.png";
}
