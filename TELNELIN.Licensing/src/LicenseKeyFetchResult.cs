namespace TELNELIN.Licensing;

/// <summary>
/// Result of asking Polar for the customer's license key; <see cref="Key"/> is set only when the
/// outcome is <see cref="LicenseKeyFetchOutcome.Found"/>.
/// </summary>
public sealed record LicenseKeyFetchResult(LicenseKeyFetchOutcome Outcome, string? Key = null);
