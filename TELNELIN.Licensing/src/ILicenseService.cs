/*
 * Holds the current license snapshot and raises Changed when it moves on. It also lets callers
 * activate a key, deactivate the current activation, or revalidate on demand.
 */
namespace TELNELIN.Licensing;

public interface ILicenseService
{
    LicenseSnapshot Current { get; }
    event EventHandler? Changed;

    Task<ActivationOutcome> ActivateAsync(string key, CancellationToken cancellationToken = default);
    Task<bool> DeactivateAsync(CancellationToken cancellationToken = default);

    /// <summary>Validate now, bypassing the freshness window.</summary>
    Task<LicenseSnapshot> RefreshAsync(CancellationToken cancellationToken = default);
}
