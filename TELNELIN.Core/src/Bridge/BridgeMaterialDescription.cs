/*
 * Immutable record describing one material: its name, path, shader, lock flag, render queue,
 * enabled keywords and shader properties.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeMaterialDescription(
    string                       MaterialName,
    string                       MaterialPath,
    string                       ShaderName,
    bool                         Locked,
    int                          RenderQueue,
    IReadOnlyList<string>        EnabledKeywords,
    IReadOnlyList<BridgeShaderProperty> Properties);
