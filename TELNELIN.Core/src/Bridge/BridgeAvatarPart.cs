namespace TELNELIN.Core.Bridge;

/// <summary>
/// One renderer part of an avatar as the editor lists it. AuthoredActive is the active state the
/// avatar was authored with (the live ActiveSelf when the editor does not say), RestState the word
/// for how the part rests, and RemovedAtBuild marks a part the build strips.
/// </summary>
public sealed record BridgeAvatarPart(
    string Path,
    string Name,
    bool ActiveSelf,
    bool ActiveInHierarchy,
    bool HiddenByTelnelin,
    string RendererType,
    bool AuthoredActive,
    string? RestState,
    bool RemovedAtBuild);
