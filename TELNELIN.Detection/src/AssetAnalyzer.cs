using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Detection;

/// <summary>
/// Classifies an extracted asset into a category, resolves the base body it
/// targets from the fingerprint catalog, ranks its prefabs and decides how
/// much review the result needs. The analysis reads the extracted tree only.
/// </summary>
public sealed class AssetAnalyzer : IAssetAnalyzer
{
    /// <summary>
    /// The live source in real use, a fixed database in tests.
    /// </summary>
    private readonly IBaseFingerprintSource _source;

    /// <summary>
    /// Below this confidence a verdict is routed to review.
    /// </summary>
    internal const double FallbackThreshold = 0.55;

    /// <summary>
    /// The score a fingerprint match must reach to name a target base.
    /// </summary>
    private const double ConfidentBase = 0.6;

    /// <summary>
    /// How many marked bases make a product a multi-base bundle rather than
    /// a single base's.
    /// </summary>
    private const int MultiBaseProductMarkers = 3;

    /// <summary>
    /// The confidence floor of a complete avatar body whose base was recognized.
    /// </summary>
    private const double RecognizedBodyFloor = 0.6;

    /// <summary>
    /// Uses a fixed fingerprint database, the default one when none is given.
    /// </summary>
    public AssetAnalyzer(BaseFingerprintDatabase? database = null)
        : this(new FixedFingerprintSource(database ?? BaseFingerprintDatabase.Default)) { }

    /// <summary>
    /// Uses the given fingerprint source, read anew on every analysis.
    /// </summary>
    public AssetAnalyzer(IBaseFingerprintSource source)
        => _source = source ?? throw new ArgumentNullException(nameof(source));

    public Task<DetectionResult> AnalyzeAsync(AnalysisRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The token only prevents the analysis from starting. A running Analyze does not observe
        // it.
        return Task.Run(() => Analyze(request), cancellationToken);
    }

    private sealed class FixedFingerprintSource(BaseFingerprintDatabase db) : IBaseFingerprintSource
    {
        public BaseFingerprintDatabase Current { get; } = db;
    }

    // The package and archive files whose names identify the product.
    private static readonly HashSet<string> ProductFileExtensions =
        new(StringComparer.OrdinalIgnoreCase) { ".unitypackage", ".zip", ".rar", ".7z" };

