using TELNELIN.Core.Domain;
using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>
/// What DetectionService needs to know about a folder that has no VRChat signature.
/// Reads a bounded number of <c>.unitypackage</c> files: their catalog plus the prefab,
/// scene, mesh, assembly definition and script assets it needs, so multi-megabyte
/// packages stay cheap.
///
/// Not a parser: we look for the names a target avatar actually has, and we never walk a
/// whole asset graph. The limits below are what make it safe on a bad input, not just
/// what makes it polite.
/// </summary>
public sealed partial class ExtractedAssetSurvey
{
    // Limits keep this cheap and finite. When one of them is hit, AvatarScanCapped is set
    // so the counts read as a floor rather than a total.
    private const int MaxDiskNames = 20000;
    private const int MaxPackages = 16;
    private const int MaxPrefabsPerPackage = 40;
    private const int MaxReferencedPackageIds = 32;
    internal const int MaxFbxPerPackage = 12;
    private const int MaxScenesPerPackage = 4;
    private const int MaxLooseFbx = 8;
    private const int MaxUnresolvedGuidSample = 64;
    // A material package may carry an incidental mesh: it stays a material package while
    // it holds at least this many materials and textures per mesh.
    private const int IncidentalMeshRatio = 10;

    /// <summary>Every extracted name, bounded, including the paths listed inside packages.</summary>
    public required IReadOnlyList<string> AllNames { init; get; }

    /// <summary>
    /// Names on disk, without skipped dependency packages and without companion
    /// material packages.
    /// </summary>
    public required IReadOnlyList<string> TopLevelNames { init; get; }
    public required IReadOnlyList<PackageSurvey> Packages { init; get; }
    public required IReadOnlyList<string> SkippedDependencyPackages { init; get; }
    public IReadOnlyList<string> CompanionMaterialPackages { init; get; } = [];
    public IReadOnlyList<string> CompanionPackageEvidence { init; get; } = [];
    public IReadOnlyList<string> CompanionPackageProbeAssets { init; get; } = [];
    public int ReferencedMaterialGuids { init; get; }
    public int MaterialGuidsResolvedInMain { init; get; }
    public int MaterialGuidsResolvedInCompanion { init; get; }
    public int MaterialGuidsUnresolved { init; get; }
    public IReadOnlyList<string> UnresolvedMaterialGuids { init; get; } = [];
    public required FbxNames FbxNames { init; get; }
    public int LoosePrefabCount { init; get; }
    public int LooseFbxCount { init; get; }
    public int LooseTextureCount { init; get; }
    public int ShaderFileCount { init; get; }
    public int ScriptFileCount { init; get; }
    /// <summary>
    /// Plugs in both prefabs and scenes count, summed per file.
    /// </summary>
    public int SpsPlugCount => Packages.Sum(p => p.Prefabs.Values.Concat(p.Scenes.Values).Sum(i => i.SpsPlugCount));
    public int UdonScriptCount => Packages.Sum(p => p.UdonScriptCount);
    public int UdonProgramAssetCount => Packages.Sum(p => p.UdonProgramAssetCount);
    /// <summary>
    /// This counts files holding at least one UdonBehaviour, not behaviours.
    /// </summary>
    public int UdonBehaviourFileCount => Packages.Sum(p
        => p.Prefabs.Values.Concat(p.Scenes.Values).Count(i => i.UdonBehaviourCount > 0));
    /// <summary>
    /// The three parts count scripts, program assets and files, so the sum is a mixed count of
    /// Udon-related files.
    /// </summary>
    public int UdonFileCount => UdonScriptCount + UdonProgramAssetCount + UdonBehaviourFileCount;
    /// <summary>True when something above stopped reading early, so the counts are a floor.</summary>
    public bool AvatarScanCapped { init; get; }
    public IReadOnlyList<string> ReferencedPackageIds { init; get; } = [];
    public IReadOnlyList<EmbeddedPackage> EmbeddedPackages { init; get; } = [];
    public IReadOnlyList<string> AssemblyDefinitionGuids { init; get; } = [];

