namespace TELNELIN.Core.Bridge;

/// <summary>Raw outcome for a single synthetic viewport action.</summary>
public sealed record ScriptedPointerOutcome(
    BridgeViewportPointerResult Result,
    TimeSpan Elapsed,
    ViewportClickResult? Click = null);

/// <summary>Scripted click diagnostics matching the edit API shape.</summary>
public sealed record ViewportClickResult(
    string Path,
    int? Slot,
    int Depth,
    int DepthCount,
    string Item,
    string Target);

/// <summary>Host-owned modal state exposed back to scripted idle clients.</summary>
public sealed record ViewportModalStatus(
    BridgeModalKind Kind,
    string Path,
    BridgeModalAxis? Axis,
    bool Plane,
    BridgeGizmoSpace Space,
    string Typed,
    double? Amount);
