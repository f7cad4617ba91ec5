namespace TELNELIN.Core.Ledger;

/// <summary>
/// The answer to "if I roll this asset back, will its payload actually still be there to put back?"
/// — the payload <c>Asset.Integrity</c> recorded, measured against what is there right now. Pure data;
/// producers and surfaces live elsewhere, so an integrity check never needs an active Workspace.
/// </summary>
/// <param name="Status">The worst verdict found; <see cref="IntegrityStatus.Intact"/> only when every record matched.</param>
/// <param name="Issues">Every discrepancy, in a stable order; empty when intact.</param>
public sealed record AssetIntegrityReport(IntegrityStatus Status, IReadOnlyList<IntegrityIssue> Issues)
{
    /// <summary>
    /// Gives an empty issue list, never null, for verdicts that carry no discrepancies.
    /// </summary>
    public static AssetIntegrityReport Of(IntegrityStatus status) => new(status, Array.Empty<IntegrityIssue>());
}
