namespace TELNELIN.Core.Bridge;

/// <summary>
/// How the editor is actually driving a transform you nested it under.
/// </summary>
public enum BridgeAttachmentMechanism
{
    /// <summary>Not constrained: a plain scene transform, or not addressable in the open scene.</summary>
    None,

    /// <summary>Driven by a Parent Constraint LaSuite added (first-class, self-preserving detach).</summary>
    ParentConstraint,

    /// <summary>Driven by the constraint an avatar's bones were <em>authored</em> with (e.g. the
    /// VRCParentConstraint the body is locked to). The visible "when you wear X" attachment everyone
    /// actually uses.</summary>
    BakedConstraint,

    /// <summary>Linked into the avatar's armature by a bone link, which moves it with the bone it
    /// was linked to.</summary>
    ArmatureLink,

    /// <summary>Something drives it, and it isn't one of the recognized positional mechanisms above: an
    /// animator, a gizmo or drag, or an unrecognized component we don't enumerate.</summary>
    Unverified
}

/// <summary>The editor's own reasons a transform is locked against direct editing in place.</summary>
public enum BridgeAttachmentReason
{
    /// <summary>Driven by an Animator this frame.</summary>
    Animator,

    /// <summary>A VRChat body-locking constraint that keeps its own hold (IsLocked).</summary>
    VrcBodyConstraint,

    /// <summary>VRCParentConstraint with IsLocked=false: settable freely, no settle-back.</summary>
    VrcParentConstraintUnlocked,

    /// <summary>Their Parent Constraint, LaSuite Lock in "pass through" mode: settable freely.</summary>
    LockPassthrough,

    /// <summary>Another editor tool owns this transform's selection movement.</summary>
    ToolOwnsSelection,

    /// <summary>A positional component type LaSuite does not recognize.</summary>
    UnverifiedComponent,

    /// <summary>An item root whose bones a merge reorganized into the avatar's armature: the
    /// root itself no longer carries the item, so it is not edited in place.</summary>
    MergeReorganized
}

/// <summary>
/// Which components of an attached transform are locked. Position and rotation are all-or-nothing
/// per component (the attachment moves these together); scale is a tri-state so a gizmo can tell
/// "scale works" from "scale works but stays uniform".
/// </summary>
public sealed record BridgeAttachmentLocks(bool Position, bool Rotation, BridgeScaleLock Scale)
{
    /// <summary>
    /// Shared instance for an unlocked transform: position, rotation and scale all settable.
    /// </summary>
    public static readonly BridgeAttachmentLocks None =
        new(Position: false, Rotation: false, Scale: BridgeScaleLock.None);

    /// <summary>
    /// Only the Locked state blocks scale; None and Uniform both leave it editable.
    /// </summary>
    public bool ScaleLocked => Scale == BridgeScaleLock.Locked;
    /// <summary>
    /// Uniform means scale can change but must stay equal on all three axes, so a gizmo should
    /// offer a single handle.
    /// </summary>
    public bool ScaleUniform => Scale == BridgeScaleLock.Uniform;

    /// <summary>
    /// Scale counts toward Any only when fully locked; a Uniform scale is still settable, so it
    /// never marks the transform as locked.
    /// </summary>
    public bool Any => Position || Rotation || ScaleLocked;
}

/// <summary>
/// One transform's attachment/lock story, VR-gizmo grade: what is driving it, which components are
/// locked, what IS settable, and which of the editor's own reasons apply. <see cref="EditablePath"/>
/// is where a gizmo should actually edit when this transform is mechanism-driven — the authored source.
/// </summary>
public sealed record BridgeAttachmentInfo(
    string Path,
    BridgeAttachmentMechanism Mechanism,
    string? MechanismPath,
    string EditablePath,
    BridgeAttachmentLocks Locked,
    IReadOnlyList<BridgeAttachmentReason> Reasons,
    string? Target,
    string? TargetName,
    string? TargetHumanBone,
    System.Nullable<System.Guid> TargetAnchorId = default,
    bool Ledgered = false)
{
    /// <summary>True when the write target differs from the addressed transform (i.e. a constraint sits above it).</summary>
    public bool EditsElsewhere => !string.Equals(EditablePath, Path, System.StringComparison.Ordinal);

    /// <summary>True for the two positional mechanisms LaSuite drives (and self-detaches).</summary>
    public bool IsAttachable => Mechanism is BridgeAttachmentMechanism.ParentConstraint
                                          or BridgeAttachmentMechanism.BakedConstraint;
}
