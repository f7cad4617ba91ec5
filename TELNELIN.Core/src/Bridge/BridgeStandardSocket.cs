/*
 * Declares immutable record types, holding data only: a request naming which standard sockets to
 * add, with optional mesh, blendshape and exclusion overrides, and results for adding or removing
 * them.
 */
namespace TELNELIN.Core.Bridge;

/// <summary>
/// Only Set is required; every other parameter defaults to false or null, so callers may omit them.
/// </summary>
public sealed record BridgeStandardSocketRequest(
    IReadOnlyList<string> Set,
    bool SoundEffects = false,
    string? BodyMeshPath = null,
    string? HeadMeshPath = null,
    string? BlowjobBlendshape = null,
    string? PussyBlendshape = null,
    string? AnalBlendshape = null,
    IReadOnlyList<string>? ExcludePaths = null);

public sealed record BridgeAddStandardSocketsResult(
    string Version,
    string BodyMeshPath,
    bool SoundEffects,
    IReadOnlyList<BridgeStandardSocketCreated> Created,
    IReadOnlyList<BridgeStandardSocketSkipped> Skipped,
    IReadOnlyList<string> Fallbacks);

public sealed record BridgeStandardSocketCreated(string Name, string Path);

/// <summary>
/// Bone defaults to null, so a skip can be recorded without naming a bone.
/// </summary>
public sealed record BridgeStandardSocketSkipped(
    string Name,
    string Reason,
    string? Bone = null);

public sealed record BridgeRemoveStandardSocketsResult(
    IReadOnlyList<BridgeStandardSocketRemoved> Removed,
    IReadOnlyList<BridgeStandardSocketKept> Kept,
    bool SfxToggleRemoved,
    bool HolderRemoved);

public sealed record BridgeStandardSocketRemoved(string Name, string Path);
