/*
 * Why an avatar copy failed: scene save, binary scene, leftovers, or other.
 */
namespace TELNELIN.Core.Import;

public enum AvatarCopyFailureKind
{
    SceneSave,

    BinaryScene,

    LeftBehind,

    Other
}
