/*
 * Init-only settings for the licensing worker and payment API base addresses, the organization id
 * and the checkout success prefix, each with a default.
 */
namespace TELNELIN.Licensing;

public sealed class LicensingOptions
{
    public Uri WorkerBase { get; init; } = new("https://licensing.app-vendor.example");

    public Uri PolarApiBase { get; init; } = new("https://api.polar.sh/v1");

    public string PolarOrganizationId { get; init; } = "YOUR_POLAR_ORGANIZATION_ID";

    public Uri CheckoutSuccessPrefix { get; init; } = new("https://app-vendor.example/purchase-complete");
}
