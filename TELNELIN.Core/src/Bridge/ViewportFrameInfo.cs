/*
 * Carries one viewport frame's pixel width, height and frame number.
 */
namespace TELNELIN.Core.Bridge;

public readonly record struct ViewportFrameInfo(int Width, int Height, int FrameNumber);
