/*
 * Holds what detection concluded about one imported archive: a category, tier and confidence, a
 * main prefab or scene, and candidate prefabs described by parallel lists. Each per-prefab lookup
 * finds the path's position in CandidatePrefabPaths and reads the same position in another list.
 * When that list is shorter, it returns null, false or empty, so a result that lacks a list still
 * answers. Predicates such as NeedsPrefabChoice, NeedsSceneRootChoice, NeedsPackageChoice and
 * CannotAutoSetup combine these fields to decide which choice, if any, is still open.
 */
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Domain;

/// <summary>
/// What the detection service believes an imported archive is.
/// </summary>
public sealed class DetectionResult
{
    public const int CurrentSceneScan = 1;
    public const int CurrentStructureScan = 1;
    public const int MaxReferencedPackageIds = 32;
    public const int CurrentPackageScan = 2;

    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid AssetId { get; set; }

    public AssetCategory Category { get; set; }

    public double Confidence { get; set; }

    public DetectionTier Tier { get; set; }

    public string TargetBase { get; set; }

    public bool TargetBaseFromProject { get; set; }

    public string MainPrefabPath { get; set; }

    public string MainPrefabPackage { get; set; }

    public bool MainPrefabIsFullAvatar { get; set; }

    public string MainScenePath { get; set; }

    public string MainScenePackage {
        get; set;
    }

    public int SceneScan { get; set; }

    public bool? ShipsAvatarScene {
        get; set;
    }

    public AssetCategory? RankedAs {
        get; set;
    }

    public string MainSceneRoot {
        get; set;
    }

    public int StructureScan { get; set; }

    public bool BaseUnknown { get; set; }

    public bool LegacySdk2 { get; set; }

    public bool IsLegacySdk2Base() {
        return Category == AssetCategory.Base && LegacySdk2;
    }

    public string SuggestedBaseName { get; set; }

    public string Notes { get; set; }

    public int SpsPlugCount { get; set; }

    public int PackageScan { get; set; }

    public bool ResolvedByUser { get; set; }

    public bool NeedsPrefabChoice() {
        // Passes the candidate count and main paths into the static overload, so both forms apply
        // one rule.
        return NeedsPrefabChoice(MainPrefabPath, CandidatePrefabPaths.Count, MainScenePath);
    }

    /// <summary>
    /// The same predicate, stated once.
    /// </summary>
    public static bool NeedsPrefabChoice(string mainPrefabPath, int candidateCount, string mainScenePath) {
        // True only when there is no main prefab, no main scene, and at least one candidate. For
        // example, no prefab, three candidates and no scene give true; any main scene gives false.
        return string.IsNullOrEmpty(mainPrefabPath) && candidateCount > 0 && string.IsNullOrEmpty(mainScenePath);
    }

    public bool NeedsSceneRootChoice() {
        // Only a scene-based result can need a root choice, and only when no root is set and two
        // or more roots are candidates. A single candidate root never prompts.
        return HasSceneMain() && string.IsNullOrEmpty(MainSceneRoot) && CandidateSceneRoots.Count > 1;
    }

    public bool NeedsSeparateMaterials() {
        // Missing material GUIDs call for separate materials unless a linked companion already
        // covers them.
        return MissingMaterialGuids.Count > 0 && !HasMaterialCompanions();
    }

    public bool HasMaterialCompanions() {
        // A companion counts as supplying materials whenever its SuppliesModels flag is false.
        return LinkedCompanions.Any(l => !l.SuppliesModels);
    }

    public bool HasNoAvatar() {
        // Requires the scan to say explicitly that no avatar scene ships (false, not null), no
        // main scene, and an avatar flag for every candidate. A flag list shorter than the path
        // list leaves the answer false.
        if (ShipsAvatarScene == false && !HasSceneMain() && CandidatePrefabPaths.Count > 0
            && CandidatePrefabIsAvatar.Count == CandidatePrefabPaths.Count) {
            // A null flag means unknown and keeps the result false, because only explicit false
            // entries count.
            return CandidatePrefabIsAvatar.All(isAvatar => isAvatar == false);
        }
        return false;
    }

    public bool HasSceneMain() {
        return !string.IsNullOrEmpty(MainScenePath);
    }

