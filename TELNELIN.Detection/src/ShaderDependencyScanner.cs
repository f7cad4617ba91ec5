using System.Text;
using System.Text.RegularExpressions;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

/// <summary>
/// Finds the toon-shader families an extracted avatar bundle depends on and the version each one can be pinned to.
/// Dependency packages, product packages and loose top-level files are all scanned. The findings are merged per
/// family, kind and package.
/// </summary>
public static partial class ShaderDependencyScanner
{
    /// <summary>
    /// Materials examined per package while reading which shader they reference. This keeps a package with
    /// thousands of assets from costing a stream pass for each one.
    /// </summary>
    private const int MaxMaterialsPerPackage = 48;

    private const int MaxMaterialChars = 16 * 1024;
    private const int MaxVersionSourceChars = 128 * 1024;

    // ── Scan ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Collects the shader dependencies of the surveyed bundle. It reads the skipped dependency packages, the
    /// surveyed packages with their materials, and the loose top-level files.
    /// </summary>
    public static IReadOnlyList<ShaderDependency> Scan(string path, ExtractedAssetSurvey survey)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(survey);

        // A path naming an existing file is taken to sit inside the bundle, so its directory
        // becomes the root. Any other path is used as the root itself, and all relative package
        // paths are combined with it.
        var root = File.Exists(path) ? Path.GetDirectoryName(Path.GetFullPath(path)) : Path.GetFullPath(path);

        var findings = new List<ShaderDependency>();

        foreach (var relativePath in survey.SkippedDependencyPackages)
            ScanBundledPackage(root, relativePath, findings);

        foreach (var package in survey.Packages)
            ScanProductPackage(root, package, findings);

        ScanLoosePayloads(root, survey.TopLevelNames, findings);

