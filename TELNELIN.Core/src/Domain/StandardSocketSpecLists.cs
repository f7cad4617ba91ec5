using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Domain;

/// <summary>Domain standard-socket set, wired scene choice, and worn outfit paths to bridge wire values.</summary>
public static class StandardSocketSpecLists
{
    /// <summary>
    /// This id is the key looked up in known-good OptionalVpmPackages; changing it makes
    /// ConfiguratorPackage throw unless the curation file changes too.
    /// </summary>
    public const string ConfiguratorPackageId = "wholesomevr.sps-configurator";

    /// <summary>The wire request for generating every name of the set.</summary>
    public static BridgeStandardSocketRequest Build(StandardSocketSet set, AvatarProject project) =>
        Build(set, set.Names, project);

    /// <summary>
    /// The wire request for a set generation: the names the caller chose to generate, the set's media fields, and the
    /// project's worn outfit paths — built in one place so every apply, dry-run, and verify path ships the same request shape.
    /// </summary>
    public static BridgeStandardSocketRequest Build(StandardSocketSet set, IEnumerable<string> names, AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(set);
        ArgumentNullException.ThrowIfNull(names);
        ArgumentNullException.ThrowIfNull(project);

        // Names are copied, so later changes to the caller's sequence don't reach the request, and
        // their order is kept.
        return new BridgeStandardSocketRequest(
            [.. names],
            set.SoundEffects,
            set.BodyMeshPath,
            set.HeadMeshPath,
            set.BlowjobBlendshape,
            set.PussyBlendshape,
            set.AnalBlendshape,
            ExcludedPaths(project));
    }

    /// <summary>
    /// The worn outfit paths the set generation excludes — every distinct non-empty applied-outfit scene path, duplicate paths collapsed.
    /// </summary>
    public static IReadOnlyList<string> ExcludedPaths(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return project.AppliedOutfits
            .Select(o => o.ScenePath())
            .Where(path => path.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The pinned optional VPM package, at the version known-good curation gives it.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ConfiguratorPackage(KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);

        // A missing curation entry is an error rather than a silent omission, since the package
        // version can't be guessed.
        if (!versions.OptionalVpmPackages.TryGetValue(ConfiguratorPackageId, out KnownGoodVersions.OptionalVpmPackage? package))
            throw new InvalidOperationException($"known-good.json does not curate {ConfiguratorPackageId}");

        // Single-entry map keyed by the package id, ready to merge with other package pins.
        return new Dictionary<string, string>(StringComparer.Ordinal) { [ConfiguratorPackageId] = package.Version };
    }
}
