/*
 * Immutable record with value equality holding two strings, a renderer count and an active flag.
 */
namespace TELNELIN.Core.Bridge
{
    public sealed record BridgeSceneAvatarRoot(
        string Name,
        string Path,
        int SkinnedRenderers,
        bool Active
    );
}