    /// <summary>Package file names too generic to carry evidence, and not bundled content.</summary>
    [GeneratedRegex(@"liltoon|poiyomi|unitychan|uts2?|sunao|modular.?avatar|vrcfury|installer|^vpm", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex DependencyPackagePattern();
    internal static bool IsDependencyPackageName(string fileName) => DependencyPackagePattern().IsMatch(fileName);
    private static bool IsProductPackage(PackageSurvey package) =>
        HasModelPayloadPaths(package.Paths.Values) && !IsMaterialCompanion(package);
    internal static bool HasModelPayloadPaths(IEnumerable<string> projectPaths) =>
        projectPaths.Any(p => p.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) || IsMeshFile(p));
    internal static bool HasAssemblablePayload(IEnumerable<string> projectPaths) =>
        projectPaths.Any(p => p.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)
            || p.EndsWith(".unity", StringComparison.OrdinalIgnoreCase));
    /// <summary>True when every package is a material/texture companion and no loose
    /// mesh sits beside them.</summary>
    public bool MaterialDominantPayload =>
        Packages.Count > 0 && LooseFbxCount == 0 && Packages.All(IsMaterialCompanion);
    /// <summary>
    /// The package file name, without its extension, stands in for a name when the payload has no
    /// material of its own.
    /// </summary>
    private static bool IsMaterialCompanion(PackageSurvey package) =>
        IsMaterialShapedPayload(package.Paths.Values, Path.GetFileNameWithoutExtension(package.RelativePath));

