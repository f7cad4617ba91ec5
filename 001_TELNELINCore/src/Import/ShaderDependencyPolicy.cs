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
