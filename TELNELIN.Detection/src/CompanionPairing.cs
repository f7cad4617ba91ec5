using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Detection;

/// Resolves a missing-material item's companion package by a structural rule: a package root
/// shared between the mesh side and the material side, plus a bonus for the same product.
/// Guid matches between the mesh's missing material guids and the material's shipped entries
/// are reported alongside the top structural tier.
public sealed class CompanionPairing : ICompanionPairing
{
    /// At most this many `.unitypackage` files are read from one item's folder.
    private const int MaxPackagesPerItem = 16;

    /// A profile links at most this many packages: shaped companions first, then renderable ones.
    private const int MaxCompanionPackages = 4;

    /// Candidates scanned per subject.
    private const int MaxCandidates = 24;

    /// Depth range (path segments below `Assets`) a shared root is searched in, deepest first.
    private const int MinRootDepth = 2;
    private const int MaxRootDepth = 4;

    /// The winning root must hold at least half of a companion's entries, and at least 3 of the
    /// mesh's entries must sit under it. Without this a "root" of one entry pairs everything.
    private const double MinMaterialCoverage = 0.5;
    private const int MinMeshEntriesUnderRoot = 3;

    /// Bonus added to the structural score when both items belong to the same product.
    private const int ProductLinkScore = 5;

    public IReadOnlyList<CompanionPairResult> FindPairs(PairingItem subject, IReadOnlyList<PairingItem> candidates)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(candidates);

        if (IsMaterialSide(subject.Detection))
        {
            var shipment = ScanMaterialSide(subject.Path);
            if (shipment is null) return [];

            var scored = new List<ScoredPair>();
            foreach (var mesh in candidates.Where(c => IsEligibleMeshCandidate(subject, c)).Take(MaxCandidates))
            {
                var meshEntries = ReadMeshEntries(mesh.Path);
                // The profile depends on each mesh's own missing guids, so it is built per mesh.
                var profile = shipment.ProfileFor(mesh.Detection.MissingMaterialGuids);
                if (meshEntries is not null && profile is not null)
                    scored.Add(Score(mesh, subject, profile, meshEntries));
            }
            return Select(scored);
        }

        if (IsMeshSide(subject.Detection))
        {
            var meshEntries = ReadMeshEntries(subject.Path);
            if (meshEntries is null) return [];

            var scored = new List<ScoredPair>();
            foreach (var candidate in candidates.Where(c => IsEligibleMaterialCandidate(subject, c)).Take(MaxCandidates))
            {
                // A candidate that fails the scan or has no profile for these guids is skipped.
                var profile = ScanMaterialSide(candidate.Path)?.ProfileFor(subject.Detection.MissingMaterialGuids);
                if (profile is not null)
                    scored.Add(Score(subject, candidate, profile, meshEntries));
            }
            return Select(scored);
        }

