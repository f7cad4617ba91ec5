using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Import;

/// <summary>
/// The policy that decides which VPM packages a storefront build needs but
/// does not ship.
///
/// A payload carries its assets and their scripts but none of the packages
/// they build on. The policy resolves the referenced package ids against the
/// toolchain: what the detector reports as referenced, minus what ships with
/// the editor, minus what this toolchain installs anyway, installed at the
/// KnownGoodVersions pin. Referenced ids the pin list does not know are
/// reported as unresolved rather than guessed at with a wrong version.
///
/// Pure and stateless apart from reading the catalog.
/// </summary>
public static class PayloadPackagePolicy
{
    /// <summary>
    /// The id prefixes of packages that are present without being installed
    /// for the asset: the editor's own packages and this toolchain's.
    /// </summary>
    private static readonly string[] AlwaysPresentPrefixes = ["com.unity.", "com.vrchat.", "com.telnelin."];

    /// <summary>
    /// The VPM packages a build of this asset needs beyond what ships with it.
    /// A referenced package the toolchain already provides is left to the
    /// toolchain; every other referenced package is installed at its pin, or
    /// named as unresolved when no pin is known.
    /// </summary>
    /// <remarks>
    /// The payload's embedded packages add to the plan: one with a known pin
    /// is installed at that pin, and one that contains scripts brings in the
    /// pinned suppliers of the assemblies those scripts reference that neither
    /// the payload nor the project provides.
    /// </remarks>
    public static PayloadPackagePlan PlanFor(
        DetectionResult? detection,
        KnownGoodVersions versions,
        IReadOnlySet<string>? projectAssemblyGuids = null)
    {
        // A null versions catalog is a caller error, checked before the empty-detection shortcut
        // so it is never masked.
        ArgumentNullException.ThrowIfNull(versions);

        // With nothing referenced and nothing embedded there is no plan to build, so the shared
        // Empty instance is returned.
        if (detection is null ||
            detection.ReferencedPackageIds.Count == 0 && detection.EmbeddedPackages.Count == 0)
            return PayloadPackagePlan.Empty;

        var installs = new Dictionary<string, string>(StringComparer.Ordinal);
        var unresolved = new List<string>();

        // Deduplicating and ordering first makes the unresolved list stable and free of repeats,
        // whatever order the detector reported.
        foreach (var id in detection.ReferencedPackageIds.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal))
        {
            // A package the editor or toolchain already provides is neither installed nor reported
            // as unresolved.
            if (IsAlwaysPresent(id, versions)) continue;
            if (versions.OptionalVpmPackages.TryGetValue(id, out var known))
                installs[id] = known.Version;
            else
                unresolved.Add(id);
        }

        // Embedded-root installs are applied after the referenced ones and overwrite any entry
        // with the same id; both come from the same pin list, so the version matches.
        foreach (var (id, version) in InstallsForEmbeddedRoots(detection, versions, projectAssemblyGuids))
            installs[id] = version;

        return installs.Count == 0 && unresolved.Count == 0
            ? PayloadPackagePlan.Empty
            : new PayloadPackagePlan(installs, unresolved);
    }

    /// <summary>
    /// The packages a payload's embedded packages need installed: an embedded
    /// package with a known pin itself, and otherwise, for one that contains
    /// scripts, every pinned package that supplies an assembly those scripts
    /// reference which the payload's own assemblies and the project's
    /// assemblies do not supply.
    /// </summary>
    private static IEnumerable<(string Id, string Version)> InstallsForEmbeddedRoots(
        DetectionResult detection,
        KnownGoodVersions versions,
        IReadOnlySet<string>? projectAssemblyGuids)
    {
        // Without embedded packages there is no script to supply, so the supplier lookup is never
        // built.
        if (detection.EmbeddedPackages.Count == 0) yield break;

        // Every assembly the payload defines itself, at the top level or in
        // one of its embedded packages.
        var payloadGuids = new HashSet<string>(detection.AssemblyDefinitionGuids, StringComparer.OrdinalIgnoreCase);
        foreach (var embedded in detection.EmbeddedPackages)
            payloadGuids.UnionWith(embedded.AssemblyGuids);

        // An assembly can be supplied by more than one pin, so every supplier
        // of a referenced assembly is installed.
        var suppliers = versions.OptionalVpmPackages
            .SelectMany(kv => kv.Value.SuppliesAssemblyGuids.Select(guid => (guid, kv.Key, kv.Value.Version)))
            .ToLookup(s => s.guid, s => (s.Key, s.Version), StringComparer.OrdinalIgnoreCase);

        // Ordering by id keeps the yielded installs deterministic across runs.
        foreach (var embedded in detection.EmbeddedPackages.OrderBy(p => p.Id, StringComparer.OrdinalIgnoreCase))
        {
            if (versions.OptionalVpmPackages.TryGetValue(embedded.Id, out var known))
            {
                // A pinned embedded package is installed whole, so its own script references are
                // not chased further.
                yield return (embedded.Id, known.Version);
                continue;
            }
            // A package without scripts references no assemblies, and an always-present one gets
            // its dependencies from the toolchain.
            if (embedded.ScriptCount == 0 || IsAlwaysPresent(embedded.Id, versions)) continue;
            foreach (var guid in embedded.AssemblyReferenceGuids.Distinct(StringComparer.OrdinalIgnoreCase)
                         .Order(StringComparer.Ordinal))
            {
                // An assembly the payload or the project already defines needs no supplier; a null
                // project set means nothing is known to be provided there.
                if (payloadGuids.Contains(guid) ||
                    (projectAssemblyGuids?.Contains(guid) ?? false)) continue;
                // An assembly with no pinned supplier yields nothing here and is not reported as
                // unresolved.
                foreach (var supplier in suppliers[guid])
                    yield return supplier;
            }
        }
    }

    /// <summary>
    /// The assembly GUIDs supplied by the pinned packages among the given ids.
    /// Empty when none of the ids has a pin.
    /// </summary>
    public static IReadOnlySet<string> SuppliedAssemblyGuids(
        IEnumerable<string> packageIds,
        KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(packageIds);
        ArgumentNullException.ThrowIfNull(versions);

        // Case-insensitive, matching the GUID comparisons used when planning embedded roots.
        var guids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var id in packageIds)
            if (versions.OptionalVpmPackages.TryGetValue(id, out var known))
                guids.UnionWith(known.SuppliesAssemblyGuids);
        return guids;
    }

    /// <summary>
    /// Whether the package is present without being installed for the asset:
    /// pinned by the toolchain itself, or under one of the always-present
    /// prefixes.
    /// </summary>
    public static bool IsAlwaysPresent(string packageId, KnownGoodVersions versions)
    {
        ArgumentException.ThrowIfNullOrEmpty(packageId);
        ArgumentNullException.ThrowIfNull(versions);

        // Toolchain pins count as present even when their id falls outside the listed prefixes.
        return versions.VpmPackages.ContainsKey(packageId) ||
               AlwaysPresentPrefixes.Any(prefix => packageId.StartsWith(prefix, StringComparison.Ordinal));
    }
}
