using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Import;

/// <summary>
/// What becomes of each package a payload embeds (its own <c>Packages/&lt;id&gt;</c> copy) when the
/// payload is imported into a project: kept, or stripped because the project or a pinned package
/// already supplies its assemblies, or because it references assemblies nothing can supply.
/// </summary>
public static class EmbeddedPackagePolicy
{
    /// <summary>
    /// The decisions for the embedded packages carried by <paramref name="packageRelativePath"/>
    /// (every one when it is null).
    /// </summary>
    public static IReadOnlyList<EmbeddedPackageDecision> DecideFor(
        DetectionResult? detection,
        string? packageRelativePath,
        IReadOnlySet<string>? projectAssemblyGuids,
        KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);
        if (detection is null || detection.EmbeddedPackages.Count == 0)
        {
            return [];
        }

        var project = projectAssemblyGuids ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var embedded = detection.EmbeddedPackages
            .Where(p => packageRelativePath is null || string.Equals(p.PackagePath, packageRelativePath, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // What the payload and the pins bring along answers references as well as the project does.
        var supplied = new HashSet<string>(detection.EmbeddedPackages.SelectMany(p => p.AssemblyGuids), StringComparer.OrdinalIgnoreCase);
        supplied.UnionWith(PayloadPackagePolicy.SuppliedAssemblyGuids(versions.OptionalVpmPackages.Keys, versions));
        supplied.UnionWith(project);

        var decisions = new List<EmbeddedPackageDecision>();
        foreach (var package in embedded)
        {
            if (package.AssemblyGuids.Any(project.Contains) || versions.OptionalVpmPackages.ContainsKey(package.Id))
            {
                decisions.Add(new EmbeddedPackageDecision(package, EmbeddedPackageOutcome.StrippedProjectSupplies, []));
                continue;
            }

            var unresolved = package.AssemblyReferenceGuids.Where(g => !supplied.Contains(g))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            decisions.Add(new EmbeddedPackageDecision(package,
                unresolved.Count > 0 ? EmbeddedPackageOutcome.StrippedUnresolvedReference : EmbeddedPackageOutcome.Kept,
                unresolved));
        }

        return decisions;
    }

    /// <summary>The roots (<c>Packages/&lt;id&gt;</c>) of the stripped packages.</summary>
    public static IReadOnlyList<string> StripRootsFor(IReadOnlyList<EmbeddedPackageDecision> decisions)
    {
        ArgumentNullException.ThrowIfNull(decisions);
        return [.. decisions.Where(d => d.Stripped).Select(d => d.Package.RootPath()).Distinct(StringComparer.OrdinalIgnoreCase)];
    }
}
