/*
 * Verdicts from revalidating an activation, including Unknown and Unreachable when no clear answer
 * came back.
 */
namespace TELNELIN.Licensing;

public enum ValidateOutcome
{
    Active,
    Lapsed,
    Expired,
    ConditionsMismatch,
    UnknownKey,
    Unknown,
    Unreachable,
}
