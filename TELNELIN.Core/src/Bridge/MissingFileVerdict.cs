/*
 * Verdict on a missing file: unknown, nowhere, in another item, or held back.
 */
namespace TELNELIN.Core.Bridge;

public enum MissingFileVerdict
{
    Unknown,
    Nowhere,
    OtherItem,
    HeldBack
}
