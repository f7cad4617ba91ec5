/*
 * Two immutable result records for bridge operations, one for an attach request and one for
 * linking to a named human bone, each carrying the path, optional attachment info and an optional
 * followed-transform list.
 */
using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The result of an attach request made through the bridge.
/// </summary>
public sealed record BridgeAttachResult(
    string Path,
    BridgeAttachmentMechanism Mechanism,
    Guid? AnchorId,
    string? AnchorPath,
    bool Restored,
    BridgeAttachmentInfo? Attachment,
    IReadOnlyList<BridgeFollowedTransform>? Followed = null,
    string? BonePath = null);

/// <summary>
/// TargetHumanBone is required, but BonePath may be null; Followed and Seeded default to null and
/// false when omitted.
/// </summary>
public sealed record BridgeLinkToBoneResult(
    string Path,
    string? BonePath,
    string TargetHumanBone,
    bool Created,
    bool KeepOffsets,
    BridgeAttachmentInfo? Attachment,
    IReadOnlyList<BridgeFollowedTransform>? Followed = null,
    bool Seeded = false);
