using System.Text.RegularExpressions;
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

/// <summary>Least-work selection from what is on disk.
/// One coherent structure or nothing; local survey data only; no upstream calls.</summary>
public static partial class PrefabRanker {
    private const double ClearWinMargin = 1.5;
    private const int MaxMissingModelGuidSample = 64;

    // Quest and lightweight variants rank lower; they are never excluded.
    [GeneratedRegex("quest|fallback|低負荷|軽量", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex LowPriorityPattern();

    [GeneratedRegex(@"[^\p{L}\p{Nd}]+", RegexOptions.CultureInvariant)]
    private static partial Regex TokenSplitPattern();

    /// <summary>The best prefab, viewable alternatives, and scene.</summary>
    public static PrefabRanking Rank(ExtractedAssetSurvey survey, string productName, AssetCategory category = AssetCategory.Unknown) {
        ArgumentNullException.ThrowIfNull(survey);

        // Name tokens come from the product name and every package file name, so a package's own
        // name also counts as a match.
        var nameTokens = Tokens(productName ?? string.Empty).Concat(survey.Packages.SelectMany(
            p => Tokens(Path.GetFileNameWithoutExtension(p.RelativePath)))).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Guid to shipping path; first package in order wins.
        var shipped = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Packages are read in survey order, so when two packages map the same guid to different
        // paths the first one is used.
        foreach (var package in survey.Packages)
            foreach (var (guid, path) in package.Paths)
                shipped.TryAdd(guid, path);

        var hasSdk3Avatar = survey.Packages.SelectMany(p => p.Prefabs.Values.Concat(p.Scenes.Values))
            .Any(i => i.HasAvatarDescriptor && !i.IsLegacySdk2Avatar);
        var structures = PrefabStructures.Of(survey.Packages);
        var avatarVerdicts = AvatarVerdicts(survey);
        var scored = new List<PrefabCandidate>();
        foreach (var package in survey.Packages) {
            // The shortest prefab name is the rig foundation (R5); this is a tie-break, never an exclusion.
            var baseName = package.Prefabs.Keys.Select(Path.GetFileNameWithoutExtension).OrderBy(s => s.Length).FirstOrDefault();

            foreach (var (path, info) in package.Prefabs) {
                // Legacy SDK2 avatars are skipped once any SDK3 avatar is present.
                if (info.IsLegacySdk2Avatar && hasSdk3Avatar) continue;

                var name = Path.GetFileNameWithoutExtension(path);
                var score = 0d;

                // An avatar is an avatar wherever it sits in the folder.
                var descriptorAvatar = info.HasAvatarDescriptor;
                if (descriptorAvatar) score += 3;

                // More skinned mesh renderers rank higher.
                score += info.SkinnedMeshRendererCount >= 4 ? 2 : info.SkinnedMeshRendererCount >= 1 ? 1 : 0;

                // Names build a preference; they never gate a candidate out.
                var tokens = Tokens(name).ToList();
                var overlap = tokens.Count(nameTokens.Contains);
                // A full match needs every name token found in the product or package names; an
                // empty token list can earn nothing here.
                if (tokens.Count > 0 && overlap == tokens.Count) score += 2;
                else if (overlap > 0) score++;

                if (name == baseName) score++;
                // The pattern is tested against the whole path, so a matching folder name lowers
                // every prefab inside it.
                if (LowPriorityPattern().IsMatch(path)) score -= 2;

                // A prefab that completes somewhere — its own tree, or a prefab it instantiates — is viewable (R5).
                var ownRenderers = info.SkinnedMeshRendererCount + info.MeshRendererCount;
                // Null means unknown: no own renderers, and either no graph was read or the
                // structure gives no visible count.
                bool? shows = ownRenderers > 0 ? true
                    : info.Graph is null ? null : (structures.VisibleCountOf(path) is { } c ? c > 0 : null);

                var (health, missing) = Diagnose(info, shipped);
                scored.Add(new PrefabCandidate {
                    ProjectPath = path,
                    PackagePath = package.RelativePath,
                    Score = score,
                    IsFullAvatar = descriptorAvatar,
                    IsAvatar = avatarVerdicts.GetValueOrDefault(path),
                    RendererCount = ownRenderers,
                    ShowsSomething = shows,
                    Health = health,
                    SourceModelName = ResolveSourceModel(info, shipped),
                    MissingModelGuids = missing,
                });
            }
        }

        var choices = new List<PackageChoice>();

        // One candidate per install location (R3).
        if (category == AssetCategory.Base) {
            if (hasSdk3Avatar) {
                // Keep only prefabs that are or instantiate an SDK3 avatar.
                var avatars = AvatarPrefabPaths(survey);
                scored = scored.Where(c => avatars.Contains(c.ProjectPath)).ToList();
            }
            // Duplicates are merged only for avatars; other categories may list the same path once
            // per package.
            scored = OnePerPath(scored, survey, choices);
        }

        var rankedCandidates = scored
            .OrderByDescending(c => c.Score)
            .ThenBy(c => c.ProjectPath.Length).ToList();
        var candidates = rankedCandidates;

        if (category.IsWearable() && rankedCandidates.Any(c => c.IsFullAvatar)) {
            // Body markers are scaffolding for worn items. An actual Avatar Descriptor owns that root.
            if (rankedCandidates.Any(c => !c.IsFullAvatar)) {
                candidates = rankedCandidates.Where(c => !c.IsFullAvatar).ToList();
                // Full avatars are moved behind the worn items in the ranked list but are not
                // removed from it.
                rankedCandidates = [.. candidates, .. rankedCandidates.Where(c => c.IsFullAvatar)];
            }
        }

        // A structure that completes is viewable over one that cannot be told apart here (R5).
        var pooled = candidates.ToHashSet();
        candidates = PrefabVisibility.HelpersLast(candidates, c => c.ShowsSomething);
        // Ranked candidates that left the pool earlier keep their order after the reordered pool.
        rankedCandidates = [.. candidates, .. rankedCandidates.Where(c => !pooled.Contains(c))];

        var main = candidates.Count switch {
            0 => null,
            1 => candidates[0],
            // Only a decisive score lead names a main candidate.
            _ => candidates[0].Score - candidates.Skip(1).Max(c => c.Score) >= ClearWinMargin ? candidates[0] : null,
        };

        // Scenes are looked at only for avatars with no decisive prefab and no prefab carrying a
        // descriptor.
        var scene = category == AssetCategory.Base && main is null && !rankedCandidates.Any(c => c.IsFullAvatar)
            ? RankScenes(survey, shipped, nameTokens, hasSdk3Avatar) : null;
        if (scene?.Packages.Count > 1)
            // A scene spread over several packages offers the choice between them.
            choices.Add(new PackageChoice { Path = scene.ProjectPath, Packages = [.. scene.Packages], SameGuids = SameGuids(survey, scene.Packages) });
        return new PrefabRanking { Main = main, Candidates = rankedCandidates, Scene = scene, PackageChoices = choices };
    }

    private static HashSet<string> AvatarPrefabPaths(ExtractedAssetSurvey survey) {
        var pathByGuid = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var package in survey.Packages)
            foreach (var (guid, path) in package.Paths)
                pathByGuid.TryAdd(guid, path);

        var prefabs = survey.Packages.SelectMany(p => p.Prefabs).ToList();
        var avatars = prefabs.Where(p => p.Value.HasAvatarDescriptor && !p.Value.IsLegacySdk2Avatar).Select(p => p.Key).ToHashSet(StringComparer.Ordinal);

        // A prefab instantiating an avatar is a way of getting it into a project.
        var changed = true;
        // Repeats until a full pass adds nothing, so chains of any depth are caught: a prefab that
        // wraps a prefab that wraps an avatar joins on the second pass.
        while (changed) {
            changed = false;
            foreach (var (path, info) in prefabs) {
                if (avatars.Contains(path)) continue;
                if (info.SourceGuids.Any(g => pathByGuid.TryGetValue(g, out var source) && avatars.Contains(source)))
                    changed |= avatars.Add(path);
            }
        }
        return avatars;
    }

    /// <summary>Whether each prefab's content reaches an avatar root: the project's own word where published,
    /// the graph everywhere else. Unresolved is null — the verdict behind "we could not tell".</summary>
    internal static Dictionary<string, bool?> AvatarVerdicts(ExtractedAssetSurvey survey) {
        static bool IsModel(string path) => Path.GetExtension(path).ToLowerInvariant() is ".fbx" or ".obj" or ".dae"
            or ".3ds" or ".max" or ".blend" or ".ma" or ".mb";

        var pathByGuid = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var prefabs = new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var package in survey.Packages) {
            foreach (var (guid, path) in package.Paths) pathByGuid.TryAdd(guid, path);
            foreach (var (path, info) in package.Prefabs) prefabs.TryAdd(path, info);
        }

        var verdicts = new Dictionary<string, bool?>(StringComparer.OrdinalIgnoreCase);
        var visiting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool? Of(string path) {
            if (verdicts.TryGetValue(path, out var known)) return known;

            // First visit wins. Two assets instantiating each other would otherwise recurse without end,
            // and the only honest answer for a cycle is the one a single pass already gives.
            if (!visiting.Add(path)) return null;

            var info = prefabs[path];
            // Start from the prefab's own evidence: a descriptor proves an avatar, binary or
            // truncated content leaves it unknown, anything else starts as no.
            bool? verdict = info.HasAvatarDescriptor ? true
                : info.Binary || info.Truncated ? (bool?)null
                : false;

            foreach (var source in info.SourceGuids) {
                if (verdict is true) break;
                // A source guid that ships no path is unknown, a model file is a definite no, and
                // any other shipped asset stays unknown.
                bool? via = pathByGuid.TryGetValue(source, out var target)
                    ? (prefabs.ContainsKey(target) ? Of(target) : IsModel(target) ? false : null)
                    : null;
                // Combining a source: a true from any source decides true; otherwise an unknown on
                // either side keeps the verdict unknown, and only two known falses stay false.
                verdict = via is true ? true : verdict is null || via is null ? null : (verdict ?? false) | via;
            }

            visiting.Remove(path);
            verdicts[path] = verdict;
            return verdict;
        }

        foreach (var path in prefabs.Keys) Of(path);
        return verdicts;
    }

