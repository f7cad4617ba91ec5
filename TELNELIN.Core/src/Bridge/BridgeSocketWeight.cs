/*
 * Immutable record that pairs a path string with a double weight.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeSocketWeight(string Path, double Weight);
