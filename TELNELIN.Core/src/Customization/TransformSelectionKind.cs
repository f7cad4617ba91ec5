/*
 * Kind of the current transform selection, with None as the zero default.
 */
namespace TELNELIN.Core.Customization;

public enum TransformSelectionKind
{
    None,
    Bone,
    SceneObject,
    Plug,
    Socket,
    Anchor
}