        return Merge(findings);
    }

    /// <summary>
    /// A shader package that was kept out of the import, read from its path listing only. The family named in the
    /// file name is reported even when the package carries no payload for it. Each payload root found is reported
    /// with its own version.
    /// </summary>
    private static void ScanBundledPackage(string root, string relativePath, List<ShaderDependency> findings)
    {
        var fileName = Path.GetFileName(relativePath);
        var family = FamilyFromFileName(fileName, out var markerVersion);

        var paths = UnityPackage.TryReadPaths(Path.Combine(root, relativePath));
        var payloads = paths is null ? [] : FindPayloadRoots(paths.Values);
        var isPro = IsProName(fileName);

        if (family == ShaderFamily.Unknown && payloads.Count == 0)
            return; // not a shader package

        // The family named by the file name is added on its own only when no payload root of that
        // family was found. Otherwise the payload loop below reports it with its roots, and this
        // would add a second, rootless entry.
        if (family != ShaderFamily.Unknown && !payloads.Any(p => p.Family == family))
            findings.Add(new ShaderDependency
            {
                Family = family,
                Version = markerVersion ?? (paths is null ? null : VersionFromPackage(family, paths, Path.Combine(root, relativePath))),
                Kind = ShaderDependencyKind.BundledPackage,
                PackagePath = relativePath,
                IsPro = isPro
            });

        foreach (var payload in payloads)
            findings.Add(new ShaderDependency
            {
                Family = payload.Family,
                Version = (payload.Family == family ? markerVersion : null) ?? VersionFromPackage(payload.Family, paths!, Path.Combine(root, relativePath)),
                Kind = ShaderDependencyKind.BundledPackage,
                PackagePath = relativePath,
                PayloadRoots = [.. payload.Roots],
                IsPro = payload.IsPro || (payload.Family == family && isPro)
            });
    }

    private static void ScanProductPackage(string root, PackageSurvey package, List<ShaderDependency> findings)
    {
        var fileName = Path.GetFileName(package.RelativePath);
        var family = FamilyFromFileName(fileName, out var markerVersion);
        var packageFile = Path.Combine(root, package.RelativePath);
        var payloads = FindPayloadRoots(package.Paths.Values);

        foreach (var payload in payloads)
        {
            // A version in the file name takes precedence. The package's own contents are only
            // read when the name gives none.
            var version = payload.Family == family ? markerVersion : null;
            version ??= VersionFromPackage(payload.Family, package.Paths, packageFile);

            findings.Add(new ShaderDependency
            {
                Family = payload.Family,
                Kind = payload.Family == family ? ShaderDependencyKind.BundledPackage : ShaderDependencyKind.EmbeddedPayload,
                PackagePath = package.RelativePath,
                PayloadRoots = [.. payload.Roots],
                Version = version,
                IsPro = payload.IsPro || (payload.Family == family && IsProName(fileName))
            });
        }

        // Materials whose shader GUID is neither shipped in the package nor a
        // known shader are reported against the family the file name names.
        if (ScanMaterialReferences(packageFile, package.RelativePath, package.Paths, payloads, findings) is { Unknown: > 0 } references)
            findings.Add(new ShaderDependency
            {
                Family = family,
                Version = family == ShaderFamily.Unknown ? null : markerVersion,
                Kind = ShaderDependencyKind.MaterialRequirement,
                PackagePath = package.RelativePath,
                MaterialCount = references.Unknown,
                IsPro = family != ShaderFamily.Unknown && IsProName(fileName)
            });
    }

    /// <summary>
    /// Classifies the package's materials by the shader GUID that their m_Shader line names. A GUID shipped in the
    /// package counts as an embedded copy, and locked copies are also counted on their own. A known shader GUID
    /// counts as a reference to that family. Any other GUID counts as unknown.
    /// </summary>
    private static MaterialReferenceScan ScanMaterialReferences(
        string packageFile,
        string relativePath,
        IReadOnlyDictionary<string, string> paths,
        IReadOnlyList<PayloadRoot> payloads,
        List<ShaderDependency> findings)
    {
        // Keys are asset GUIDs and values are project paths. Only the first MaxMaterialsPerPackage
        // .mat entries, in dictionary order, are kept, so the counts below can be lower than the
        // package's real material count.
        var materialPaths = paths
            .Where(kv => kv.Value.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
            .Take(MaxMaterialsPerPackage)
            .Select(kv => kv.Key)
            .ToHashSet();
        // With no materials, the default result has Unknown = 0, so the caller adds no
        // MaterialReference entry.
        if (materialPaths.Count == 0)
            return default;

        var required = new Dictionary<ShaderFamily, (string? Version, bool IsPro, int Count)>();
        var embedded = new Dictionary<ShaderFamily, (int Materials, int Locked)>();
        var unknown = 0;

        UnityPackage.StreamAssets(packageFile, materialPaths, (pathName, stream) =>
        {
            if (ReadShaderGuid(stream) is not { } guid)
                return; // no m_Shader line in the head - not a material

            // A GUID shipped in this package is checked before the known-GUID table. The package's
            // own copy of a shader counts as embedded even when its GUID is also a known shader
            // GUID.
            if (paths.TryGetValue(guid, out var shipped))
            {
                var payload = payloads.FirstOrDefault(p => p.Roots.Any(r => IsUnder(shipped, r)));
                var locked = ExtractedAssetSurvey.IsLockedShaderPath(shipped);
                // A shader outside every payload root has a family only when its path is a locked
                // shader path. A locked shader that cannot be classified is still counted, under
                // ShaderFamily.Unknown.
                var family = payload?.Family
                    ?? (locked ? ShaderFamilies.Classify(shipped) : ShaderFamily.Unknown);
                if (family != ShaderFamily.Unknown || locked)
                {
                    var counts = embedded.GetValueOrDefault(family);
                    embedded[family] = (counts.Materials + 1, counts.Locked + (locked ? 1 : 0));
                }

                return;
            }

            if (ShaderGuids.TryGet(guid, out var marker))
            {
                var counts = required.GetValueOrDefault(marker.Family);
                // The first version seen for a family is kept, and later materials only add to the
                // count and can set IsPro.
                required[marker.Family] = (counts.Version ?? marker.Version, counts.IsPro || marker.IsPro, counts.Count + 1);
            }
            else
            {
                unknown++;
            }
        });

        foreach (var ((family, (version, isPro, count)), _) in from kv in required select (kv, 0))
            findings.Add(new ShaderDependency
            {
                Family = family,
                Version = version,
                Kind = ShaderDependencyKind.MaterialRequirement,
                PackagePath = relativePath,
                MaterialCount = count,
                IsPro = isPro
            });

        foreach (var ((family, (count, lockedCount)), _) in from kv in embedded select (kv, 0))
            findings.Add(new ShaderDependency
            {
                Family = family,
                Kind = ShaderDependencyKind.EmbeddedPayload,
                PackagePath = relativePath,
                MaterialCount = count,
                LockedMaterialCount = lockedCount
            });

        return new MaterialReferenceScan(unknown);
    }

    private readonly record struct MaterialReferenceScan(int Unknown);

    /// <summary>
    /// Payload roots among the loose top-level files. For lilToon the version is read from lilConstants.cs on disk.
    /// For every other family, or when that file is missing, the version comes from the paths.
    /// </summary>
    private static void ScanLoosePayloads(string root, IReadOnlyList<string> diskNames, List<ShaderDependency> findings)
    {
        foreach (var payload in FindPayloadRoots(diskNames))
        {
            string? version = null;
            if (payload.Family == ShaderFamily.LilToon
                && diskNames.FirstOrDefault(n => NormalizeSeparators(n)
                    .EndsWith("lilToon/Editor/lilConstants.cs", StringComparison.OrdinalIgnoreCase)) is { } constants)
            {
                version = TryReadLilToonVersion(() => File.OpenRead(Path.Combine(root, constants)));
            }

            version ??= VersionFromPaths(payload.Family, diskNames);

            findings.Add(new ShaderDependency
            {
                Family = payload.Family,
                Version = version,
                Kind = ShaderDependencyKind.EmbeddedPayload,
                PayloadRoots = [.. payload.Roots],
                IsPro = payload.IsPro
            });
        }
    }

    // ── Payload roots ────────────────────────────────────────────────────────

    /// <summary>
    /// Groups project paths into payload roots per family. A root counts only if it holds shader source. A Poiyomi
    /// root is Pro when one of its paths has a Shaders/&lt;version&gt;/Pro/ segment.
    /// </summary>
    internal static List<PayloadRoot> FindPayloadRoots(IEnumerable<string> projectPaths)
    {
        var byRoot = new Dictionary<(ShaderFamily Family, string Root), (bool HasClean, bool HasPro)>();

        foreach (var raw in projectPaths)
        {
            var normalized = NormalizeSeparators(raw);
            // The pattern fails for a null result, so paths outside any family directory are
            // skipped.
            if (PayloadRootOf(normalized) is not (var family, var root))
                continue;

            var counts = byRoot.GetValueOrDefault((family, root));
            // A root is remembered even before a shader source file under it is seen. Only the
            // HasClean flag decides later whether it counts.
            byRoot[(family, root)] = (counts.HasClean || IsShaderSource(normalized), counts.HasPro || (family == ShaderFamily.Poiyomi && PoiyomiProSegmentPattern().IsMatch(normalized)));
        }

        // Roots holding no shader source are dropped. All remaining roots of one family merge into
        // a single PayloadRoot, sorted case-insensitively, which is Pro if any of them is.
        return byRoot
            .Where(kv => kv.Value.HasClean)
            .GroupBy(kv => kv.Key.Family)
            .Select(g => new PayloadRoot(
                g.Key,
                [.. g.Select(kv => kv.Key.Root).OrderBy(r => r, StringComparer.OrdinalIgnoreCase)],
                g.Any(kv => kv.Value.HasPro)))
            .ToList();
    }

    /// <summary>
    /// Which family a project path is a payload root of, and the path up to and including that family's directory
    /// segment.
    /// </summary>
    private static (ShaderFamily Family, string Root)? PayloadRootOf(string normalized)
    {
        var segments = normalized.Split('/');
        // The last segment is the file name and is never itself a root. The outermost matching
        // directory wins. For example, "Assets/_PoiyomiShaders/Shaders/9.0.57/Pro/A.shader" gives
        // the root "Assets/_PoiyomiShaders".
        for (var i = 0; i < segments.Length - 1; i++)
        {
            var family = segments[i] switch
            {
                var s when s.Equals("lilToon", StringComparison.OrdinalIgnoreCase) => ShaderFamily.LilToon,
                var s when s.Equals("_PoiyomiShaders", StringComparison.OrdinalIgnoreCase)
                        || s.Equals("_PoiyomiToonShaders", StringComparison.OrdinalIgnoreCase) => ShaderFamily.Poiyomi,
                // Individual UCTS_* files directly under a Toon directory are matched by their file name, since
                // other families also ship under a bare "Toon" segment.
                var s when s.Equals("UnityChanToonShader", StringComparison.OrdinalIgnoreCase)
                        || s.Equals("UnityChanToonShaderVer2", StringComparison.OrdinalIgnoreCase)
                        || (s.Equals("Toon", StringComparison.Ordinal) && Path.GetFileName(normalized).StartsWith("UCTS_", StringComparison.OrdinalIgnoreCase)) => ShaderFamily.Uts,
                var s when s.Equals("SunaoShader", StringComparison.OrdinalIgnoreCase) => ShaderFamily.Sunao,
                _ => ShaderFamily.Unknown
            };
            if (family == ShaderFamily.Unknown)
                continue;

            // segments[..(i + 1)] keeps the family segment. In "Assets/lilToon/Shader/x.shader", i
            // = 1, so the root is "Assets/lilToon".
            return (family, string.Join('/', segments[..(i + 1)]));
        }

        return null;
    }

    // ── Versions ─────────────────────────────────────────────────────────────

    /// <summary>
    /// The version a package's payload claims. For lilToon it is read from the lilConstants.cs inside the package.
    /// For every other family, or when that file gives nothing, it comes from the paths.
    /// </summary>
    private static string? VersionFromPackage(ShaderFamily family, IReadOnlyDictionary<string, string> paths, string packageFile)
    {
        if (family == ShaderFamily.LilToon)
            if (paths.FirstOrDefault(kv => NormalizeSeparators(kv.Value)
                    .EndsWith("lilToon/Editor/lilConstants.cs", StringComparison.OrdinalIgnoreCase)) is { Key: not null } exact)
            {
                string? version = null;
                // Only the lilConstants.cs entry is streamed, and the callback sets version only
                // if the pattern matched.
                UnityPackage.StreamAssets(packageFile, new HashSet<string> { exact.Key }, (_, stream) => version = TryReadLilToonVersion(stream));
                if (version is not null)
                    return version;
            }

        return VersionFromPaths(family, paths.Values);
    }

    /// <summary>
    /// Poiyomi versions are compared as System.Version, not as text. Given the segments
    /// Shaders/8.1.166/ and Shaders/9.0.57/, the result is "9.0.57". Segments with more than four
    /// parts fail Version.TryParse and are ignored.
    /// </summary>
    private static string? VersionFromPaths(ShaderFamily family, IEnumerable<string> projectPaths)
    {
        // Only Poiyomi names its version in the path: the highest
        // Shaders/<version>/ segment wins.
        return family switch
        {
            ShaderFamily.Poiyomi => projectPaths
                .Select(p => PoiyomiVersionSegmentPattern().Match(NormalizeSeparators(p)))
                .Where(m => m.Success && Version.TryParse(m.Groups[1].Value, out _))
                .Select(m => Version.Parse(m.Groups[1].Value))
                .Max()?.ToString(),

            _ => null
        };
    }

    /// <summary>
    /// An unreadable file yields null, so the caller falls back to the version in the paths.
    /// </summary>
    private static string? TryReadLilToonVersion(Func<Stream> open)
    {
        try
        {
            using var stream = open();
            return TryReadLilToonVersion(stream);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string? TryReadLilToonVersion(Stream stream)
    {
        // leaveOpen keeps the stream open for whoever supplied it. The -1 buffer size selects the
        // StreamReader default.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, -1, leaveOpen: true);
        var text = ReadCapped(reader, MaxVersionSourceChars);
        return LilToonVersionPattern().Match(text) is { Success: true } match ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// The shader GUID from the m_Shader line of a material asset. Only the first <see cref="MaxMaterialChars"/>
    /// characters of the file are read.
    /// </summary>
    private static string? ReadShaderGuid(Stream stream)
    {
        // Reading stops at the cap, so an m_Shader line beyond the first MaxMaterialChars
        // characters is not found and the asset is treated as not a material.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, -1, leaveOpen: true);
        var text = ReadCapped(reader, MaxMaterialChars);
        return MaterialShaderPattern().Match(text) is { Success: true } match ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Read may return fewer characters than asked for, so the loop keeps reading until the cap or
    /// the end of input. The result is never longer than maxChars.
    /// </summary>
    private static string ReadCapped(TextReader reader, int maxChars)
    {
        var buffer = new char[maxChars];
        var read = 0;
        int count;
        while (read < maxChars && (count = reader.Read(buffer, read, maxChars - read)) > 0)
            read += count;
        return new string(buffer, 0, read);
    }

    // ── Family from a file name ──────────────────────────────────────────────

    /// <summary>
    /// The shader family a package file name names, if any. The text after the family tag is checked with
    /// <see cref="TrailingVersionPattern"/>, and a match there gives the version.
    /// </summary>
    internal static ShaderFamily FamilyFromFileName(string fileName, out string? version)
    {
        version = null;
        var name = Path.GetFileNameWithoutExtension(fileName);

        // The first pattern that matches decides the family, so the order of FileNamePatterns
        // matters when a name could match two families.
        foreach (var (pattern, family) in FileNamePatterns)
        {
            var match = pattern.Match(name);
            if (!match.Success)
                continue;

            // Only text after the family tag is searched for a version. For
            // "Poiyomi_Toon_V9.0.57", the tag "Poiyomi_Toon" leaves "_V9.0.57", which gives
            // "9.0.57". Up to twelve letters or separators may come between the tag and the
            // number.
            var tail = name[(match.Index + match.Length)..];
            var numeric = TrailingVersionPattern().Match(tail);
            if (numeric.Success)
                version = numeric.Groups[1].Value;

            return family;
        }

        return ShaderFamily.Unknown;
    }

    /// <summary>
    /// pro must stand as its own token, so names such as "product" do not count as Pro.
    /// </summary>
    private static bool IsProName(string fileName) => ProNamePattern().IsMatch(Path.GetFileNameWithoutExtension(fileName));

    private static bool IsShaderSource(string normalized) =>
        normalized.EndsWith(".shader", StringComparison.OrdinalIgnoreCase)
        || normalized.EndsWith(".cginc", StringComparison.OrdinalIgnoreCase)
        || normalized.EndsWith(".hlsl", StringComparison.OrdinalIgnoreCase)
        || normalized.EndsWith(".lilinternal", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The trailing "/" keeps a sibling such as "Assets/lilToonExtra" from counting as under
    /// "Assets/lilToon".
    /// </summary>
    private static bool IsUnder(string normalizedPath, string root) =>
        NormalizeSeparators(normalizedPath).StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);

    private static string NormalizeSeparators(string path) => path.Replace('\\', '/');

    // ── Merge ────────────────────────────────────────────────────────────────

    private static IReadOnlyList<ShaderDependency> Merge(List<ShaderDependency> findings) =>
        [.. findings.GroupBy(f => (f.Family, f.Kind, f.PackagePath))
            .Select(g => new ShaderDependency
            {
                Family = g.Key.Family,
                Kind = g.Key.Kind,
                PackagePath = g.Key.PackagePath,
                Version = g.Select(f => f.Version).FirstOrDefault(v => v != null),
                PayloadRoots = [.. g.SelectMany(f => f.PayloadRoots).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase)],
                IsPro = g.Any(f => f.IsPro),
                MaterialCount = g.Sum(f => f.MaterialCount),
                LockedMaterialCount = g.Sum(f => f.LockedMaterialCount)
            })
            .OrderBy(f => f.Family)
            .ThenBy(f => f.Kind)
            .ThenBy(f => f.PackagePath, StringComparer.OrdinalIgnoreCase)];

    internal sealed record PayloadRoot(ShaderFamily Family, IReadOnlyList<string> Roots, bool IsPro);

    [GeneratedRegex(@"lil[\s_\-\.]?toon", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex LilToonNamePattern();

    [GeneratedRegex(@"poiyomi([\s_\-\.]+(pro|toon))?|poi[\s_\-\.]+(pro|toon)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PoiyomiNamePattern();

    /// <summary>
    /// The word boundaries keep "uts" inside longer words, such as "outs", from matching. "ucts"
    /// only needs a boundary in front.
    /// </summary>
    [GeneratedRegex(@"unity[\s_\-\.]?chan[\s_\-\.]?toon|\bucts|\buts2?\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex UtsNamePattern();

    [GeneratedRegex(@"sunao", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SunaoNamePattern();

    /// <summary>
    /// The lazy prefix takes the shortest lead-in, and the version needs two to four numeric parts,
    /// such as 1.7 or 1.7.3.2.
    /// </summary>
    [GeneratedRegex(@"^[\s_\-\.a-zA-Z]{0,12}?v?(\d+(?:\.\d+){1,3})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TrailingVersionPattern();

    [GeneratedRegex(@"(?:^|[\s_\.\-])pro(?:[\s_\.\-]|$)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ProNamePattern();

    /// <summary>
    /// Only a 32-digit hex GUID is captured. A material whose shader has no GUID on that line does
    /// not match.
    /// </summary>
    [GeneratedRegex(@"m_Shader:\s*\{\s*fileID:\s*-?\d+\s*,\s*guid:\s*([0-9a-fA-F]{32})", RegexOptions.CultureInvariant)]
    private static partial Regex MaterialShaderPattern();

    [GeneratedRegex(@"currentVersionName\s*=\s*""([^""]+)""", RegexOptions.CultureInvariant)]
    private static partial Regex LilToonVersionPattern();

    /// <summary>
    /// The version segment can be at the start or after any slash. The Pro pattern below needs a
    /// slash before Shaders.
    /// </summary>
    [GeneratedRegex(@"(?:^|/)Shaders/(\d+(?:\.\d+)+)/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PoiyomiVersionSegmentPattern();

    [GeneratedRegex(@"/Shaders/\d+(?:\.\d+)+/Pro/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PoiyomiProSegmentPattern();

    private static readonly (Regex Pattern, ShaderFamily Family)[] FileNamePatterns =
    [
        (LilToonNamePattern(), ShaderFamily.LilToon),
        (PoiyomiNamePattern(), ShaderFamily.Poiyomi),
        (UtsNamePattern(), ShaderFamily.Uts),
        (SunaoNamePattern(), ShaderFamily.Sunao)
    ];
}
