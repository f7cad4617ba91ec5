namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// What a switch may bring across when it finds a sibling wearing arrangement on the Item,
/// named in one place so the transfer and the move into the unit cannot drift apart.
/// <para>
/// This is what a sibling's arrangement is allowed to claim to carry once somebody has
/// actually tuned it, and it is deliberately narrower than what the item-instance side can
/// transfer. <c>ACEColorwayService</c> carries every named setting of a colorway. It carries
/// them because a colorway is a value of one control and the same control exists on every
/// sibling. A wearing arrangement is built per item, often by hand, and a culprit that
/// arrived by copying someone else's arrangement is a wrong compile of the wrong duplicate.
/// </para>
/// <para>
/// It is a flags value so it round-trips through a JSON string list, which is what makes
/// a row truthful about what it carries once it has left the switch that made it.
/// </para>
/// </summary>
[Flags]
public enum ColorwayCarryKinds
{
    /// <summary>
    /// None is zero, the empty set. It is the only value a HasFlag test cannot detect, because
    /// every value contains zero.
    /// </summary>
    None = 0,
    Shapes = 1,
    Parts = 2,
    /// <summary>
    /// Each member is a distinct power of two, so combinations such as Shapes | Transforms (1 + 4 =
    /// 5) decode back into single members without ambiguity.
    /// </summary>
    Transforms = 4,
    Physics = 8,
    /// <summary>A different variety, which is the wardrobe's choice and not a colorway's.</summary>
    Attachments = 16,
    Abilities = 32,
    /// <summary>Only ever written on a row into the unit, which says both outfits are the same prefab.</summary>
    SamePrefab = 64
}
