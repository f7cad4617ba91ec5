namespace TELNELIN.Core.Import;

/// <summary>
/// Where each payload file is moved: into the folder its owning package installs to.
/// </summary>
/// <param name="Install">Payload path → package-relative install folder.</param>
/// <param name="Unknown">Payload files no package names.</param>
public sealed record PayloadPackagePlan(
    IReadOnlyDictionary<string, string> Install,
    IReadOnlyList<string> Unknown)
{
    /// <summary>
    /// Its Install map compares keys ordinally, matching the comparer used by UnknownOf.
    /// </summary>
    public static readonly PayloadPackagePlan Empty = new(
        new Dictionary<string, string>(StringComparer.Ordinal), Array.Empty<string>());

    /// <summary>True when the plan neither installs nor leaves any payload file.</summary>
    public bool IsEmpty => this.Install.Count == 0 && this.Unknown.Count == 0;

    /// <summary>Distinct unknown payload files across a set of plans, in a stable order.</summary>
    public static IReadOnlyList<string> UnknownOf(IEnumerable<PayloadPackagePlan> plans)
    {
        // A null set throws, while an empty set yields an empty list.
        ArgumentNullException.ThrowIfNull(plans);

        // Materialized and sorted ordinally, so the result is the same whatever order the plans
        // arrive in. For example, "b", "a", "b" becomes "a", "b".
        return [.. plans.SelectMany(static p => p.Unknown)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)];
    }
}
