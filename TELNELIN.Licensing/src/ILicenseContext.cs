namespace TELNELIN.Licensing;

/// <summary>
/// What the application consults to enable or disable behaviour and to label the build.
/// Implementations must be safe to call from any thread.
/// </summary>
public interface ILicenseContext
{
    /// <summary>
    /// Read from any thread, per the interface contract above.
    /// </summary>
    LicenseTier Tier { get; }

    /// <summary>The concurrent Avatar cap for the current tier, or <c>null</c> for unlimited.</summary>
    int? MaxActiveAvatars { get; }

    /// <summary>Commercial licenses may remove the delivery watermark.</summary>
    bool HasDeliveryLicense { get; }

    /// <summary>
    /// Raised when tier or derived limits change, so consumers re-read these properties.
    /// </summary>
    event EventHandler? Changed;
}
