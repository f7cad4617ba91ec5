namespace TELNELIN.Licensing;

/// <summary>
/// Upgrades a Pro subscriber to Commercial inside the app, by replacing their Polar
/// subscription's price with the Commercial product's same-interval price rather than
/// asking them to buy a second, parallel subscription. See <see cref="UpgradeOutcome"/>.
/// </summary>
public interface IPlanUpgradeService
{
    /// <summary>
    /// Only the same billing interval is targeted, so a Pro subscriber keeps one subscription.
    /// </summary>
    Task<UpgradeOutcome> UpgradeToCommercialAsync(CancellationToken cancellationToken = default);
}
