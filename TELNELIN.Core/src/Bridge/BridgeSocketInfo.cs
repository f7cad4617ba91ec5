/*
 * Describes one socket as an immutable positional record whose equality compares every member.
 */
using System;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Local and world transforms are held separately, Id and both modes may be null, and the trailing
/// four members default to null when omitted.
/// </summary>
public sealed record BridgeSocketInfo(
        string Path,
        string Name,
        string BonePath,
        bool Owned,
        Guid? Id,
        BridgeVector3 Position,
        BridgeVector3 Rotation,
        BridgeVector3 Scale,
        BridgeVector3 WorldPosition,
        BridgeVector3 WorldRotation,
        BridgeVector3 WorldScale,
        bool Deformation,
        BridgeSocketMode? Mode,
        BridgeSocketMode? ResolvedMode,
        bool LegacyCompatible,
        bool MenuToggle,
        bool IncludeInAuto,
        string IconPath,
        bool RadiusOffset,
        BridgeSocketPassthrough Passthrough,
        BridgeVector3 OffsetPosition = null,
        BridgeVector3 OffsetRotation = null,
        BridgeAuthoredTransform Authored = null,
        BridgeSocketShipped Shipped = null);