    public string PackageFor(string prefabPath) {
        // The main prefab's package lives in its own field rather than in the candidate lists, so
        // it is matched first, ordinally.
        if (string.Equals(prefabPath, MainPrefabPath, StringComparison.Ordinal)) {
            return MainPrefabPackage;
        }
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        return index >= 0 && index < CandidatePrefabPackages.Count ? CandidatePrefabPackages[index] : null;
    }

    public string HealthFor(string prefabPath) {
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        return index >= 0 && index < CandidatePrefabHealth.Count ? CandidatePrefabHealth[index] : null;
    }

    public IReadOnlyList<string> MissingModelGuidsAt(int index) {
        // Each candidate's missing model GUIDs are kept as one space-separated string. An index
        // out of range or an empty string yields an empty list.
        if (index < 0 || index >= CandidatePrefabMissingModelGuids.Count || CandidatePrefabMissingModelGuids[index].Length == 0) {
            return Array.Empty<string>();
        }
        // RemoveEmptyEntries drops runs of spaces, so "a  b" gives two GUIDs.
        return CandidatePrefabMissingModelGuids[index].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Sets "missing-model" health on each candidate that has missing model GUIDs and reports
    /// whether any entry changed. It walks the health list, so candidates beyond its length are
    /// left alone.
    /// </summary>
    public bool ReraiseMissingModelHealth() {
        var changed = false;
        for (var i = 0; i < CandidatePrefabHealth.Count; i++) {
            if (MissingModelGuidsAt(i).Count > 0 && CandidatePrefabHealth[i] != "missing-model") {
                CandidatePrefabHealth[i] = "missing-model";
                changed = true;
            }
        }
        return changed;
    }

    public int? RendererCountFor(string prefabPath) {
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        if (index < 0 || index >= CandidatePrefabRendererCounts.Count) {
            return null;
        }
        return CandidatePrefabRendererCounts[index];
    }

    public IReadOnlyCollection<string> StructureFor(string prefabPath) {
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        // An empty stored structure means unknown, and null is returned rather than an empty
        // collection.
        if (index < 0 || index >= CandidatePrefabStructures.Count || CandidatePrefabStructures[index].Length == 0) {
            return null;
        }
        return CandidatePrefabStructures[index].Split('\n');
    }

    /// <summary>
    /// Prefers the stored flag. Otherwise it infers true from a structure entry that is not an
    /// unplaced hide, or from a positive renderer count. It infers false only from
    /// "no-visible-content" health, and null when nothing decides.
    /// </summary>
    public bool? ShowsSomethingFor(string prefabPath) {
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        if (index >= 0 && index < CandidatePrefabShowsSomething.Count) {
            return CandidatePrefabShowsSomething[index];
        }
        var structure = StructureFor(prefabPath);
        if (structure != null && structure.Any(p => !ColorwaySiblings.IsUnplacedHide(p))) {
            return true;
        }
        // A null count compares false here, so an unknown renderer count falls through to the
        // health check.
        if (RendererCountFor(prefabPath) > 0) {
            return true;
        }
        return HealthFor(prefabPath) == "no-visible-content" ? false : null;
    }

    public static string StoredStructure(IReadOnlyCollection<string> structure) {
        // A path containing a newline would split wrongly in StructureFor, so such a structure,
        // like a null one, is stored as empty and reads back as null.
        if (structure == null || structure.Any(p => p.Contains('\n', StringComparison.Ordinal))) {
            return string.Empty;
        }
        return string.Join('\n', structure);
    }

    public string SourceModelFor(string prefabPath) {
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        if (index < 0 || index >= CandidatePrefabSourceModels.Count || CandidatePrefabSourceModels[index].Length == 0) {
            return null;
        }
        return CandidatePrefabSourceModels[index];
    }

    public bool IsFullAvatarPrefab(string prefabPath) {
        if (string.Equals(prefabPath, MainPrefabPath, StringComparison.Ordinal)) {
            return MainPrefabIsFullAvatar;
        }
        var index = CandidatePrefabPaths.IndexOf(prefabPath);
        return index >= 0 && index < CandidatePrefabIsFullAvatar.Count && CandidatePrefabIsFullAvatar[index];
    }

    public IReadOnlyList<string> PackagesFor(string path) {
        var choice = PackageChoices.FirstOrDefault(c => string.Equals(c.Path, path, StringComparison.Ordinal));
        // Returns a fresh array, so callers cannot change the stored choice through it.
        return choice == null ? Array.Empty<string>() : choice.Packages.ToArray();
    }

    public bool NeedsPackageChoice(string prefabPath = null) {
        // A null prefabPath falls back through SetupPathFor to the main prefab, then the main
        // scene. A choice is needed only when that path lists two or more packages.
        return PackagesFor(SetupPathFor(prefabPath)).Count > 1;
    }

    public string PickedPackage(string package) {
        if (package == null) {
            return null;
        }
        // Keeps the package only if some choice lists it after its first entry. A package that
        // appears only first, or nowhere, yields null.
        return PackageChoices.Any(c => c.Packages.Skip(1).Contains(package, StringComparer.Ordinal)) ? package : null;
    }

    public string SetupPathFor(string prefabPath) => prefabPath ?? MainPrefabPath ?? MainScenePath;

    public DetectionShape Shape { get; set; }

    public bool CannotAutoSetup() {
        // A base with no main prefab, no candidate prefab and no main scene leaves nothing to set
        // up from.
        return Category == AssetCategory.Base
            && string.IsNullOrEmpty(MainPrefabPath)
            && CandidatePrefabPaths.Count == 0
            && string.IsNullOrEmpty(MainScenePath);
    }

    public bool RoutesToManualFallback() {
        // A user resolution lifts the manual fallback even while the tier stays T3ManualFallback.
        return Tier == DetectionTier.T3ManualFallback && !ResolvedByUser;
    }

    public IList<string> TargetBaseCandidates { get; set; } = new List<string>();
    public IList<string> CandidateSceneRoots { get; set; } = new List<string>();
    /// <summary>
    /// The CandidatePrefab lists below are read by position against this list, so entries must be
    /// added, removed and ordered together.
    /// </summary>
    public IList<string> CandidatePrefabPaths { get; set; } = new List<string>();
    public IList<string> CandidatePrefabPackages { get; set; } = new List<string>();
    public IList<bool> CandidatePrefabIsFullAvatar { get; set; } = new List<bool>();
    public IList<bool?> CandidatePrefabIsAvatar { get; set; } = new List<bool?>();
    public IList<string> CandidatePrefabHealth { get; set; } = new List<string>();
    public IList<int> CandidatePrefabRendererCounts { get; set; } = new List<int>();
    public IList<bool?> CandidatePrefabShowsSomething { get; set; } = new List<bool?>();
    public IList<string> CandidatePrefabSourceModels { get; set; } = new List<string>();
    /// <summary>
    /// Holds one space-separated GUID string per candidate, as read by MissingModelGuidsAt.
    /// </summary>
    public IList<string> CandidatePrefabMissingModelGuids { get; set; } = new List<string>();
    /// <summary>
    /// Holds one newline-joined string per candidate, as written by StoredStructure.
    /// </summary>
    public IList<string> CandidatePrefabStructures { get; set; } = new List<string>();
    public string StructurePackages { get; set; } = string.Empty;
    public IList<string> LegacySdk2PrefabPaths { get; set; } = new List<string>();
    public IList<ShaderDependency> ShaderDependencies { get; set; } = new List<ShaderDependency>();
    public IList<string> CompanionPackages { get; set; } = new List<string>();
    public IList<string> CompanionPackageProbeAssets { get; set; } = new List<string>();
    public IList<string> CompanionPackageEvidence { get; set; } = new List<string>();
    public IList<string> MissingMaterialGuids { get; set; } = new List<string>();
    public IList<string> ReferencedPackageIds { get; set; } = new List<string>();
    public IList<EmbeddedPackage> EmbeddedPackages { get; set; } = new List<EmbeddedPackage>();
    public IList<string> AssemblyDefinitionGuids { get; set; } = new List<string>();
    public IList<LinkedCompanion> LinkedCompanions { get; set; } = new List<LinkedCompanion>();
    public IList<PackageChoice> PackageChoices { get; set; } = new List<PackageChoice>();
    public IList<Guid> CompanionOfAssetIds { get; set; } = new List<Guid>();
    public DateTimeOffset AnalyzedAt { get; set; } = DateTimeOffset.UtcNow;
}
