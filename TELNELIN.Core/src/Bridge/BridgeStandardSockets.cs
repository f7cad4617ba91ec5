/*
 * Immutable value records describe socket data: meshes with vertex counts and blendshape names,
 * existing entries with an ownership flag, and name-to-bone pairs reported missing.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeStandardSocketMesh(
    string Path,
    string Name,
    int Vertices,
    int RigVertices,
    IReadOnlyList<string> Blendshapes);

public sealed record BridgeStandardSocketExisting(string Name, string Path, bool Owned);

public sealed record BridgeStandardSocketMissingBone(string Name, string Bone);
