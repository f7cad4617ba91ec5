/*
 * Sections of the transform area, from skeleton and objects to anchors and surface.
 */
namespace TELNELIN.Core.Customization;

public enum TransformSection
{
    Skeleton,
    Objects,
    Transform,
    Attachment,
    Plug,
    Socket,
    Anchors,
    Surface
}
