namespace TELNELIN.Core.Domain;

// Three outfit pieces turn a base off while worn and every piece turns itself back off when removed, which means an outfit
// work branch hid whatever the base's GameObject had accreted - dangles, world looks, the base's own companion tail that
// detection found next to the clothes rather than flagged off the base's `_Tail` link — and nothing put them back on
// removal.
public enum OutfitSwitchRole
{
    /// <summary>
    /// Adopted and BaseClothing mark pieces that must be switched back on when the outfit is
    /// removed.
    /// </summary>
    None,
    Outfit,
    Adopted,
    BaseClothing
}
