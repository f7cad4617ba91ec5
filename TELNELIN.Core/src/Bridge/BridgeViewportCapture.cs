/*
 * Holds a viewport capture's path together with its width and height.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeViewportCapture(string Path, int Width, int Height);
