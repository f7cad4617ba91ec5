/*
 * Immutable records describing a streamed viewport's status, its requested settings and its
 * lighting setup, with derived flags that read the string-valued health fields of the status.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeViewportStatus(
    bool Streaming,
    double Fps,
    string Mode,
    int Width,
    int Height,
    string MmfName,
    long PublishedFrames,
    long DroppedFrames,
    double TargetFps,
    string? LightVolumes = null,
    string? PostProcessing = null,
    string? BakedLighting = null,
    bool? FirstFrame = null,
    BridgeViewportLighting? Lighting = null)
{
    /// <summary>
    /// These flags match the raw status strings exactly, so null or any unlisted value, including a
    /// different casing, yields false.
    /// </summary>
    public bool LightVolumesMissing => LightVolumes is "missing" or "broken";
    public bool PostProcessingMissing => PostProcessing is "missing";
    /// <summary>
    /// Unlike the other two flags, baked lighting also counts "stale" as unavailable.
    /// </summary>
    public bool BakedLightingUnavailable => BakedLighting is "missing" or "stale" or "broken";
}

public sealed record BridgeViewportSettings(
    int? Width = null,
    int? Height = null,
    double? MaxFps = null,
    string? Background = null);

/// <summary>How the live observer view lights the world and what the renderer captures.</summary>
public sealed record BridgeViewportLighting(
    string Mode,
    string? World = null,
    BridgeKeyLight? KeyLight = null,
    BridgeAmbientLight? Ambient = null,
    double? WorldLightsIntensity = null,
    BridgePostFx? PostFx = null,
    bool? Baked = null)
{
    /// <summary>
    /// Shared instance with only Mode set to "scene" and every optional part left null.
    /// </summary>
    public static BridgeViewportLighting Scene { get; } = new("scene");
}

public sealed record BridgeKeyLight(double Yaw, double Pitch, string Color, double Intensity, bool Shadows);
