namespace TELNELIN.Core.Domain;

// The host stamps each detector finding with the strings in this file; value spellings here carry the persisted
// detection JSON — change them as a set.
public static class CompanionEvidence
{
    // The exact rule: MaterialRequirement.Guid is this payload folder's own guid.
    public const string GuidProven = "guid";

    /// <summary>
    /// The three spellings must stay distinct, and changing one orphans stored findings.
    /// </summary>
    public const string Optional = "optional";

    public const string Heuristic = "heuristic";
}