    private DetectionResult Analyze(AnalysisRequest request)
    {
        // The source is read once, so one analysis sees a single database even if the live source
        // changes midway.
        var db = _source.Current;
        var survey = ExtractedAssetSurvey.Scan(request.Path, request.ExcludedFolders);
        var productName = StorePageTitle.ProductName(request.DisplayName);

        var namePool = new List<string>(survey.AllNames);
        if (!string.IsNullOrEmpty(productName)) namePool.Add(productName);

        // The top-level package and archive files name the product too; a
        // store page title is matched as a title rather than as a file name.
        var packageNames = survey.TopLevelNames
            .Where(n => ProductFileExtensions.Contains(Path.GetExtension(n)))
            .Select(Path.GetFileName).OfType<string>().ToList();
        // This is a copy, so adding the product name below leaves packageNames untouched.
        // DownloadNamed relies on packageNames being empty only when no package files exist.
        var productNames = packageNames.ToList();
        var titles = new List<string>();
        if (!string.IsNullOrEmpty(productName))
            (StorePageTitle.IsPageTitle(request.DisplayName) ? titles : productNames).Add(productName);
        var matches = new BaseFingerprintMatcher(db).Match(
            survey.FbxNames.IsEmpty ? null : survey.FbxNames, namePool, productNames, titles);

        var verdict = CategoryClassifier.Classify(survey, productName, matches);
        var downloadNamed = DownloadNamed(survey, packageNames, productNames, db);

        var (targetBase, targetCandidates, baseRefused, refusingAuthors) = ResolveBase(
            matches, verdict.CompleteBody, survey.FbxNames, downloadNamed, db);

        // A skeleton that carries the resolved base's complete body is that
        // base, whatever category the names vote for.
        var completeBodyAsBase = verdict.Category != AssetCategory.Base && verdict.CompleteBody
            && targetBase is not null && !baseRefused
            && matches.Any(m => string.Equals(m.Slug, targetBase, StringComparison.OrdinalIgnoreCase)
                                && m.MatchedBones + m.MatchedBlendShapes > 0);
        // The override happens after ResolveBase, so base resolution still used the name-voted
        // verdict. The tier later forces review for this case.
        var category = completeBodyAsBase ? AssetCategory.Base : verdict.Category;

        // A wearable with no resolved base takes the user's preferred base
        // when it is one of the refused candidates.
        var targetBaseFromProject = false;
        // Only a wearable with no settled target and a real tie can adopt the preference. A
        // complete body never does.
        if (targetBase is null && !verdict.CompleteBody
            && category is AssetCategory.Outfit or AssetCategory.Accessory
            && ProjectPick(request.PreferredBase, refusingAuthors) is { } projectBase)
        {
            targetBase = projectBase;
            // The preference resolves the tie, so the refusal penalty and the ambiguity no longer
            // apply.
            baseRefused = false;
            targetBaseFromProject = true;
        }

        // The Addon may supply the category to rank prefabs for.
        var rank = request.RankAs ?? category;
        // Ranking may use the caller's category while Category still reports the detected one.
        var ranking = PrefabRanker.Rank(survey, productName, rank);

        var confidence = verdict.Confidence;
        // The refusal costs 0.15, clamped at 0. For example, 0.70 drops to exactly 0.55, which
        // still meets FallbackThreshold, while 0.69 falls below it.
        if (baseRefused)
            confidence = Math.Max(0d, confidence - 0.15);
        // This uses the name-voted verdict, so a body promoted by completeBodyAsBase does not get
        // the floor.
        if (verdict.Category == AssetCategory.Base && verdict.CompleteBody && targetBase is not null && !baseRefused)
            confidence = Math.Max(confidence, RecognizedBodyFloor);
        var baseUnknown = category == AssetCategory.Base && verdict.CompleteBody
            && targetBase is null && !baseRefused;
        var outfitOnHostBody = category == AssetCategory.Outfit
            && matches.Any(m => m.MatchedBones + m.MatchedBlendShapes > 0 && IsBodyIdentity(m, db));
        // Unknown counts as corroborated only to avoid an extra note. DecideTier already sends
        // Unknown to review.
        var corroborated = category == AssetCategory.Unknown || HasCorroboratingContent(category, survey);
        var hasBaseEvidence = targetBase is not null || targetCandidates.Count > 0;

        // Bodies whose base is unknown or contradicted always go to review.
        var tier = baseUnknown | outfitOnHostBody | completeBodyAsBase
            ? DetectionTier.T3ManualFallback
            : DecideTier(category, confidence, baseRefused, corroborated, hasBaseEvidence, ranking);

        var notes = new List<string>(verdict.Reasons);
        if (!corroborated) notes.Add("no prefab/package/model payload corroborates the name; routed to review");
        if (outfitOnHostBody) notes.Add("the skeleton covers a catalog base's body, so this outfit verdict may be that base; routed to review");
        if (completeBodyAsBase)
            notes.Add($"the skeleton is {targetBase}'s complete body though the names vote {verdict.Category}; filed as a base and routed to review");
        if (baseUnknown) notes.Add("complete avatar body with no catalog fingerprint; review offers new-base registration");
        var legacySdk2 = IsLegacySdk2Avatar(survey);
        if (legacySdk2)
            notes.Add("every avatar descriptor is the old SDK2 kind, which VRChat no longer accepts: " +
                      "never set up as a base (issue #1523)");
        if (ranking.Scene is { } sceneReady)
            notes.Add(sceneReady.Roots.Count switch {
                0 => $"avatar hosted in scene '{Path.GetFileName(sceneReady.ProjectPath)}' " +
                     "with no named root; the bridge enumerates it at setup (issue #1034)",
                1 => $"avatar hosted in scene '{Path.GetFileName(sceneReady.ProjectPath)}' " +
                     $"as '{sceneReady.Roots[0]}'; promoted to a prefab at setup (issue #1034)",
                _ => $"avatar hosted in scene '{Path.GetFileName(sceneReady.ProjectPath)}' " +
                     $"with {sceneReady.Roots.Count} roots; the user picks one at setup (issue #1034)",
            });
        if (survey.CompanionMaterialPackages.Count > 0)
            notes.Add($"{survey.CompanionMaterialPackages.Count} companion material package(s) import " +
                      "together with the main package (issue #235)");
        // Only evidence entries spelled exactly "optional" are counted.
        var optionalCompanions = survey.CompanionPackageEvidence.Count(e => e == "optional");
        if (optionalCompanions > 0)
            notes.Add($"{optionalCompanions} companion package(s) ship none of the materials the main " +
                      "package references — optional extras (issue #253)");

        // A main prefab is the only applyable candidate; otherwise the ranked
        // candidates are. Anything but an avatar prefers prefabs that are not
        // full avatars when there are any.
        IReadOnlyList<PrefabCandidate> applyable = ranking.Main is { } main ? [main] : ranking.Candidates;
        // Full avatars are dropped for non-avatar ranking only when something smaller remains.
        // Otherwise the full avatars stay applyable.
        if (rank != AssetCategory.Base)
        {
            var smallRungs = applyable.Where(c => !c.IsFullAvatar).ToList();
            if (smallRungs.Count > 0) applyable = smallRungs;
        }
        // Resource provenance from the materials the applyable prefabs
        // actually reference.
        var materialRefs = survey.CrossReferenceMaterials(
            applyable.Select(c => (c.PackagePath, c.ProjectPath)));
        if (materialRefs.UnresolvedCount > 0)
            notes.Add($"{materialRefs.UnresolvedCount} material GUID(s) referenced by the applyable " +
                      "prefab(s) resolve to no package in this import; the product may ship them as a " +
                      "separate download (issue #253)");
        if (survey.ReferencedPackageIds.Count > 0)
            notes.Add($"{survey.ReferencedPackageIds.Count} package id(s) referenced by path; " +
                      "the project must supply them (issue #941)");
        if (survey.EmbeddedPackages.Count > 0)
            notes.Add($"{survey.EmbeddedPackages.Count} embedded Packages/ root(s): " +
                      $"{string.Join(", ", survey.EmbeddedPackages.Select(p => p.Id))}; the apply path " +
                      $"judges their assembly references (issue #1063)");
        if (survey.SpsPlugCount > 0)
            notes.Add($"{survey.SpsPlugCount} SPS plug component(s) (issue #1072)");
        if (survey.UdonFileCount > 0)
        {
            notes.Add(category == AssetCategory.World
                ? $"{survey.UdonFileCount} Udon file(s): made for VRChat worlds, kept in the library and never worn (issue #1470)"
                : $"{survey.UdonFileCount} Udon file(s) outweighed by avatar content, likely a world demo (issue #1470)");
        }

        var shaderDeps = ShaderDependencyScanner.Scan(request.Path, survey);
        var structures = PrefabStructures.Of(survey.Packages);

        return new DetectionResult
        {
            Category = category, Confidence = confidence, Tier = tier,
            TargetBase = targetBase, TargetBaseCandidates = targetCandidates,
            TargetBaseFromProject = targetBaseFromProject,
            MainPrefabPath = ranking.Main?.ProjectPath,
            MainPrefabPackage = ranking.Main?.PackagePath,
            MainPrefabIsFullAvatar = ranking.Main?.IsFullAvatar ?? false,
            MainScenePath = ranking.Scene?.ProjectPath,
            MainScenePackage = ranking.Scene?.PackagePath,
            MainSceneRoot = ranking.Scene?.Roots is [var solo] ? solo : null,
            CandidateSceneRoots = ranking.Scene?.Roots.Count > 1 ? ranking.Scene.Roots.ToList() : [],
            SceneScan = DetectionResult.CurrentSceneScan,
            RankedAs = rank,
            CandidatePrefabPaths = ranking.Candidates.Select(c => c.ProjectPath).ToList(),
            CandidatePrefabPackages = ranking.Candidates.Select(c => c.PackagePath).ToList(),
            CandidatePrefabIsFullAvatar = ranking.Candidates.Select(c => c.IsFullAvatar).ToList(),
            CandidatePrefabIsAvatar = ranking.Candidates.Select(c => c.IsAvatar).ToList(),
            ShipsAvatarScene = survey.Packages.Any(p => p.Scenes.Values.Any(s => s.HasAvatarDescriptor))
                ? true : survey.AvatarScanCapped ? null : false,
            CandidatePrefabHealth = ranking.Candidates.Select(c => c.Health).ToList(),
            CandidatePrefabRendererCounts = ranking.Candidates.Select(c => c.RendererCount).ToList(),
            CandidatePrefabShowsSomething = ranking.Candidates.Select(c => c.ShowsSomething).ToList(),
            CandidatePrefabSourceModels = ranking.Candidates.Select(c => c.SourceModelName ?? string.Empty).ToList(),
            CandidatePrefabMissingModelGuids = ranking.Candidates.Select(c => string.Join(' ', c.MissingModelGuids)).ToList(),
            CandidatePrefabStructures = ranking.Candidates.Select(c => TELNELIN.Core.Domain.DetectionResult.StoredStructure(structures.StructureOf(c.ProjectPath))).ToList(),
            StructureScan = DetectionResult.CurrentStructureScan,
            PackageChoices = ranking.PackageChoices.ToList(),
            BaseUnknown = baseUnknown,
            LegacySdk2 = legacySdk2,
            LegacySdk2PrefabPaths = LegacySdk2PrefabPaths(survey).ToList(),
            SuggestedBaseName = baseUnknown ? SuggestBaseName(productName, survey) : null,
            Notes = string.Join("; ", notes),
            ShaderDependencies = shaderDeps.ToList(),
            CompanionPackages = survey.CompanionMaterialPackages.ToList(),
            CompanionPackageProbeAssets = survey.CompanionPackageProbeAssets.ToList(),
            CompanionPackageEvidence = survey.CompanionPackageEvidence.ToList(),
            MissingMaterialGuids = materialRefs.UnresolvedSample.ToList(),
            ReferencedPackageIds = survey.ReferencedPackageIds.ToList(),
            EmbeddedPackages = survey.EmbeddedPackages.ToList(),
            AssemblyDefinitionGuids = survey.AssemblyDefinitionGuids.ToList(),
            SpsPlugCount = survey.SpsPlugCount,
            PackageScan = DetectionResult.CurrentPackageScan,
            Shape = new DetectionShape
            {
                Packages = survey.Packages.Count,
                CompanionPackages = survey.CompanionMaterialPackages.Count,
                PackagePrefabs = survey.Packages.Sum(p => p.Prefabs.Count),
                LoosePrefabs = survey.LoosePrefabCount,
                LooseFbx = survey.LooseFbxCount,
                LooseTextures = survey.LooseTextureCount,
                ShaderFiles = survey.ShaderFileCount,
                ScriptFiles = survey.ScriptFileCount,
                FbxBoneNames = survey.FbxNames.Nodes.Count,
                FbxBlendShapeNames = survey.FbxNames.BlendShapes.Count,
                MaterialGuidsReferenced = materialRefs.Referenced,
                MaterialGuidsResolvedInMain = materialRefs.ResolvedInMain,
                MaterialGuidsResolvedInCompanion = materialRefs.ResolvedInCompanion,
                MaterialGuidsUnresolved = materialRefs.UnresolvedCount,
                PackageIdsReferenced = survey.ReferencedPackageIds.Count,
                UdonFiles = survey.UdonFileCount,
            },
        };
    }