    /// <summary>The packages in deterministic order, dropping every package whose content and display name equal
    /// those of a package already kept.</summary>
    private static List<string> OrderedPackages(ExtractedAssetSurvey survey, IEnumerable<string> packages) {
        var byPath = SurveysByPath(survey);
        var kept = new List<string>();
        // Each package is compared with every package kept so far, so a duplicate later in the
        // order is dropped even when others sit between them.
        foreach (var package in PackageChoice.Order(packages)) {
            // A package that merely contains another's files is not a duplicate and is always kept.
            if (kept.Any(kept => SameContent(byPath.GetValueOrDefault(kept), byPath.GetValueOrDefault(package))
                && string.Equals(PackageChoice.DisplayName(kept), PackageChoice.DisplayName(package), StringComparison.Ordinal))) continue;
            kept.Add(package);
        }
        return kept;
    }

    private static Dictionary<string, PackageSurvey> SurveysByPath(ExtractedAssetSurvey survey)
        => survey.Packages.GroupBy(p => p.RelativePath, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

    /// <summary>Whether every asset the group installs agreeing on its GUID means the packages are the same product
    /// made twice, rather than two unrelated products that happen to live together.</summary>
    private static bool SameGuids(ExtractedAssetSurvey survey, IReadOnlyList<string> packages) {
        var surveys = SurveysByPath(survey);
        var guidsByPath = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var package in packages) {
            if (!surveys.TryGetValue(package, out var ps)) continue;
            foreach (var (guid, path) in ps.Paths) {
                // One path mapped to two different guids across the packages makes the answer
                // false at once.
                if (guidsByPath.TryGetValue(path, out var existing) && !string.Equals(existing, guid, StringComparison.OrdinalIgnoreCase))
                    return false;
                guidsByPath.TryAdd(path, guid);
            }
        }
        return true;
    }

