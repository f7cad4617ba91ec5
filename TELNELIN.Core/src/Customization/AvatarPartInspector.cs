using System.Collections.Generic;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// One inspectable top-level child of an avatar armature's Bones root. Pure data: the
/// Unity reader builds it from a top-level Transform. Paths are relative to the
/// outfit-prefab instance — the armature itself is the instance root (empty path).
/// </summary>
public sealed record AvatarPartView(
    string Path,
    string Name,
    bool ActiveSelf,
    bool ActiveInHierarchy,
    bool HiddenInScene,
    string RendererType,
    BuiltInPartOverride Override,
    string? OutfitName = null,
    bool AuthoredActive = true);

/// <summary>
/// Result of syncing the built-in part hide/restore overrides onto the live armature.
/// <c>Refused</c> carries the resolution-time separation contract: enforcing a part onto a
/// mesh another mesh's blendshape morphs into is a QA-blocked scene write, so it is refused
/// there and reported — never executed.
/// </summary>
public sealed record BuiltInSyncResult(
    int Hidden,
    int Restored,
    IReadOnlyList<string> PrunedEntries,
    IReadOnlyList<RefusedBuiltInPart> Refused);

/// <summary>
/// One built-in-part override refused by the resolution-time separation contract — the
/// granular hide-while-restore refusal has no scene counterpart, so this is report-only.
/// </summary>
public sealed record RefusedBuiltInPart(string Path, string PartName, string Reason);
