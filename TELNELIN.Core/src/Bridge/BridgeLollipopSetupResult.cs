namespace TELNELIN.Core.Bridge;

/// <summary>
/// Outcome of the lollipop setup: whether it applied (or only previewed), the variant and body it
/// used, the colours it baked (never null, unlike the state read), the assets it wrote, and how it
/// fitted the shader version and the model.
/// </summary>
public sealed record BridgeLollipopSetupResult(
    bool Applied,
    string Mode,
    bool Preview,
    string? Variant,
    BridgeLollipopBody? Body,
    BridgeLollipopColors Colors,
    string? TexturePath,
    string? MaterialPath,
    string? MeshPath,
    int PoiyomiVersion,
    bool VersionFromName,
    bool PresetFallback,
    bool Moved,
    bool Scaled,
    string? BodyFallback);
