namespace TELNELIN.Core.Bridge;

/// <summary>
/// How an object depends on an anchor; Unknown for a mechanism word this build does not know.
/// </summary>
public enum BridgeAnchorDependentMechanism
{
    Unknown,
    Child,
    ArmatureLink,
    BoneProxy,
    MoveTo,
    ParentConstraint
}
