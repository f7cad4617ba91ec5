namespace TELNELIN.Licensing;

/// <summary>
/// The license context the running application consults: the tier the license service currently
/// grants, with the free tier's cap from <see cref="FreeLicenseContext"/> until a paid tier lifts it.
/// </summary>
public sealed class LiveLicenseContext : ILicenseContext
{
    private static readonly FreeLicenseContext Free = new();

    private readonly ILicenseService _license;
    private readonly Lock _lock = new();
    private LicenseTier _lastTier;

    public LiveLicenseContext(ILicenseService license)
    {
        _license = license;
        _lastTier = Tier;
        _license.Changed += OnLicenseChanged;
    }

    /// <summary>
    /// Only an entitled license grants its tier; every other status reads as Free.
    /// </summary>
    public LicenseTier Tier => _license.Current.EffectiveTier;

    public int? MaxActiveAvatars => Tier == LicenseTier.Free ? Free.MaxActiveAvatars : null;

    public bool HasDeliveryLicense => _license.Current.IsCommercialEntitled;

    public event EventHandler? Changed;

    // The service raises Changed for any new snapshot; consumers hear only a change of tier,
    // which is what every value here derives from.
    private void OnLicenseChanged(object? sender, EventArgs e)
    {
        LicenseTier tier = Tier;
        lock (_lock)
        {
            if (tier == _lastTier)
            {
                return;
            }

            _lastTier = tier;
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }
}
