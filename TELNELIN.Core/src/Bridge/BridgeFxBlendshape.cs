/*
 * Immutable record pairing a Path with a Name, compared by value on both fields.
 */
namespace TELNELIN.Core.Bridge
{
    public sealed record BridgeFxBlendshape(string Path, string Name);
}
