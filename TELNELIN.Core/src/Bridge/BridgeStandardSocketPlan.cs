using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// What adding the standard sockets would do on an avatar: whether the socket package is there and
/// its version, the socket names, the sockets already present, the bones the avatar lacks, and the
/// meshes with the blendshapes the plan would drive. The version, mesh paths and blendshape names
/// stay null where the plan leaves them undecided.
/// </summary>
public sealed record BridgeStandardSocketPlan(
    bool Available,
    string? Version,
    IReadOnlyList<string> Names,
    IReadOnlyList<BridgeStandardSocketExisting> Existing,
    IReadOnlyList<BridgeStandardSocketMissingBone> MissingBones,
    IReadOnlyList<BridgeStandardSocketMesh> Meshes,
    string? BodyMeshPath,
    string? HeadMeshPath,
    string? BlowjobBlendshape,
    string? PussyBlendshape,
    string? AnalBlendshape);
