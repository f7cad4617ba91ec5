/*
 * Immutable positional records that carry data across the bridge: per-slot texture quality, a
 * renderer inventory for decimation, capture options, upload agreement text and auto-fix
 * availability, with only record value equality as behaviour.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeTextureQualityEntry(
    string RendererPath,
    int Slot,
    double QualityBias);

public sealed record BridgeDecimationRendererInfo(
    string Path,
    string Name,
    bool Skinned,
    int Triangles,
    bool ReservedShapes,
    bool Hair,
    bool Tiny);

/// <summary>
/// StatTriangles is optional and kept apart from each renderer's own Triangles count.
/// </summary>
public sealed record BridgeDecimationInventory(
    IReadOnlyList<BridgeDecimationRendererInfo> Renderers,
    int? StatTriangles = null);

/// <summary>
/// Without explicit values a capture is 1024 by 1024, and the list and budget options stay null.
/// </summary>
public sealed record BridgeCaptureSpec(
    string OutputDir,
    int Width = 1024,
    int Height = 1024,
    IReadOnlyList<string>? SweepShapes = null,
    double? BudgetSeconds = null,
    IReadOnlyList<string>? IsolateRenderers = null,
    bool IsolateAllSkinned = false,
    bool IsolateDecimated = false);

public sealed record BridgeUploadAgreement(
    string Text,
    string AgreementCode,
    int? AgreementVersion);

public sealed record BridgeAutoFix(
    string Id,
    bool Available,
    string Reason);
