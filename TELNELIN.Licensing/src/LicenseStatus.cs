/*
 * The states a license can be in, from none through active, grace and failure.
 */
namespace TELNELIN.Licensing;

public enum LicenseStatus
{
    NoLicense,
    Active,
    OfflineGrace,
    GraceExpired,
    Lapsed,
    Expired,
    ConditionsMismatch,
    UnknownKey,
}