    /// <summary>Whether two packages install exactly the same files — the condition for dropping ANY later package
    /// from a set, not just ones adjacent to it. Missing-on-either-side is not equality.</summary>
    private static bool SameContent(PackageSurvey? a, PackageSurvey? b) => a is not null && b is not null
        && a.Paths.Count == b.Paths.Count && a.Paths.All(e => b.Paths.TryGetValue(e.Key, out var guid) && string.Equals(guid, e.Value, StringComparison.Ordinal));

    /// <summary>One scored candidate per project path; the packages that each hold it become a package choice.</summary>
    private static List<PrefabCandidate> OnePerPath(List<PrefabCandidate> scored, ExtractedAssetSurvey survey, List<PackageChoice> choices) {
        var kept = new List<PrefabCandidate>();
        foreach (var group in scored.GroupBy(c => c.ProjectPath, StringComparer.Ordinal)) {
            var packages = OrderedPackages(survey, group.Select(c => c.PackagePath));
            // The first package in order supplies the candidate.
            kept.Add(group.First(c => string.Equals(c.PackagePath, packages[0], StringComparison.Ordinal)));

            if (packages.Count > 1) choices.Add(new PackageChoice { Path = group.Key, Packages = [.. packages], SameGuids = SameGuids(survey, packages) });
        }
        return kept;
    }