    /// <summary>
    /// A name to offer for registering an unknown base, drawn from the
    /// display name and the package file names.
    /// </summary>
    private static string? SuggestBaseName(string? displayName, ExtractedAssetSurvey survey)
        => BaseNameSuggester.Suggest(displayName,
            survey.Packages.Select(p => Path.GetFileName(p.RelativePath)));

    /// <summary>
    /// Whether the asset has avatar descriptors and every one of them is the
    /// legacy SDK2 kind.
    /// </summary>
    private static bool IsLegacySdk2Avatar(ExtractedAssetSurvey survey)
    {
        // Scenes count as avatars here, so a legacy prefab next to a modern scene avatar does not
        // mark the whole asset as legacy.
        var avatars = survey.Packages.SelectMany(p => p.Prefabs.Values.Concat(p.Scenes.Values))
            .Where(p => p.HasAvatarDescriptor).ToList();
        return avatars.Count > 0 && avatars.All(p => p.IsLegacySdk2Avatar);
    }

    /// <summary>
    /// The prefab paths carrying a legacy SDK2 avatar descriptor, distinct,
    /// sorted and capped. Scenes stay out.
    /// </summary>
    private static IEnumerable<string> LegacySdk2PrefabPaths(ExtractedAssetSurvey survey)
        => survey.Packages
            .SelectMany(p => p.Prefabs)
            .Where(kv => kv.Value.IsLegacySdk2Avatar)
            .Select(kv => kv.Key)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.Ordinal)
            .Take(MaxLegacySdk2PrefabPaths);

    private const int MaxLegacySdk2PrefabPaths = 64;

    /// <summary>
    /// The user's preferred base when it is one of at least two tied
    /// candidates; otherwise null.
    /// </summary>
    private static string? ProjectPick(string? preferredBase, IReadOnlyList<string> tie)
    {
        // A single candidate is not a tie, and an empty preference picks nothing. The returned
        // value keeps the candidate's own spelling, not the preference's.
        if (string.IsNullOrEmpty(preferredBase) || tie.Count < 2) return null;
        return tie.FirstOrDefault(t => string.Equals(t, preferredBase, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Resolves the product's target base. With a target, family-only
    /// candidates other than the target are dropped; without one, the
    /// candidate list is widened by the body families of the evidenced
    /// candidates.
    /// </summary>
    private static (string? Target, IList<string> Candidates, bool Refused, IReadOnlyList<string> Authors)
        ResolveBase(IReadOnlyList<BaseMatch> matches, bool completeBody,
            FbxNames observed, IReadOnlySet<string> downloadNamed, BaseFingerprintDatabase db)
    {
        var (target, candidates, refused, authors) = SettleBase(
            matches, completeBody, observed, downloadNamed, db);
        if (target is not null)
        {
            // With a target settled, candidates backed only by a family marker are noise and are
            // removed. The target itself is always kept, even if it is family-only.
            var familyOnly = matches
                .Where(IsFamilyOnly).Select(m => m.Slug)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            return (target, candidates.Where(c => string.Equals(c, target, StringComparison.OrdinalIgnoreCase)
                                                  || !familyOnly.Contains(c)).ToList(), refused, authors);
        }
        // Only candidates with real evidence (a product or family marker, or carried bones or
        // shapes) pull in their family's members. A candidate without a family yields null and is
        // skipped by OfType.
        var adoption = matches
            .Where(m => candidates.Contains(m.Slug, StringComparer.OrdinalIgnoreCase)
                        && (m.HasProductNameMarker || m.HasFamilyMarker
                            || m.MatchedBones + m.MatchedBlendShapes > 0))
            .Select(m => db.FamilyOf(m.Slug));
        var withAdoption = new List<string>(candidates);
        foreach (var member in adoption.OfType<BodyFamily>().SelectMany(f => f.Members))
            if (!withAdoption.Contains(member, StringComparer.OrdinalIgnoreCase)) withAdoption.Add(member);
        return (null, withAdoption, refused, authors);
    }

    /// <summary>
    /// One confident match becomes the target unless name markers point
    /// elsewhere or at several bases; several confident matches refuse the
    /// answer. For a complete body a match is confident only when it is the
    /// body's identity and either the download names it or the skeleton is
    /// its exact body.
    /// </summary>
    private static (string? Target, IList<string> Candidates, bool Refused, IReadOnlyList<string> Authors)
        SettleBase(IReadOnlyList<BaseMatch> matches, bool completeBody,
            FbxNames observed, IReadOnlySet<string> downloadNamed, BaseFingerprintDatabase db)
    {
        // For a complete body, a high score is not enough. The match must also be the body's
        // identity and be confirmed by the download name or an exact skeleton. For wearables, the
        // score alone decides.
        var confident = matches.Where(m => m.Score >= ConfidentBase && (!completeBody
            || (IsBodyIdentity(m, db)
                && (downloadNamed.Contains(m.Slug) || IsExactBody(m, observed, db))))).ToList();
        // Candidates use a looser 0.3 floor than the 0.6 needed to decide a target. They feed
        // review and the tie pick.
        var candidates = matches.Where(m => m.Score >= 0.3).Select(m => m.Slug).ToList();
        if (confident.Count == 1)
        {
            var decided = confident[0];
            // An unmarked decision yields to a single marked base, and is
            // refused when several bases are marked.
            if (!completeBody && !decided.HasNameMarker && !decided.HasVariantMarker)
            {
                var markered = matches.Where(m => m.HasNameMarker || m.HasVariantMarker).ToList();
                // A single marked base that differs from the unmarked decision wins outright and
                // is not refused.
                if (markered.Count == 1 && !string.Equals(markered[0].Slug, decided.Slug, StringComparison.OrdinalIgnoreCase))
                    return (markered[0].Slug, candidates, false, []);
                // Two or more marked bases contradict the unmarked decision, so the answer is
                // refused and the marked bases become the tie list.
                if (markered.Count > 1)
                    return (null, candidates, true, markered.Select(m => m.Slug).ToList());
            }
            // A product marking many bases is a multi-base bundle unless its
            // own name marks the decided one.
            if (!completeBody && !decided.HasProductNameMarker
                && matches.Where(m => m.HasNameMarker || m.HasVariantMarker).ToList() is var markeredWins
                && markeredWins.Count >= MultiBaseProductMarkers)
                return (null, candidates, true, markeredWins.Select(m => m.Slug).ToList());
            // Reached when the decision is marked, or when no marker contradicts it.
            return (decided.Slug, candidates, false, []);
        }
        // Several confident matches cannot be told apart. They are all returned as the tie from
        // which the preferred base may be picked.
        if (confident.Count > 1)
            return (null, candidates, true, confident.Select(m => m.Slug).ToList());
        // A single match beyond family-only evidence, named by the product
        // and hitting rare bones, settles a wearable.
        var unmixed = matches.Where(m => !IsFamilyOnly(m)).ToList();
        // This fallback applies only to wearables. Family-only matches are ignored when counting,
        // so one family marker alongside the named base does not block it.
        if (!completeBody && unmixed.Count == 1
            && unmixed[0] is { HasProductNameMarker: true, RareBoneHits: > 0 } named)
            return (named.Slug, candidates, false, []);
        // No target and no refusal. The marked candidates above the candidate floor are still
        // returned, so a preferred base can be chosen among them.
        return (null, candidates, false, matches
            .Where(m => m.Score >= 0.3 && (m.HasNameMarker || m.HasVariantMarker || m.HasFamilyMarker))
            .Select(m => m.Slug).ToList());
    }

    /// <summary>
    /// The bases the product's download names mark: the product file names,
    /// and the asset names when there are no package files.
    /// </summary>
    internal static HashSet<string> DownloadNamed(ExtractedAssetSurvey survey,
        IReadOnlyList<string> packageNames, IReadOnlyList<string> productNames,
        BaseFingerprintDatabase db)
        => new BaseFingerprintMatcher(db)
            .Match(null, packageNames.Count == 0 ? survey.AllNames : [], productNames, null)
            .Where(m => m.HasNameMarker || m.HasVariantMarker)
            .Select(m => m.Slug).ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A match backed only by a family marker: no name marker and no
    /// matched bones or blend shapes.
    /// </summary>
    private static bool IsFamilyOnly(BaseMatch match)
        => match.HasFamilyMarker && !match.HasNameMarker && match.MatchedBones + match.MatchedBlendShapes == 0;

    /// <summary>
    /// Whether the observed skeleton is the base's exact body: the base's
    /// bones and blend shapes are covered at the coverage percentage, and
    /// they make up that share of the observed names too. Bases without
    /// skeleton data pass.
    /// </summary>
    internal static bool IsExactBody(BaseMatch match, FbxNames observed, BaseFingerprintDatabase db)
    {
        // Slug lookup is case-insensitive, like every other slug comparison here. An uncatalogued
        // slug counts as exact.
        var fingerprint = db.Bases.FirstOrDefault(b =>
            string.Equals(b.Slug, match.Slug, StringComparison.OrdinalIgnoreCase));
        // Name-only vocabularies carry no skeletons to test.
        if (fingerprint is null || !fingerprint.HasSkeletonData) return true;
        // Observed blend shapes count only when the base lists some. Otherwise an outfit's shapes
        // would swell the observed side and fail a bone-only base.
        var observedSingletons = fingerprint.BlendShapeNames.Count > 0
            ? SpelledOnce(observed.BlendShapes)
            : new HashSet<string>();
        // The same applies to nodes. A base with only blend shapes is not judged against the
        // observed bones.
        var observedNodes = fingerprint.BoneNames.Count > 0 ? observed.Nodes : new HashSet<string>();
        var coverage = fingerprint.BoneNames.Count(observedNodes.Contains)
                       + fingerprint.BlendShapeNames.Count(observedSingletons.Contains);
        var total = fingerprint.BoneNames.Count + fingerprint.BlendShapeNames.Count;
        var extra = observedNodes.Count + observedSingletons.Count;
        // Integer form of a 90% test on both sides, so no division is needed. Example: a base with
        // 100 names, 92 of them seen, and 100 observed names gives 9200 ≥ 9000 twice and passes.
        // With 110 observed names the second test fails, because 9200 < 9900. A surplus of foreign
        // bones or shapes thus rejects a skeleton that merely contains the base.
        return coverage * 100 >= total * ExactBodyCoveragePercent
               && coverage * 100 >= extra * ExactBodyCoveragePercent;
    }

    internal const int ExactBodyCoveragePercent = 90;

    /// <summary>
    /// The blend shapes that are not a prefixed duplicate of another one.
    /// </summary>
    private static HashSet<string> SpelledOnce(IReadOnlySet<string> shapes)
    {
        var result = new HashSet<string>();
        foreach (var name in shapes)
        {
            // A name such as "Body.Smile" is dropped when "Smile" is also present, so a prefixed
            // copy is not counted twice. A leading dot (dot == 0) or no dot keeps the name.
            var dot = name.IndexOf('.', StringComparison.Ordinal);
            if (dot <= 0 || !shapes.Contains(name[(dot + 1)..])) result.Add(name);
        }
        return result;
    }

    /// <summary>
    /// Whether a match reads as the base's body identity: no carried bones
    /// or blend shapes, or at least half of the base's distinctive ones.
    /// </summary>
    private static bool IsBodyIdentity(BaseMatch match, BaseFingerprintDatabase db)
    {
        var carried = match.MatchedBones + match.MatchedBlendShapes;
        if (carried == 0) return true;
        var distinctive = db.DistinctiveBones(match.Slug).Count
                          + db.DistinctiveBlendShapes(match.Slug).Count;
        // At least half of the distinctive names must be carried. Example: 10 distinctive and 5
        // carried passes, while 4 carried fails. A base with no distinctive names always passes.
        return carried * 2 >= distinctive;
    }

    /// <summary>
    /// Whether the asset carries structural content backing its category:
    /// prefabs, packages or models, plus the category's own file kind for
    /// textures, shaders and scripts.
    /// </summary>
    private static bool HasCorroboratingContent(AssetCategory category, ExtractedAssetSurvey survey)
    {
        var hasContent = survey.PrefabCount > 0 || survey.Packages.Count > 0
                         || survey.PackageFbxCount + survey.LooseFbxCount > 0;
        return category switch
        {
            AssetCategory.Texture => hasContent || survey.TextureCount > 0,
            AssetCategory.Shader => hasContent || survey.ShaderFileCount > 0,
            AssetCategory.Script => hasContent || survey.ScriptFileCount > 0,
            _ => hasContent,
        };
    }

    private static DetectionTier DecideTier(AssetCategory category, double confidence, bool baseAmbiguous,
        bool corroborated, bool hasBaseEvidence, PrefabRanking ranking)
    {
        // Unknown, low confidence and uncorroborated results all go to review before any category
        // rule.
        if (category == AssetCategory.Unknown || confidence < FallbackThreshold || !corroborated)
            return DetectionTier.T3ManualFallback;

        // These categories are never applied to a body, so they never reach Autonomous.
        if (category is AssetCategory.Texture or AssetCategory.Script or AssetCategory.Shader or AssetCategory.World)
            return DetectionTier.T2Heuristic;
        // An outfit with no base to fit goes to review.
        if (category == AssetCategory.Outfit && !hasBaseEvidence) return DetectionTier.T3ManualFallback;
        // A target is a main prefab or a hosting scene. With neither, confirmation is needed.
        var hasTarget = ranking.Main is not null || ranking.Scene is not null;
        // Any ambiguity forces a choice: a refused base, several prefabs, several scene roots, or
        // a package choice keyed to the chosen prefab or scene path.
        var needsChoice = baseAmbiguous
            || DetectionResult.NeedsPrefabChoice(ranking.Main?.ProjectPath, ranking.Candidates.Count,
                ranking.Scene?.ProjectPath)
            || ranking.Scene?.Roots.Count > 1
            || ranking.PackageChoices.Any(c =>
                string.Equals(c.Path, ranking.Main?.ProjectPath ?? ranking.Scene?.ProjectPath,
                    StringComparison.Ordinal));
        // Autonomy needs 0.65, higher than the 0.55 review threshold. Results between the two ask
        // for confirmation.
        if (!needsChoice && hasTarget && confidence >= 0.65) return DetectionTier.T1HappyPath;
        return DetectionTier.T2Heuristic;
    }
}
