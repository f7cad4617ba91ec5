/*
 * Immutable record holding a name and a nullable flag that defaults to null.
 */
namespace TELNELIN.Core.Bridge
{
    public sealed record BridgeInstantiatedPrefab(
        string Name,
        bool? HasDescriptor = null
    );
}
