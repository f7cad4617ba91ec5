using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>What a blendshape sync did — the count applied, restored, and the entries pruned.</summary>
public sealed record BlendshapeSyncResult(int Applied, int Restored, IReadOnlyList<string> PrunedEntries);

/// <summary>
/// What a transform sync did: blocks applied, blocks restored, stale entries
/// pruned, anchors that were blocked, and the number of attachments reattached.
/// </summary>
public sealed record TransformSyncResult(
    int Applied,
    int Restored,
    IReadOnlyList<string> PrunedEntries,
    IReadOnlyList<BlockedAnchor> BlockedAnchors,
    int Reattached = 0);

/// <summary>
/// A wearable anchor that carries dependents, together with those dependents.
/// </summary>
public sealed record BlockedAnchor(Guid Id, string Name, IReadOnlyList<string> Dependents);

/// <summary>
/// What an Attach did: the wearable's path, the anchor id, the live attachment
/// info, and the bone path when the attachment is to a bone.
/// </summary>
public sealed record AttachResult(
    string Path,
    Guid? AnchorId,
    TELNELIN.Core.Bridge.BridgeAttachmentInfo Attachment,
    string? BonePath = null);
