/*
 * Immutable record pairing a renderer name with its blendshape names.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeRendererBlendshapes(string Renderer, IReadOnlyList<string> Blendshapes);
