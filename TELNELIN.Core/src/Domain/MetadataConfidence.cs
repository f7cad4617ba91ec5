namespace TELNELIN.Core.Domain;

// The STR detector's three tiers of pinning which avatar a material belongs to, ordered because the override rule read it
// as a rank: self-describing file name beats computed affinity beats bare sibling — exactly the ladder in
// prefab-room-detection.md, minus Tier 0 (which is "not in this product"). The later MaterialCopy enum grew the same
// three names, but that one belongs to the retexture's own unfolder where stamping here has no green path.
public enum MetadataConfidence
{
    /// <summary>
    /// Declaration order is the rank: a later value overrides an earlier one, so inserting a member
    /// shifts every comparison.
    /// </summary>
    None,
    Ambiguous,
    Heuristic,
    Confirmed
}
