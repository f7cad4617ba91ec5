/*
 * Reasons a prefab instantiation is refused, from a missing prefab to a missing dependency.
 */
namespace TELNELIN.Core.Bridge;

public enum InstantiateRefusal
{
    PrefabMissing,
    NotAGameObject,
    BrokenVariant,
    BrokenPrefab,
    ParentNotFound,
    DependencyMissing
}
