/*
 * Outcomes of fetching the license key with a customer session token.
 */
namespace TELNELIN.Licensing;

public enum LicenseKeyFetchOutcome
{
    Found,
    NotYet,
    Unauthorized,
    Unreachable,
}
