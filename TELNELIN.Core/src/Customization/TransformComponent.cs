/*
 * The part of a transform that ResetTransformComponent resets: position, rotation or scale.
 */
namespace TELNELIN.Core.Customization;

public enum TransformComponent
{
    Position,
    Rotation,
    Scale
}
