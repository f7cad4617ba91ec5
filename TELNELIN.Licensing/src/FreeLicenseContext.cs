/*
 * A fixed Free-tier license context with five active avatars and no delivery license; Changed
 * handlers are discarded.
 */
namespace TELNELIN.Licensing;

public sealed class FreeLicenseContext : ILicenseContext
{
    public LicenseTier Tier => LicenseTier.Free;

    public int? MaxActiveAvatars => 5;

    public bool HasDeliveryLicense => false;

    public event EventHandler? Changed
    {
        add { }
        remove { }
    }
}
