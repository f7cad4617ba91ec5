namespace TELNELIN.Licensing;

/// <summary>
/// What <see cref="ILicenseStore"/> keeps between launches: the device's activation and the
/// offline-grace data the reducer reads. Replaced with <c>with</c> after each validate.
/// </summary>
public sealed record StoredLicense(
    LicenseActivation Activation,
    LicenseTier LastGoodTier,
    DateTimeOffset? LastGoodValidateAt,
    DateTimeOffset? MaxSeenAt);
