/*
 * Where a transform plug pick came from: a plug row or a scene object.
 */
namespace TELNELIN.Core.Customization;

public enum TransformPlugPickKind
{
    PlugRow,
    SceneObject
}
