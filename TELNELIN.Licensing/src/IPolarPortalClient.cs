/*
 * Activates a license key under a label with validation conditions. It also deactivates a known
 * activation, reporting success as a bool.
 */
namespace TELNELIN.Licensing;

public interface IPolarPortalClient
{
    Task<ActivationResult> ActivateAsync(
        string key,
        string label,
        IReadOnlyDictionary<string, string> conditions,
        CancellationToken cancellationToken = default);

    Task<bool> DeactivateAsync(
        string key,
        string activationId,
        CancellationToken cancellationToken = default);
}
