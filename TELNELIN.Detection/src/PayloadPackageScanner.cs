/*
 * Reads payload Unity packages by first loading each package's guid-to-path table with
 * UnityPackage.TryReadPaths, then streaming only the chosen assets through
 * UnityPackage.StreamAssets to PrefabScan, AssemblyDefinitionScan or FbxModelTree. Every public
 * method reads each package only once, even when it is listed twice with paths that differ in
 * case, and skips files that are missing or whose path table cannot be read. Cancellation is
 * checked before each package and again for each streamed asset. No state survives between calls:
 * each method builds its own sets and dictionaries and returns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Detection;

/// <summary>Reads payload <c>.unitypackage</c> files for the packages and prefabs they ship.</summary>
public sealed class PayloadPackageScanner : IPayloadPackageScanner
{
    /// <summary>Prefabs inspected per package.</summary>
    internal const int MaxPrefabsPerPackage = 40;

    /// <summary>Stored referenced-package IDs kept per scan.</summary>
    internal const int MaxReferencedPackageIds = 32;

    /// <inheritdoc />
    public PayloadPackageScan Scan(IReadOnlyList<PayloadPackageFile> packageFiles,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageFiles);

        // Package ids are compared ordinally, while the referenced definition guids in the set
        // below are lowercased before they are stored, so they dedupe regardless of case.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        var embedded = new List<EmbeddedPackage>();
        var references = new HashSet<string>(StringComparer.Ordinal);
        // DistinctBy keeps the first entry for each absolute path, compared without regard to
        // case.
        foreach (var file in packageFiles.DistinctBy(static f => f.AbsolutePath, StringComparer.OrdinalIgnoreCase))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!File.Exists(file.AbsolutePath)) continue;

            var paths = UnityPackage.TryReadPaths(file.AbsolutePath);
            if (paths is null) continue;

            // The cap of 40 applies in the order the path table enumerates, so which prefabs are
            // inspected depends on that order.
            var prefabGuids = paths
                .Where(kv => kv.Value.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                .Take(MaxPrefabsPerPackage)
                .Select(kv => kv.Key)
                .ToHashSet();
            var definitionGuids = AssemblyDefinitionScan.DefinitionGuids(paths);
            var definitionReferences = new Dictionary<string, IReadOnlyList<string>>(StringComparer.OrdinalIgnoreCase);
            var wanted = new HashSet<string>(prefabGuids.Concat(definitionGuids), StringComparer.OrdinalIgnoreCase);
            // The wanted set is the union of prefab and definition guids, so any streamed guid
            // that is not a prefab is handled as an assembly definition.
            UnityPackage.StreamAssets(file.AbsolutePath, wanted, (guid, stream) =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (prefabGuids.Contains(guid))
                {
                    ids.UnionWith(PrefabScan.Scan(stream).PackageIds);
                }
                else
                {
                    // Keyed by the definition's own guid; only definitions whose asset was
                    // actually streamed appear in the keys used below.
                    definitionReferences[guid] = AssemblyDefinitionScan.ReferenceGuids(stream);
                }
            });

            // Embedded packages are derived from the path table together with the references
            // collected for this package alone.
            embedded.AddRange(AssemblyDefinitionScan.EmbeddedPackages(file.RelativePath, paths, definitionReferences));
            references.UnionWith(definitionReferences.Keys.Select(static g => g.ToLowerInvariant()));
        }

        // Sorting before Take makes the caps independent of package order: with 50 distinct ids,
        // the 32 ordinally smallest are kept.
        return new PayloadPackageScan(
            ids.Order(StringComparer.Ordinal).Take(MaxReferencedPackageIds).ToArray(),
            embedded,
            references.Order(StringComparer.Ordinal).Take(AssemblyDefinitionScan.MaxAssemblyDefinitionGuids).ToArray());
    }

    /// <inheritdoc />
    public IReadOnlySet<string> LegacySdk2Prefabs(IReadOnlyList<PayloadPackageFile> packageFiles,
        IReadOnlyCollection<string> prefabPaths, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageFiles);
        ArgumentNullException.ThrowIfNull(prefabPaths);

        // Requested prefab paths are matched against payload paths without regard to case.
        var wantedPaths = prefabPaths.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var legacy = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in packageFiles.DistinctBy(static f => f.AbsolutePath, StringComparer.OrdinalIgnoreCase))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!File.Exists(file.AbsolutePath)) continue;

            var paths = UnityPackage.TryReadPaths(file.AbsolutePath);
            if (paths is null) continue;

            // guid → payload path, for just the prefabs this import cards.
            var byGuid = paths
                .Where(kv => wantedPaths.Contains(kv.Value))
                .ToDictionary(static kv => kv.Key, static kv => kv.Value, StringComparer.OrdinalIgnoreCase);
            // A package holding none of the requested prefabs is not streamed at all.
            if (byGuid.Count == 0) continue;

            UnityPackage.StreamAssets(file.AbsolutePath, byGuid.Keys.ToHashSet(StringComparer.OrdinalIgnoreCase), (guid, stream) =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The guid is mapped back through byGuid, so the result holds payload paths, not
                // guids.
                if (byGuid.TryGetValue(guid, out var path) && PrefabScan.Scan(stream).IsLegacySdk2Avatar)
                    legacy.Add(path);
            });
        }
        // The returned set compares paths without regard to case, like the requested paths.
        return legacy;
    }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, string> PrefabStructures(IReadOnlyList<PayloadPackageFile> packageFiles,
        IReadOnlyCollection<string> prefabPaths, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageFiles);
        ArgumentNullException.ThrowIfNull(prefabPaths);

        // Survey each package's prefabs and FBX model hierarchies, then derive the structures
        // across all surveyed packages.
        var surveys = new List<PackageSurvey>();
        foreach (var file in packageFiles.DistinctBy(static f => f.AbsolutePath, StringComparer.OrdinalIgnoreCase))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!File.Exists(file.AbsolutePath)) continue;
            var paths = UnityPackage.TryReadPaths(file.AbsolutePath);
            if (paths is null) continue;

            var prefabGuids = paths
                .Where(kv => kv.Value.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                .Take(MaxPrefabsPerPackage)
                .Select(kv => kv.Key)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // FBX models are capped at 12 per package, fewer than prefabs.
            var modelGuids = paths
                .Where(kv => kv.Value.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase))
                .Take(12)
                .Select(kv => kv.Key)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var prefabs = new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
            var models = new Dictionary<string, IReadOnlyList<FbxModelNode>>(StringComparer.OrdinalIgnoreCase);
            var wanted = new HashSet<string>(prefabGuids.Concat(modelGuids), StringComparer.OrdinalIgnoreCase);
            UnityPackage.StreamAssets(file.AbsolutePath, wanted, (guid, stream) =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (prefabGuids.Contains(guid))
                {
                    // Prefabs are stored by payload path, and the return keeps a prefab guid from
                    // also being read as a model.
                    prefabs[paths[guid]] = PrefabScan.Scan(stream, true);
                    return;
                }

                // An FBX model — only the hierarchy is read.
                if (FbxModelTree.Read(FbxNameScan.ReadCapped(stream)) is { } roots)
                    models[guid] = roots;
            });
            // A survey is added even when nothing was streamed, so its path table still takes part
            // in the derivation.
            surveys.Add(new PackageSurvey { RelativePath = file.RelativePath, Paths = paths, Prefabs = prefabs, Models = models });
        }

        // Structures are derived once from every survey together, then looked up for each
        // requested path.
        var structures = TELNELIN.Detection.PrefabStructures.Of(surveys);
        // Requested paths are deduplicated without regard to case, and any path with no structure
        // is left out of the result.
        return prefabPaths
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(p => (Path: p, Sig: structures.StructureOf(p)))
            .Where(static s => s.Sig is not null)
            .ToDictionary(static s => s.Path, static s => TELNELIN.Core.Domain.DetectionResult.StoredStructure(s.Sig!), StringComparer.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public PayloadSceneRoots? SceneRoots(IReadOnlyList<PayloadPackageFile> packageFiles,
        string scenePath, string? scenePackage, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packageFiles);
        // An empty scene path throws as well as a null one.
        ArgumentException.ThrowIfNullOrEmpty(scenePath);

        // Survey in memory — only the path tables: a package without the scene is rejected by its
        // path alone, never by its member assets.
        var everyPath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var tables = new List<(PayloadPackageFile File, IReadOnlyDictionary<string, string> Paths)>();
        // Tracks whether any package could not be surveyed, so that "scene not found" is reported
        // only when every table was read.
        var unreadable = false;
        foreach (var file in packageFiles.DistinctBy(static f => f.AbsolutePath, StringComparer.OrdinalIgnoreCase))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A missing file is treated the same as an unreadable one.
            var paths = File.Exists(file.AbsolutePath) ? UnityPackage.TryReadPaths(file.AbsolutePath) : null;
            unreadable |= paths is null;
            if (paths is null) continue;
            tables.Add((file, paths));
            // TryAdd keeps the first package's path for a guid that appears in several packages.
            foreach (var kv in paths) everyPath.TryAdd(kv.Key, kv.Value);
        }

        // Packages that hold the scene, preferring the named scene package among them.
        var candidates = tables
            .Where(r => r.Paths.Values.Contains(scenePath, StringComparer.OrdinalIgnoreCase))
            .OrderBy(r => !string.Equals(r.File.RelativePath, scenePackage, StringComparison.OrdinalIgnoreCase) ? 1 : 0)
            .ToList();
        // Null means undetermined, because an unreadable package might have held the scene;
        // NotFound is returned only when every package was read.
        if (candidates.Count == 0)
            return unreadable ? null : PayloadSceneRoots.NotFound;

        // OrderBy is stable, so the named scene package comes first and the other candidates keep
        // input order: if the scene is in A and B and scenePackage is B, B provides it.
        var provider = candidates[0];
        // First always finds a match here, because the candidate filter used the same
        // case-insensitive comparison.
        var sceneGuid = provider.Paths.First(kv => string.Equals(kv.Value, scenePath, StringComparison.OrdinalIgnoreCase)).Key;

        PrefabInfo? scene = null;
        // If streaming yields no asset, scene stays null and the method returns null.
        UnityPackage.StreamAssets(provider.File.AbsolutePath, new HashSet<string>([sceneGuid], StringComparer.OrdinalIgnoreCase), (_, stream) => scene = PrefabScan.Scan(stream));
        if (scene is null) return null;

        // Every source prefab behind a distinct avatar-root guid of the scene.
        var sourcePrefabs = new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
        // Roots that lack either a source object id or a source prefab guid are ignored, and the
        // set collapses roots that share a prefab guid.
        var remaining = scene.AvatarDescriptorRoots
            .Where(static r => r.SourceObjectId is not null && r.SourcePrefabGuid is not null)
            .Select(static r => r.SourcePrefabGuid!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Packages are tried in input order, so each source prefab is read from the first package
        // whose table contains its guid.
        foreach (var r in tables)
        {
            var by = remaining.Where(r.Paths.ContainsKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (by.Count == 0) continue;
            UnityPackage.StreamAssets(r.File.AbsolutePath, by, (guid, stream) =>
                sourcePrefabs.TryAdd(r.Paths[guid], PrefabScan.Scan(stream)));
            // Removing the guids just requested keeps a later package from streaming the same
            // source prefab again.
            remaining.ExceptWith(by);
        }

        // everyPath supplies path lookups across all packages, not only the one that provided the
        // scene.
        return new PayloadSceneRoots(PrefabRanker.SceneRoots(scene, everyPath, sourcePrefabs), false);
    }

}
