using System.Collections.Generic;
using System.Linq;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The attachment drop-down's entries and the targets they pick, as one data structure: a label
/// and its target are added together, so reordering the labels can no longer cross them.
/// </summary>
public sealed class AttachChoiceList
{
    /// <summary>
    /// Kept only so rows added later by EnsureRow can be labelled with a bone's name.
    /// </summary>
    private readonly BridgeBoneList? _bones;
    private readonly List<string> _labels = [];
    private readonly List<AttachmentTarget> _targets = [];

    private AttachChoiceList(BridgeBoneList? bones) => _bones = bones;

    /// <summary>The drop-down's entries, in order.</summary>
    public IReadOnlyList<string> Labels => _labels;

    /// <summary>
    /// The targets the labels pick, parallel to them. Index zero is the item's own spot.
    /// </summary>
    public IReadOnlyList<AttachmentTarget> Targets => _targets;

    /// <summary>
    /// The editor's list for a project: the item's own spot, then every anchor the avatar holds,
    /// then the model's primary bones when a bone list is given, labelled by role where they have one.
    /// </summary>
    public static AttachChoiceList Build(ILocalizedStrings strings, AvatarProject project, BridgeBoneList? bones)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(project);
        var list = new AttachChoiceList(bones);
        // This row is added first so that index zero is always the item's own spot, which
        // EnsureRow falls back to.
        list.Add(strings["Transform_AttachedToOwnSpot"], AttachmentTarget.None);
        foreach (var anchor in project.Anchors)
            list.Add(strings.Format("Transform_AttachAnchorOptionFormat", anchor.Name, anchor.BoneDisplayName),
                new AttachmentTarget(anchor.Id, null));
        if (bones is not null)
            foreach (var bone in bones.Bones.Where(b => b.Primary))
            {
                // Bones without a Humanoid role give an empty label and fall back to the bone's
                // own name.
                var role = BoneRoleLabels.For(strings, bone.HumanBone);
                list.Add(role.Length > 0 ? role : bone.Name, new AttachmentTarget(null, bone.Path));
            }
        return list;
    }

    /// <summary>The index of the row the given target picks, -1 when no row does.</summary>
    public int IndexOf(AttachmentTarget target) => _targets.IndexOf(target);

    /// <summary>
    /// The index of the row the given target picks, adding a row for its bone path when no row
    /// does — the target the project holds may name a bone the list does not show. The row is
    /// labelled with the bone's name, or the last segment of the path. Without a path, index zero.
    /// </summary>
    public int EnsureRow(AttachmentTarget current)
    {
        var existing = IndexOf(current);
        if (existing >= 0) return existing;
        // Only a bone path can earn a new row; an anchor target that matches no row falls back to
        // the own spot.
        if (current.BonePath is { Length: > 0 } path)
        {
            // The bone list is searched in full, not just primary bones, so a non-primary bone
            // still gets its proper name.
            var label = _bones?.Bones.FirstOrDefault(b => string.Equals(b.Path, path, StringComparison.Ordinal))?.Name
                ?? ScenePathSegments.Leaf(path);
            Add(label, current);
            // The new row is last, so its index is one less than the count.
            return _targets.Count - 1;
        }
        return 0;
    }

    /// <summary>
    /// The current target of the application that holds the socket, by looking its mechanism up
    /// in the project's applied outfits, else the anchor the bridge reports. With neither, the
    /// item's own spot.
    /// </summary>
    public static AttachmentTarget CurrentOf(BridgeAttachmentInfo info, AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(info);
        ArgumentNullException.ThrowIfNull(project);
        // The mechanism path, when present, is what applied outfits record attachments under;
        // otherwise the plain path stands in.
        var mechanism = info.MechanismPath ?? info.Path;
        foreach (var outfit in project.AppliedOutfits)
            foreach (var attachment in outfit.Attachments)
                if (string.Equals(attachment.Path, mechanism, StringComparison.Ordinal))
                    return new AttachmentTarget(attachment.AnchorId, attachment.BonePath);
        // An applied outfit's record wins over the bridge's reported anchor, and the first
        // matching attachment wins.
        return info.TargetAnchorId is { } anchor ? new AttachmentTarget(anchor, null) : AttachmentTarget.None;
    }

    /// <summary>
    /// The only way rows are added, so labels and targets stay the same length and parallel.
    /// </summary>
    private void Add(string label, AttachmentTarget target)
    {
        _labels.Add(label);
        _targets.Add(target);
    }
}
