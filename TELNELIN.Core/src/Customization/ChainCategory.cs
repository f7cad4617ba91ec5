/*
 * Categories a chain is sorted into: hair, skirt, tail, ears, or other.
 */
namespace TELNELIN.Core.Customization;

public enum ChainCategory
{
    Other,
    Hair,
    Skirt,
    Tail,
    Ears
}
