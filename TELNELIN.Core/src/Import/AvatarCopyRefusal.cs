/*
 * Reasons an avatar copy is refused; a binary scene is the only one.
 */
namespace TELNELIN.Core.Import;

public enum AvatarCopyRefusal
{
    BinaryScene
}