        // Any other subject has no side to pair from.
        return [];
    }

    public IReadOnlyList<ModelSupplyResult> FindModelSuppliers(PairingItem subject, IReadOnlyList<PairingItem> candidates)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(candidates);

        // The subject and its same-product items, bounded; each may supply any of the others.
        var items = new List<PairingItem> { subject };
        items.AddRange(candidates
            .Where(c => c.AssetId != subject.AssetId && HasSameProduct(subject, c))
            .Take(MaxCandidates));
        // Only the subject is present, so there is no other item to supply from.
        if (items.Count == 1) return [];

        // An unreadable item gets an empty package list. It can still be resolved as needy but
        // never supplies.
        var tables = items.ToDictionary(m => m.AssetId, m => ReadPackages(m.Path) ?? []);

        var results = new List<ModelSupplyResult>();
        foreach (var needy in items)
        {
            var pool = items.Where(m => m.AssetId != needy.AssetId).ToList();
            var resolved = ResolveGaps(needy, pool, tables);
            if (resolved is not null) results.Add(resolved);
        }

        return results;
    }

    /// For each candidate prefab flagged `missing-model`, finds a supplier package for every
    /// missing model guid; a slot counts as resolved only when all of its guids are found.
    private static ModelSupplyResult? ResolveGaps(PairingItem needy,
        IReadOnlyList<PairingItem> suppliers,
        IReadOnlyDictionary<Guid, List<PackageEntries>> tables)
    {
        var detection = needy.Detection;
        var resolvedSlots = new List<string>();
        var links = new Dictionary<(Guid Asset, string Package), LinkedCompanion>();

        // Bounded by the shorter of the two lists, so mismatched lengths never index out of range.
        for (var i = 0; i < detection.CandidatePrefabPaths.Count && i < detection.CandidatePrefabHealth.Count; i++)
        {
            var gaps = detection.MissingModelGuidsAt(i);
            if (detection.CandidatePrefabHealth[i] != "missing-model" || gaps.Count == 0) continue;

            // Collect every missing guid's chosen supplier; ANY unresolved guid discards the whole
            // slot.
            var chosen = new List<(PairingItem Supplier, PackageEntries Package, string Probe)>();
            foreach (var guid in gaps)
            {
                // The first supplier in pool order, and its first package holding the guid, wins.
                // Pool order follows the candidate order given.
                var hit = suppliers
                    .SelectMany(s => tables[s.AssetId].Select(p => (Supplier: s, Package: p)))
                    .FirstOrDefault(x => x.Package.Paths.ContainsKey(guid));
                if (hit.Package is null) { chosen = null; break; }
                chosen.Add((hit.Supplier, hit.Package, hit.Package.Paths[guid]));
            }
            if (chosen is null) continue;

            resolvedSlots.Add(detection.CandidatePrefabPaths[i]);
            foreach (var (supplier, package, probe) in chosen)
            {
                // TryAdd keeps a single link per supplier and package across all resolved slots.
                links.TryAdd((supplier.AssetId, package.RelativePath), new LinkedCompanion
                {
                    AssetId = supplier.AssetId,
                    PackagePath = package.RelativePath,
                    ProbeAsset = probe,
                    Signal = "model-guid-match+product-link",
                    SuppliesModels = true,
                });
            }
        }

        if (resolvedSlots.Count == 0) return null;
        return new ModelSupplyResult
        {
            NeedyAssetId = needy.AssetId,
            ResolvedPrefabPaths = resolvedSlots,
            Companions = [.. links.Values],
        };
    }

    // ------------------------------------------------------------ eligibility

    /// Sides are keyed on the indexer's classification.
    private static bool IsMaterialSide(DetectionResult detection) =>
        detection.Category == AssetCategory.Material;

    private static bool IsMeshSide(DetectionResult detection) =>
        detection.Category is AssetCategory.Base or AssetCategory.Prop
            or AssetCategory.Poiyomi or AssetCategory.ModifiedFile or AssetCategory.Outfit;

    /// A mesh already tied to this material by a non-model link is not paired again.
    private static bool IsEligibleMeshCandidate(PairingItem materialSubject, PairingItem candidate) =>
        candidate.AssetId != materialSubject.AssetId
        && IsMeshSide(candidate.Detection)
        && candidate.Detection.LinkedCompanions.All(l => l.SuppliesModels || l.AssetId != materialSubject.AssetId);

    /// A material the mesh is already tied to by a non-model link is not paired again.
    private static bool IsEligibleMaterialCandidate(PairingItem meshSubject, PairingItem candidate) =>
        candidate.AssetId != meshSubject.AssetId
        && IsMaterialSide(candidate.Detection)
        && meshSubject.Detection.LinkedCompanions.All(l => l.SuppliesModels || l.AssetId != candidate.AssetId);

    // ------------------------------------------------------------ mesh side

    private static ScoredPair Score(PairingItem mesh, PairingItem material, MaterialProfile profile, IReadOnlyList<string> meshEntries)
    {
        var sameProduct = HasSameProduct(mesh, material);
        var shared = BestSharedRoot(profile, meshEntries);
        var guidMatches = CountGuidMatches(mesh.Detection, profile);
        // Product gives 5 and a shared root adds its depth of 2 to 4. Same product at depth 3
        // scores 8, a root alone scores 2 to 4, and the score is 0 only when neither applies.
        return new ScoredPair(mesh, material, profile,
            StructuralScore: (sameProduct ? ProductLinkScore : 0) + shared.Depth,
            GuidMatches: guidMatches,
            RootPrefix: shared.Prefix,
            SameProduct: sameProduct);
    }

    /// <summary>
    /// Counts distinct missing guids found in any companion, not the number of packages holding
    /// them.
    /// </summary>
    private static int CountGuidMatches(DetectionResult meshDetection, MaterialProfile profile)
    {
        // The material's OWN shipped entries are searched for the mesh's own missing guids.
        var matched = 0;
        foreach (var guid in meshDetection.MissingMaterialGuids)
        {
            var found = profile.Companions.Any(p => p.Paths.ContainsKey(guid));
            if (found) matched++;
        }
        return matched;
    }

    /// Every guid-matched pair, then every pair tied at the top structural score; one result per
    /// mesh/material pair.
    private static IReadOnlyList<CompanionPairResult> Select(List<ScoredPair> scored)
    {
        // Guid-matched pairs are kept even with a structural score of 0.
        var guidMatched = scored.Where(s => s.GuidMatches > 0);

        var eligible = scored
            .Where(s => s.StructuralScore > 0)
            .OrderByDescending(s => s.StructuralScore)
            .ToList();

        // Every pair tied at the highest score is returned, not only one winner.
        IEnumerable<ScoredPair> topTier = eligible.Count != 0
            ? eligible.TakeWhile(s => s.StructuralScore == eligible[0].StructuralScore)
            : [];

        // Guid-matched pairs come first, so DistinctBy keeps their entry when a pair is also in
        // the top tier.
        return [.. guidMatched.Concat(topTier)
            .DistinctBy(s => (s.Mesh.AssetId, s.Material.AssetId))
            .Select(BuildResult)];
    }

    private static CompanionPairResult BuildResult(ScoredPair winner)
    {
        var signal = string.Join("+", Evidence(winner));
        return new CompanionPairResult
        {
            MeshAssetId = winner.Mesh.AssetId,
            MaterialAssetId = winner.Material.AssetId,
            Companions = [.. winner.Profile.Companions
                .Select(p => new LinkedCompanion
                {
                    AssetId = winner.Material.AssetId,
                    PackagePath = p.RelativePath,
                    ProbeAsset = ProbeAssetFor(p),
                    Signal = signal,
                })],
        };
    }

    private static IEnumerable<string> Evidence(ScoredPair pair)
    {
        if (pair.GuidMatches > 0) yield return "guid-match";
        if (pair.SameProduct) yield return "product-link";
        if (pair.RootPrefix is not null) yield return "shared-root(" + pair.RootPrefix + ")";
    }

    /// Same Store (case-insensitive) and same ProductId.
    private static bool HasSameProduct(PairingItem a, PairingItem b)
    {
        // An empty Store or ProductId on a never matches. Equality then makes b's values non-empty
        // as well.
        return !string.IsNullOrEmpty(a.Store)
            && !string.IsNullOrEmpty(a.ProductId)
            && string.Equals(a.Store, b.Store, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.ProductId, b.ProductId, StringComparison.Ordinal);
    }

    private sealed record ScoredPair(PairingItem Mesh, PairingItem Material, MaterialProfile Profile,
        int StructuralScore, int GuidMatches, string? RootPrefix, bool SameProduct);

    private sealed record PackageEntries(string RelativePath, IReadOnlyList<string> Entries,
        IReadOnlyDictionary<string, string> Paths);

    /// Shaped companions first, then renderable packages, up to the accepted limit.
    private sealed record MaterialProfile(IReadOnlyList<PackageEntries> Companions);

    private sealed record MaterialShipment(
        IReadOnlyList<PackageEntries> Shaped,
        IReadOnlyList<PackageEntries> Renderable)
    {
        /// The profile for one guid set: shaped companions, then the renderable packages. Null
        /// when a renderable package serves none of the requested guids, or when nothing is left
        /// to ship.
        public MaterialProfile? ProfileFor(IEnumerable<string> missingGuids)
        {
            // Materialized once because the guids are probed once per renderable package.
            var missing = missingGuids as IReadOnlyCollection<string>
                ?? new List<string>(missingGuids);
            var served = Renderable
                .Where(p => missing.Any(p.Paths.ContainsKey))
                .ToList();
            // Every renderable package must serve at least one requested guid, or the whole
            // shipment is refused for this mesh. When there are no renderable packages this passes
            // and only the shaped companions ship. When there are renderable packages but no
            // requested guids, the result is null.
            if (served.Count < Renderable.Count) return null;

            var members = Shaped.Concat(served).Take(MaxCompanionPackages).ToList();
            return members.Count == 0 ? null : new MaterialProfile(members);
        }
    }

    private static MaterialShipment? ScanMaterialSide(string path)
    {
        var packages = ReadPackages(path);
        // An empty package list is treated like an unreadable path.
        if (packages is null || packages.Count == 0) return null;

        var shaped = new List<PackageEntries>();
        var renderable = new List<PackageEntries>();
        foreach (var package in packages)
        {
            // One package with an assemblable payload disqualifies the whole item as a material
            // side, even if its other packages look like materials.
            if (ExtractedAssetSurvey.HasAssemblablePayload(package.Entries)) return null;
            if (ExtractedAssetSurvey.IsMaterialShapedPayload(package.Entries, Path.GetFileNameWithoutExtension(package.RelativePath)))
                shaped.Add(package);
            else if (ExtractedAssetSurvey.HasModelPayloadPaths(package.Entries))
                renderable.Add(package);
        }
        return new MaterialShipment(shaped, renderable);
    }

    private static List<string>? ReadMeshEntries(string path)
    {
        var packages = ReadPackages(path);
        if (packages is null) return null;

        var entries = new List<string>();
        var isModelSide = false;
        foreach (var package in packages)
        {
            isModelSide |= ExtractedAssetSurvey.HasModelPayloadPaths(package.Entries);
            entries.AddRange(package.Entries);
        }
        // Entries from every package are returned, but only when at least one package carries
        // model payload paths. Otherwise the item is not treated as a mesh side.
        return isModelSide ? entries : null;
    }

    /// Every `.unitypackage` at `path`: the file itself, or up to MaxPackagesPerItem found under
    /// the folder. Dependency packages are dropped when other packages remain.
    private static List<PackageEntries>? ReadPackages(string path)
    {
        List<string> files;
        string root;
        var fromFile = false;

        try
        {
            if (File.Exists(path))
            {
                // A single file is its own item, so its name is the bare file name rather than a
                // path relative to the folder.
                root = Path.GetDirectoryName(Path.GetFullPath(path)) ?? path;
                files = [Path.GetFullPath(path)];
                fromFile = true;
            }
            else if (Directory.Exists(path))
            {
                root = Path.GetFullPath(path);
                // Enumeration order decides which 16 files are kept when a folder holds more.
                files = Directory.EnumerateFiles(root, "*.unitypackage", SearchOption.AllDirectories)
                    .Take(MaxPackagesPerItem)
                    .ToList();
            }
            else return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }

        var companionNames = files
            .Where(f => ExtractedAssetSurvey.IsDependencyPackageName(Path.GetFileName(f)))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Dependency packages are dropped only when at least one other package remains. If every
        // file is a dependency package, all are kept so the item still has something to read.
        if (companionNames.Count < files.Count)
            files.RemoveAll(companionNames.Contains);

        var packages = new List<PackageEntries>();
        foreach (var file in files)
        {
            var paths = UnityPackage.TryReadPaths(file);
            // Packages that cannot be read are skipped, so the list may be empty while still
            // non-null.
            if (paths is null) continue;

            var name = fromFile ? Path.GetFileName(file) : Path.GetRelativePath(root, file);
            packages.Add(new PackageEntries(name, [.. paths.Values], paths));
        }
        return packages;
    }

    // ------------------------------------------------------------ scoring

    /// The deepest root, over all companions, that holds the dominant share of a companion's
    /// entries, is not a generic folder, and has enough of the mesh's entries under it.
    private static (int Depth, string? Prefix) BestSharedRoot(MaterialProfile profile, IReadOnlyList<string> meshEntries)
    {
        // Entries outside "Assets/" normalize to empty and are left out of root matching.
        var mesh = meshEntries.Select(Normalize).Where(e => e.Length > 0).ToList();
        (int Depth, string? Prefix) best = (0, null);

        foreach (var companion in profile.Companions)
        {
            var entries = companion.Entries.Select(Normalize).Where(e => e.Length > 0).ToList();
            if (entries.Count == 0) continue;

            // The loop stops as soon as depth reaches best.Depth, so a later companion replaces
            // the root only with a strictly deeper one. On a tie, the first companion's root is
            // kept.
            for (var depth = MaxRootDepth; depth > best.Depth && depth >= MinRootDepth; depth--)
            {
                var dominant = entries
                    .Select(e => PrefixAt(e, depth))
                    .Where(p => p.Length > 0)
                    .GroupBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(g => g.Count())
                    .FirstOrDefault();
                // With 10 companion entries, the dominant prefix must cover at least 5 of them. It
                // must also not lie under a generic top-level folder, and at least 3 mesh entries
                // must sit below it.
                if (dominant is null
                    || dominant.Count() < entries.Count * MinMaterialCoverage
                    || IsGenericRoot(dominant.Key)
                    || mesh.Count(e => IsUnder(e, dominant.Key)) < MinMeshEntriesUnderRoot)
                    continue;

                best = (depth, dominant.Key);
                break;
            }
        }
        return best;
    }

    /// The package's first `.mat` entry in ordinal order, else its first texture.
    private static string? ProbeAssetFor(PackageEntries package)
    {
        // Entries without an extension, such as folder entries, are never chosen. The result is
        // null when there is neither a .mat nor a texture.
        var sorted = package.Entries
            .Where(Path.HasExtension)
            .OrderBy(p => p, StringComparer.Ordinal)
            .ToList();
        return sorted.FirstOrDefault(p => p.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
            ?? sorted.FirstOrDefault(ExtractedAssetSurvey.IsTextureFile);
    }

    // ------------------------------------------------------------ small shared helpers

    private static string Normalize(string entry)
    {
        var clean = entry.Replace('\\', '/').Trim();
        // Only entries under Assets are usable for roots; any other entry becomes empty.
        return clean.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase) ? clean : string.Empty;
    }

    private static string PrefixAt(string entry, int depth)
    {
        var parts = entry.Split('/');
        // The entry needs more than depth+1 segments, so the prefix is always a folder and never
        // the file itself. At depth 2, "Assets/A/B/c.mat" gives "Assets/A/B", while
        // "Assets/A/c.mat" gives empty.
        return parts.Length <= depth + 1 ? string.Empty : string.Join('/', parts.Take(depth + 1));
    }

    private static bool IsUnder(string entry, string prefix) =>
        entry.Length > prefix.Length
        && entry.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
        && entry[prefix.Length] == '/';

    private static bool IsGenericRoot(string prefix)
    {
        var segments = prefix.Split('/');
        // Only the folder directly below Assets is checked, so every depth under
        // "Assets/Materials" is rejected too.
        return segments.Length < 2 || GenericTopLevelFolders.Contains(segments[1]);
    }

    // Top-level folders that are a pack's content/category convention, not a uniqueness an
    // asset's root can be built on: `Assets/Materials` is how people organise, and every
    // material pack shares it whether or not any two share a product.
    private static readonly HashSet<string> GenericTopLevelFolders = new(StringComparer.OrdinalIgnoreCase)
    {
        "material", "materials", "texture", "textures", "tex", "mat",
        "shader", "shaders", "scene", "scenes", "prefab", "prefabs",
        "model", "models", "script", "scripts", "editor", "plugins", "resources", "gizmos",
        // SDK package roots are integrity/runtime trees, not an asset's uniqueness.
        "streamingassets", "vrcsdk", "vrchat",
        "liltoon", "poiyomi", "_poiyomishaders",
    };
}
