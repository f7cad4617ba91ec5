using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>What a payload's shader dependencies mean for its import: which bundled shader copies are
/// left out, and whether its Poiyomi materials may need upgrading to the pinned Poiyomi.</summary>
public static class ShaderDependencyPolicy
{
    /// <summary>The VPM package that ships a shader family, or null when it has none.</summary>
    public static string? VpmPackageIdFor(ShaderFamily family) => family switch
    {
        ShaderFamily.Poiyomi => "com.poiyomi.toon",
        ShaderFamily.LilToon => "jp.lilxyzw.liltoon",
        _ => null,
    };

    /// <summary>
    /// The payload roots of the shader copies bundled in <paramref name="packageRelativePath"/>
    /// whose package resolves itself from the project's manifest; they are left out of the import.
    /// </summary>
    public static IReadOnlyList<string> StripRootsFor(string? packageRelativePath, DetectionResult? detection)
    {
        if (detection is null || packageRelativePath is null)
        {
            return [];
        }

        return
        [
            .. detection.ShaderDependencies
                .Where(d => d.Kind == ShaderDependencyKind.BundledPackage
                    && (d.PackagePath is null || string.Equals(d.PackagePath, packageRelativePath, StringComparison.OrdinalIgnoreCase)))
                .SelectMany(d => d.PayloadRoots)
                .Distinct(StringComparer.OrdinalIgnoreCase),
        ];
    }

    /// <summary>
    /// One advisory per shader family the payload depends on, checked in order: an unknown family; a Pro
    /// edition; a family with no package (converted to lilToon); a package with no pin; a bundled copy that
    /// is left out; a Poiyomi version other than the pin, or none (variant mismatch); another family's older
    /// version (stale). A family at its pinned version gives nothing.
    /// </summary>
    public static IEnumerable<ShaderAdvisory> AdvisoriesFor(DetectionResult? detection, IReadOnlyDictionary<string, string> vpmPackages)
    {
        ArgumentNullException.ThrowIfNull(vpmPackages);
        foreach (var dependency in (detection?.ShaderDependencies ?? []).DistinctBy(d => d.Family))
        {
            var family = dependency.Family;
            if (family == ShaderFamily.Unknown)
            {
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Unknown, family, dependency.Version, null);
                continue;
            }

            if (dependency.IsPro)
            {
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Pro, family, dependency.Version, null);
                continue;
            }

            if (VpmPackageIdFor(family) is not { } packageId)
            {
                vpmPackages.TryGetValue(VpmPackageIdFor(ShaderFamily.LilToon)!, out var lilToon);
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Converted, family, dependency.Version, lilToon);
                continue;
            }

            if (!vpmPackages.TryGetValue(packageId, out var pin))
            {
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Unpinned, family, dependency.Version, null);
                continue;
            }

            if (dependency.Kind == ShaderDependencyKind.BundledPackage)
            {
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Stripped, family, dependency.Version, pin);
                continue;
            }

            var known = Version.TryParse(dependency.Version, out var version);
            var pinned = Version.TryParse(pin, out var pinnedVersion) ? pinnedVersion : null;
            if (family == ShaderFamily.Poiyomi)
            {
                if (!known || pinned is null || version != pinned)
                    yield return new ShaderAdvisory(ShaderAdvisoryKind.VariantMismatch, family, dependency.Version, pin);
            }
            else if (known && pinned is not null && version < pinned)
            {
                yield return new ShaderAdvisory(ShaderAdvisoryKind.Stale, family, dependency.Version, pin);
            }
        }
    }

    /// <summary>
    /// Whether the payload's Poiyomi materials may be older than the pinned Poiyomi: it depends on
    /// Poiyomi at a version below the pin, or at a version nobody knows.
    /// </summary>
    public static bool MayNeedPoiyomiUpgrade(DetectionResult? detection, IReadOnlyDictionary<string, string> vpmPackages)
    {
        ArgumentNullException.ThrowIfNull(vpmPackages);
        var poiyomi = detection?.ShaderDependencies.Where(d => d.Family == ShaderFamily.Poiyomi).ToList() ?? [];
        if (poiyomi.Count == 0)
        {
            return false;
        }

        if (!vpmPackages.TryGetValue(VpmPackageIdFor(ShaderFamily.Poiyomi)!, out var pin) || !Version.TryParse(pin, out var pinned))
        {
            return true;
        }

        return poiyomi.Any(d => d.Version is null || !Version.TryParse(d.Version, out var version) || version < pinned);
    }
}
