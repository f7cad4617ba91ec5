/*
 * Outcomes that ILicenseService.ActivateAsync reports for an attempt to activate a key.
 */
namespace TELNELIN.Licensing;

public enum ActivationOutcome
{
    Activated,
    LimitReached,
    KeyNotActivatable,
    UnknownKey,
    Unreachable,
}
