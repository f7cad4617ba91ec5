/*
 * Declares immutable records with value equality that carry a vector, PhysBone preset settings and
 * sync result counts; they hold no logic.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeVector3(
    double X,
    double Y,
    double Z);

/// <summary>
/// Omitted trailing arguments default to allowing grabbing and posing, with IntegrationType
/// "simplified".
/// </summary>
public sealed record BridgePhysBonePresetSpec(
    string RootPath,
    bool ReplaceAsset,
    double Pull,
    double Spring,
    double Stiffness,
    double Gravity,
    double GravityFalloff,
    double Immobile,
    string LimitType,
    double MaxAngleX,
    double MaxAngleZ,
    double Radius,
    double MaxStretch,
    bool AllowGrabbing = true,
    bool AllowPosing = true,
    string IntegrationType = "simplified");

public sealed record BridgeSyncPhysBonesResult(
    int Applied,
    string Container,
    int DisabledAssetBones,
    int ReenabledAssetBones);
