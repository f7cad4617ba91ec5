/*
 * Holds the editor's account of a missing scene root, carried by bridge errors and exceptions.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeRootMiss(string ActiveScene, int? LoadedScenes, bool Inactive, bool OtherScene, bool Nested, bool NearName);