    /// <summary>One asset path inside this package: the first referenced asset, else the
    /// first material, else the first texture, else the first path, in ordinal order.</summary>
    private static string CompanionProbeAsset(PackageSurvey package, HashSet<string> referenced)
    {
        // all is never empty here. Callers only probe siblings that hold a referenced GUID or that
        // pass IsMaterialShapedPayload, and the latter needs at least one material or texture.
        var all = package.Paths.Values.OrderBy(p => p, StringComparer.Ordinal).ToList();
        var direct = package.Paths
            .Where(kv => referenced.Contains(kv.Key))
            .Select(kv => kv.Value)
            .OrderBy(p => p, StringComparer.Ordinal)
            .FirstOrDefault();
        // Each fallback is taken in ordinal order, so the same package always yields the same
        // probe asset.
        return direct
            ?? all.FirstOrDefault(p => p.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
            ?? all.FirstOrDefault(IsTextureFile)
            ?? all[0];
    }

    internal static bool IsMaterialShapedPayload(IEnumerable<string> projectPaths, string packageBaseName)
    {
        // A directory entry has no extension and is never a payload member.
        var files = projectPaths.Where(Path.HasExtension).ToList();
        // Assemblable content outranks the material reading: a prefab or scene must
        // never be treated as a companion.
        if (HasAssemblablePayload(files)) return false;
        var materials = files.Count(p => p.EndsWith(".mat", StringComparison.OrdinalIgnoreCase));
        var textures = files.Count(IsTextureFile);
        // A material set has to be mostly material/texture payload.
        if (materials + textures == 0 || (materials + textures) * 2 < files.Count) return false;
        // An incidental mesh is allowed, as long as the materials and textures dominate.
        if (files.Count(IsMeshFile) * IncidentalMeshRatio > materials + textures) return false;
        // Without a material of its own, the package name has to say it is a
        // material/texture set.
        return materials > 0 || CompanionNamePattern().IsMatch(packageBaseName);
    }

    /// <summary>
    /// mat and tex count only as whole tokens bounded by space, _, ., - or the ends. "Hair_tex"
    /// matches, while "format" does not.
    /// </summary>
    [GeneratedRegex(@"material|texture|matcap|マテリアル|テクスチャ|(?:^|[\s_\.\-])(?:mat|tex)(?:[\s_\.\-]|$)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex CompanionNamePattern();
    private static bool IsMeshFile(string name) =>
        name.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".obj", StringComparison.OrdinalIgnoreCase);
    private static bool IsShaderFile(string name) =>
        name.EndsWith(".shader", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".cginc", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".hlsl", StringComparison.OrdinalIgnoreCase);
    private static bool IsShaderSource(string name) => IsShaderFile(name) && !IsLockedShaderPath(name);
    /// <summary>Locked or optimized shader copies (OptimizedShaders, _LockedShaderCache)
    /// are generated output, not shader source.</summary>
    internal static bool IsLockedShaderPath(string path) =>
        LockedShaderPathPattern().IsMatch(path);
    [GeneratedRegex(@"OptimizedShaders|_LockedShaderCache|/Locked", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex LockedShaderPathPattern();
    internal static bool IsTextureFile(string name) =>
        name.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".psd", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".tga", StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<string> RelativeFiles(string root)
        => Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f));
    /// <summary>
    /// True when <paramref name="relativePath"/> sits inside one of the exempt top-level
    /// folders. Matching the first component, not a substring, keeps an avatar that
    /// happens to be *named* "old_models_v2" from exempting itself.
    /// </summary>
    private static bool IsUnder(string relativePath, IReadOnlyList<string>? folders)
    {
        if (folders is null || folders.Count == 0) return false;
        var cut = relativePath.IndexOfAny([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
        // cut > 0 requires a real first folder. A file directly in the root, or a path that starts
        // with a separator, is never exempt.
        return cut > 0 && folders.Contains(relativePath[..cut], StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Counts where the materials referenced by the given prefabs resolve: inside a
    /// product package, inside another package, or nowhere.
    /// </summary>
    public MaterialCrossReference CrossReferenceMaterials(IEnumerable<(string PackagePath, string PrefabPath)> prefabs)
    {
        ArgumentNullException.ThrowIfNull(prefabs);
        var referenced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (packagePath, prefabPath) in prefabs)
        {
            // Package paths match case-insensitively, and an unknown package or prefab contributes
            // nothing.
            var package = Packages.FirstOrDefault(p => string.Equals(p.RelativePath, packagePath, StringComparison.OrdinalIgnoreCase));
            if (package is not null && package.Prefabs.TryGetValue(prefabPath, out var info))
                referenced.UnionWith(info.MaterialGuids);
        }
        // IsProductPackage splits the packages into two disjoint groups: product packages and all
        // others.
        var (main, companion, unresolved) = Resolve(referenced,
            Packages.Where(IsProductPackage).ToList(),
            Packages.Where(p => !IsProductPackage(p)).ToList());
        return new MaterialCrossReference
        {
            Referenced = referenced.Count,
            ResolvedInMain = main,
            ResolvedInCompanion = companion,
            UnresolvedCount = unresolved.Count,
            UnresolvedSample = [.. unresolved.Take(MaxUnresolvedGuidSample)],
        };
    }

    private static (int Main, int Companion, List<string> Unresolved) Resolve(
        HashSet<string> referenced,
        List<PackageSurvey> mains,
        List<PackageSurvey> siblings)
    {
        var main = 0;
        var companion = 0;
        var unresolved = new List<string>();
        // GUIDs are visited in ordinal order, so the unresolved list, and the sample taken from
        // it, come out the same on every run.
        foreach (var guid in referenced.OrderBy(g => g, StringComparer.Ordinal))
        {
            // A GUID found in both a product and a sibling counts as resolved in the product only,
            // so each GUID is counted exactly once.
            if (mains.Any(p => p.Paths.ContainsKey(guid))) { main++; continue; }
            if (siblings.Any(p => p.Paths.ContainsKey(guid))) { companion++; continue; }
            unresolved.Add(guid);
        }
        return (main, companion, unresolved);
    }
    /// <summary>
    /// Package prefabs count only those that were actually scanned, at most MaxPrefabsPerPackage
    /// each. The loose count is every .prefab name on disk.
    /// </summary>
    public int PrefabCount => Packages.Sum(p => p.Prefabs.Count) + LoosePrefabCount;
    /// <summary>
    /// This counts every .fbx in the catalogs, including meshes beyond MaxFbxPerPackage that were
    /// never read.
    /// </summary>
    public int PackageFbxCount => Packages.Sum(p => p.Paths.Values.Count(
        v => v.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase)));
    public int TextureCount => LooseTextureCount + Packages.Sum(p => p.Paths.Values.Count(IsTextureFile));
    public static ExtractedAssetSurvey Scan(string path, IReadOnlyList<string>? excludedFolders = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var capped = false;
        List<string> names;
        List<string> packageFiles;
        string root;
        if (File.Exists(path))
        {
            // One selected file is its own evidence. Walking the directory it sits in
            // would pull in every sibling.
            root = Path.GetDirectoryName(Path.GetFullPath(path))!;
            packageFiles = [Path.GetFullPath(path)];
            names = [Path.GetFileName(path)];
        }
        else
        {
            root = Path.GetFullPath(path);
            names = [.. RelativeFiles(root).Where(n => !IsUnder(n, excludedFolders)).Take(MaxDiskNames)];
            // Take stops at exactly MaxDiskNames, so reaching that count means more names may
            // exist.
            capped |= names.Count >= MaxDiskNames;
            // If the excluded folders covered every file, the scan falls back to the unfiltered
            // listing, so excluding everything never leaves the survey empty.
            if (names.Count == 0) names = [.. RelativeFiles(root).Take(MaxDiskNames)];
            var packages = names.Where(n => n.EndsWith(".unitypackage", StringComparison.OrdinalIgnoreCase)).ToList();
            capped |= packages.Count > MaxPackages;
            packageFiles = [.. packages.Take(MaxPackages).Select(n => Path.Combine(root, n))];
        }

        var skippedDependencies = new HashSet<string>(
            packageFiles.Where(f => DependencyPackagePattern().IsMatch(Path.GetFileName(f))),
            StringComparer.OrdinalIgnoreCase);
        var skippedDependencyPackages = new List<string>();
        // When every package matches the dependency pattern, none is removed and none is reported
        // as skipped. The survey then reads them as content rather than ending up with no packages
        // at all.
        if (skippedDependencies.Count < packageFiles.Count)
        {
            packageFiles.RemoveAll(skippedDependencies.Contains);
            skippedDependencyPackages.AddRange(skippedDependencies.Select(f => Path.GetRelativePath(root, f)));
        }
        var all = new List<string>(names);
        // skippedDependencyPackages holds root-relative paths, the same form as names, so they
        // compare directly.
        var topLevel = names.Where(n => !skippedDependencyPackages.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList();
        var packages2 = new List<PackageSurvey>();
        var nodes = new HashSet<string>(StringComparer.Ordinal);
        var blendShapes = new HashSet<string>(StringComparer.Ordinal);
        var skinned = false;
        var shaderFileCount = 0;
        var scriptFileCount = 0;
        foreach (var package in packageFiles)
        {
            var paths = UnityPackage.TryReadPaths(package);
            // A package whose catalog cannot be read adds nothing, and the result is marked as a
            // floor.
            if (paths is null) { capped = true; continue; }
            // These counts cover the whole catalog, while the Take calls below read only the first
            // MaxPrefabsPerPackage prefabs and MaxScenesPerPackage scenes.
            capped |= paths.Values.Count(p => p.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) > MaxPrefabsPerPackage
                || paths.Values.Count(p => p.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) > MaxScenesPerPackage;
            all.AddRange(paths.Values);
            shaderFileCount += paths.Values.Count(IsShaderSource);
            scriptFileCount += paths.Values.Count(p => p.EndsWith(".cs", StringComparison.OrdinalIgnoreCase));
            var prefabGuids = paths.Where(kv => kv.Value.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                .Take(MaxPrefabsPerPackage).Select(kv => kv.Key).ToHashSet(StringComparer.Ordinal);
            var meshGuids = paths.Where(kv => kv.Value.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase))
                .Take(MaxFbxPerPackage).Select(kv => kv.Key).ToHashSet(StringComparer.Ordinal);
            var sceneGuids = paths.Where(kv => kv.Value.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
                .Take(MaxScenesPerPackage).Select(kv => kv.Key).ToHashSet(StringComparer.Ordinal);
            var definitionGuids = AssemblyDefinitionScan.DefinitionGuids(paths);
            var scriptGuids = UdonScan.ScriptGuids(paths);
            var programAssetGuids = UdonScan.ProgramAssetGuids(paths);
            var udonScripts = 0;
            var udonProgramAssets = 0;
            var prefabs = new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
            var scenes = new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
            var models = new Dictionary<string, IReadOnlyList<FbxModelNode>>(StringComparer.OrdinalIgnoreCase);
            var definitionReferences = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
            var wanted = new HashSet<string>(
                [.. prefabGuids, .. meshGuids, .. sceneGuids, .. definitionGuids, .. scriptGuids, .. programAssetGuids],
                StringComparer.Ordinal);
            UnityPackage.StreamAssets(package, wanted, (guid, stream) =>
            {
                // The checks run in a fixed order, so a GUID listed in more than one set is
                // handled by the first match only: prefab, then scene, definition, script and
                // program asset.
                if (prefabGuids.Contains(guid))
                {
                    prefabs[paths[guid]] = PrefabScan.Scan(stream, withGraph: true);
                    return;
                }
                if (sceneGuids.Contains(guid))
                {
                    scenes[paths[guid]] = PrefabScan.Scan(stream);
                    return;
                }
                if (definitionGuids.Contains(guid))
                {
                    definitionReferences[guid] = AssemblyDefinitionScan.ReferenceGuids(stream);
                    return;
                }
                if (scriptGuids.Contains(guid))
                {
                    if (UdonScan.IsUdonScript(stream)) udonScripts++;
                    return;
                }
                if (programAssetGuids.Contains(guid))
                {
                    if (UdonScan.IsUdonSharpProgramAsset(stream)) udonProgramAssets++;
                    return;
                }
                // Everything in wanted that reaches this point came from meshGuids, so the stream
                // is an .fbx. Its bytes are read once, capped, and shared by the name scan and the
                // model tree.
                var bytes = FbxNameScan.ReadCapped(stream);
                var fbxNames = FbxNameScan.Scan(bytes);
                nodes.UnionWith(fbxNames.Nodes);
                blendShapes.UnionWith(fbxNames.BlendShapes);
                skinned |= fbxNames.IsSkinned;
                if (FbxModelTree.Read(bytes) is { } tree) models[guid] = tree;
            });
            // A single selected file is named by its file name. A folder scan uses the path
            // relative to the folder, which keeps packages with the same name in different
            // subfolders apart.
            var id = File.Exists(path) ? Path.GetFileName(package) : Path.GetRelativePath(root, package);
            packages2.Add(new PackageSurvey
            {
                RelativePath = id,
                Paths = paths,
                Prefabs = prefabs,
                Scenes = scenes,
                EmbeddedPackages = AssemblyDefinitionScan.EmbeddedPackages(id, paths, definitionReferences),
                AssemblyDefinitionGuids = [.. definitionReferences.Keys.Select(g => g.ToLowerInvariant())],
                UdonScriptCount = udonScripts,
                UdonProgramAssetCount = udonProgramAssets,
                Models = models,
            });
        }

        // The loose count covers every .fbx on disk; only the first MaxLooseFbx are opened.
        var loose = names.Where(n => n.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var name in loose.Take(MaxLooseFbx))
        {
            try
            {
                using var stream = File.OpenRead(Path.Combine(root, name));
                var fbxNames = FbxNameScan.Scan(stream);
                nodes.UnionWith(fbxNames.Nodes);
                blendShapes.UnionWith(fbxNames.BlendShapes);
                skinned |= fbxNames.IsSkinned;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        // Package contents were counted per package above. These names are the files on disk,
        // including those inside any packages that were skipped.
        shaderFileCount += names.Count(IsShaderSource);
        scriptFileCount += names.Count(n => n.EndsWith(".cs", StringComparison.OrdinalIgnoreCase));

        // When a product package is present, every other package is checked for whether
        // it supplies the product's referenced materials or is itself a material companion.
        var companions = new List<string>();
        var companionEvidence = new List<string>();
        var companionProbeAssets = new List<string>();
        var referenced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var resolvedInMain = 0;
        var resolvedInCompanion = 0;
        var unresolved = new List<string>();
        // Without a product package, nothing is a companion and every material count stays zero.
        if (packages2.Any(IsProductPackage))
        {
            var products = packages2.Where(IsProductPackage).ToList();
            var siblings = packages2.Where(p => !IsProductPackage(p)).ToList();
            foreach (var info in products.SelectMany(p => p.Prefabs.Values)) referenced.UnionWith(info.MaterialGuids);
            (resolvedInMain, resolvedInCompanion, unresolved) = Resolve(referenced, products, siblings);
            foreach (var sibling in siblings)
            {
                // Evidence is ranked. "guid" means this package holds a material a product prefab
                // references. "optional" means products reference materials but none are here, and
                // the package is material-shaped anyway. "heuristic" means it is material-shaped
                // and the products reference no materials.
                var evidence = referenced.Any(sibling.Paths.ContainsKey) ? "guid"
                    : IsMaterialCompanion(sibling) ? (referenced.Count > 0 ? "optional" : "heuristic") : null;
                if (evidence is null) continue;
                companions.Add(sibling.RelativePath);
                companionEvidence.Add(evidence);
                companionProbeAssets.Add(CompanionProbeAsset(sibling, referenced));
            }
            // Companions leave TopLevelNames the same way skipped dependencies do. AllNames still
            // lists them.
            topLevel.RemoveAll(n => companions.Contains(n, StringComparer.OrdinalIgnoreCase));
        }
        // A prefab or scene that was read only partly makes the counts a floor.
        capped |= packages2.Any(p => p.Prefabs.Values.Concat(p.Scenes.Values).Any(i => i.Truncated));
        return new ExtractedAssetSurvey
        {
            AvatarScanCapped = capped,
            AllNames = all,
            TopLevelNames = topLevel,
            Packages = packages2,
            CompanionMaterialPackages = companions,
            CompanionPackageEvidence = companionEvidence,
            CompanionPackageProbeAssets = companionProbeAssets,
            UnresolvedMaterialGuids = [.. unresolved.Take(MaxUnresolvedGuidSample)],
            ReferencedPackageIds = [.. packages2.SelectMany(p => p.Prefabs.Values).SelectMany(info => info.PackageIds)
                .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Take(MaxReferencedPackageIds)],
            EmbeddedPackages = [.. packages2.SelectMany(p => p.EmbeddedPackages)],
            AssemblyDefinitionGuids = [.. packages2.SelectMany(p => p.AssemblyDefinitionGuids)
                .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Take(MaxUnresolvedGuidSample)],
            ReferencedMaterialGuids = referenced.Count,
            MaterialGuidsResolvedInMain = resolvedInMain,
            MaterialGuidsResolvedInCompanion = resolvedInCompanion,
            MaterialGuidsUnresolved = unresolved.Count,
            SkippedDependencyPackages = skippedDependencyPackages,
            FbxNames = new FbxNames { Nodes = nodes, BlendShapes = blendShapes, IsSkinned = skinned },
            LoosePrefabCount = names.Count(n => n.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)),
            LooseFbxCount = loose.Count,
            LooseTextureCount = names.Count(IsTextureFile),
            ShaderFileCount = shaderFileCount,
            ScriptFileCount = scriptFileCount,
        };
    }
}
