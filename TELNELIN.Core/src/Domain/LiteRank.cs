/*
 * Two ranks: Medium, the zero default, and Good.
 */
namespace TELNELIN.Core.Domain;

public enum LiteRank
{
    Medium,

    Good
}
