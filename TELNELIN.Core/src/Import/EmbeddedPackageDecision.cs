using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// The decision made for one embedded package of a downloaded archive.
/// </summary>
/// <param name="Package">The embedded package the decision is about.</param>
/// <param name="Outcome">Whether it was kept and why.</param>
/// <param name="UnresolvedGuids">GUIDs the decision depended on that could not be resolved.</param>
public sealed record EmbeddedPackageDecision(
    EmbeddedPackage Package,
    EmbeddedPackageOutcome Outcome,
    IReadOnlyList<string> UnresolvedGuids)
{
    /// <summary>True when the outcome is anything other than the default one.</summary>
    public bool Stripped => Outcome != default;
}