    /// <summary>Locates the shipping structure for an asset whose install has no avatar: the scene with the most skinned mesh renderers.</summary>
    private static SceneCandidate? RankScenes(ExtractedAssetSurvey survey, Dictionary<string, string> shipped, HashSet<string> contextTokens, bool hasSdk3Avatar) {
        bool Usable(PrefabInfo info) => info.HasAvatarDescriptor && !(info.IsLegacySdk2Avatar && hasSdk3Avatar);

        string? bestPath = null;
        // The -1 starting values let the first usable scene win even with zero renderers and zero
        // overlap.
        var best = (Renderers: -1, Overlap: -1, Length: int.MaxValue);
        foreach (var package in survey.Packages) {
            foreach (var (path, info) in package.Scenes) {
                if (!Usable(info)) continue;
                var overlap = Tokens(Path.GetFileNameWithoutExtension(path)).Count(contextTokens.Contains);
                var score = (info.SkinnedMeshRendererCount, overlap, path.Length);
                // A scene replaces the current best only when it has more skinned renderers, then
                // more name overlap, then a strictly shorter path; on a full tie the earlier
                // package keeps it.
                if (score.SkinnedMeshRendererCount != best.Renderers ? score.SkinnedMeshRendererCount < best.Renderers
                    : score.overlap != best.Overlap ? score.overlap < best.Overlap
                    : score.Length >= best.Length) continue;

                best = score;
                bestPath = path;
            }
        }
        if (bestPath is null) return null;

        var holders = survey.Packages.Where(p => p.Scenes.TryGetValue(bestPath, out var info) && Usable(info)).ToList();
        var packages = OrderedPackages(survey, holders.Select(p => p.RelativePath));
        // The first package in order supplies the scene's details.
        var first = holders.First(p => string.Equals(p.RelativePath, packages[0], StringComparison.Ordinal));
        var sceneInfo = first.Scenes[bestPath];

        return new SceneCandidate {
            ProjectPath = bestPath,
            PackagePath = first.RelativePath,
            // Every package holding the scene, not just the first one.
            Packages = packages,
            Roots = SceneRoots(sceneInfo, shipped, survey.Packages.SelectMany(p => p.Prefabs)
                .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase)),
            SkinnedMeshRendererCount = sceneInfo.SkinnedMeshRendererCount,
        };
    }

    /// <summary>The scene roots a prefab actually instantiates, or none when exact roots cannot be proven.</summary>
    internal static IReadOnlyList<string> SceneRoots(
        PrefabInfo scene, IReadOnlyDictionary<string, string> shipped, IReadOnlyDictionary<string, PrefabInfo> prefabs) {
        // Roots without a source prefab are scene-native and stay; roots whose source prefab does
        // not ship are dropped.
        var roots = scene.AvatarDescriptorRoots.Where(r => r.SourcePrefabGuid is null || shipped.ContainsKey(r.SourcePrefabGuid)).ToList();

        // Roots count as exact only when the survey says the root list is complete, no unnamed
        // avatar instance points at a shipped asset, and every root with a source object id
        // matches the root object of its shipped prefab; otherwise no roots are returned.
        if (scene.AvatarRootsComplete && scene.UnnamedAvatarInstanceSources.Any(shipped.ContainsKey) is false
            && roots.All(r => r.SourceObjectId is not { } objectId
                || (shipped.TryGetValue(r.SourcePrefabGuid!, out var source) && prefabs.TryGetValue(source, out var info)
                    && info.RootObjectId == objectId)))
            return [.. roots.OrderByDescending(r => r.SkinnedMeshRendererCount).Select(r => r.Path)];
        return [];
    }

    /// <summary>Why the asset cannot work, derived from the structure: a missing referenced model, or its materials.</summary>
    private static (string? Health, IReadOnlyList<string> Missing) Diagnose(PrefabInfo info, Dictionary<string, string> shipped) {
        // Duplicate guids are collapsed and the list sorted so the result is stable across runs.
        var absent = info.SourceGuids.Concat(info.RendererMeshGuids).Where(g => !shipped.ContainsKey(g))
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(g => g, StringComparer.Ordinal).ToList();
        // More than the sample limit still reports missing-model, but with an empty guid list.
        if (absent.Count > 0) return ("missing-model", absent.Count <= MaxMissingModelGuidSample ? absent : []);

        // No renderers and no source prefab: there is nothing to show.
        if (info.SkinnedMeshRendererCount + info.MeshRendererCount == 0 && info.SourceGuids.Count == 0)
            return ("no-visible-content", []);

        // Material checks run only once models are present, so a prefab missing both reports only
        // missing-model.
        return (info.MaterialGuids.Any(g => !shipped.ContainsKey(g)) ? "missing-materials" : "ok", []);
    }

    /// <summary>The source model a prefab arrangement uses. Internal references first, then the renderers.</summary>
    private static string? ResolveSourceModel(PrefabInfo info, Dictionary<string, string> shipped) {
        static bool IsModelFile(string path) => path.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".obj", StringComparison.OrdinalIgnoreCase);
        static IEnumerable<string> Resolve(IReadOnlySet<string> guids, Dictionary<string, string> h) =>
            guids.Where(h.ContainsKey).Select(i => h[i]).OrderBy(p => p, StringComparer.Ordinal);

        // Source prefabs win over meshes; each list is sorted by path so the first match does not
        // depend on set order.
        var modelPath = Resolve(info.SourceGuids, shipped).FirstOrDefault() ?? Resolve(info.SkinnedMeshGuids, shipped).FirstOrDefault(IsModelFile)
            ?? Resolve(info.RendererMeshGuids, shipped).FirstOrDefault(IsModelFile);
        return modelPath is null ? null : Path.GetFileName(modelPath);
    }

    /// <summary>Word tokens of a file or package name, for matching an asset's files to the product's name.</summary>
    private static IEnumerable<string> Tokens(string text) => string.IsNullOrEmpty(text)
        ? [] : TokenSplitPattern().Split(text).Where(t => t.Length >= 2);
}
