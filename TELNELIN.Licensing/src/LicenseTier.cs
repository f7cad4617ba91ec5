/*
 * The license tiers that ILicenseContext.Tier reports, from Free up to Commercial.
 */
namespace TELNELIN.Licensing;

public enum LicenseTier
{
    Free,
    Pro,
    Commercial,
}
