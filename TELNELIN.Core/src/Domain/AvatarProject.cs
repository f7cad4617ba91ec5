/*
 * Holds one avatar project's stored state: the base asset and Unity paths, upload settings and
 * optimisation switches, and the edit lists for toggles, materials, blendshapes, physbones,
 * transforms, attachments and built-in parts. Each edit area pairs a Revision counter with a
 * SyncedRevision, and the area reads as dirty while the two differ. Code that changes a list is
 * expected to bump its revision, and code that pushes the list to the Unity project copies that
 * value into the synced one. TakeOverResyncOwed adds a second reason to resync abilities when the
 * project was stored under an older take-over rule.
 */
using System.Text.Json.Serialization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Domain;

public sealed class AvatarProject : IFormatStamped
{
    /// <summary>The format this build writes.</summary>
    int IFormatStamped.CurrentFormat => CurrentTakeOverRule;

    public int Format { get; set; }

    /// <summary>The take-over rule this build applies.</summary>
    public const int CurrentTakeOverRule = 1;

    /// <summary>
    /// A revision counted up from zero never equals this value, so a synced revision set to it
    /// never matches a real revision and the area reads as dirty.
    /// </summary>
    public const int UnknownSyncedRevision = -1;

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Guid? BaseAssetId { get; set; }
    public string? BasePrefabPath { get; set; }
    public string? BaseSceneRoot { get; set; }
    public string? BasePackagePath { get; set; }
    public IList<PackageImport> PackageImports { get; set; } = [];

    /// <summary>The package a recorded file came in with, null for a local file, and also null for a file the record does not cover.</summary>
    public string? RecordedPackage(Guid assetId, string path)
    {
        // Matches the asset id and the path with ordinal, case-sensitive comparison. Only the
        // first matching import counts, so a later duplicate entry for the same file is ignored.
        var result = PackageImports.FirstOrDefault(i => i.AssetId == assetId && string.Equals(i.Path, path, StringComparison.Ordinal));
        // An interrupted import, or one whose package name is null or empty, returns null just as
        // a local file does. The result alone cannot tell these cases apart.
        return result is not null && !result.Interrupted && result.Package is { Length: > 0 } ? result.Package : null;
    }

    public string? BaseInstanceName { get; set; }
    public string? UnityProjectPath { get; set; }
    public string? BlueprintId { get; set; }

    /// <summary>
    /// Not serialised, so it is null again after the project is read back from JSON.
    /// </summary>
    [JsonIgnore]
    public KeptSharedBlueprint? KeptSharedBlueprint { get; set; }
    public string? UploadName { get; set; }
    public string? UploadDescription { get; set; }
    public string? UploadVisibility { get; set; }
    public DateTimeOffset? LastUploadedAt { get; set; }
    public string? UploadThumbnailPath { get; set; }
    /// <summary>
    /// Not serialised either, so it is null after a reload.
    /// </summary>
    [JsonIgnore]
    public string? UploadBuildFingerprint { get; set; }
    public LiteVersion? LiteVersion { get; set; }
    /// <summary>
    /// These upload switches default to true. System.Text.Json keeps a property's initializer when
    /// the stored JSON lacks that key, so a stored project without one of these keys reads that
    /// switch as on.
    /// </summary>
    public bool OptimizeOnUpload { get; set; } = true;
    public IList<DecimationBias> DecimationBiases { get; set; } = [];
    public int? DecimationTargetTriangles { get; set; }
    public bool PhysBoneTrimOnUpload { get; set; } = true;
    public bool SkinnedMeshMergeOnUpload { get; set; } = true;
    public bool LegacyDpsLightsOnUpload { get; set; } = true;
    public bool AudioVariantTrimOnUpload { get; set; } = true;
    public bool SocketBudgetOnUpload { get; set; } = true;
    public bool OffAtRestOnUpload { get; set; } = true;
    public bool DormantPhysBonesOnUpload { get; set; } = true;
    public IList<PhysBoneWeight> PhysBoneWeights { get; set; } = [];
    public IList<SocketWeight> SocketWeights { get; set; } = [];
    public bool CompressTexturesOnUpload { get; set; } = true;
    public IList<TextureBias> TextureBiases { get; set; } = [];

    /// <summary>The avatar size to pin the user's Scale parameter at, in metres; null for no pin.</summary>
    public double? TargetHeightMeters { get; set; }

    public int TogglesRevision { get; set; }
    public int TogglesSyncedRevision { get; set; }

    /// <summary>
    /// For example, BuiltInsRevision 5 against BuiltInsSyncedRevision 4 reads as dirty until the
    /// synced value is set to 5.
    /// </summary>
    public bool BuiltInsDirty => BuiltInsRevision != BuiltInsSyncedRevision;
    /// <summary>
    /// True for either of two reasons: ability edits that have not been synced, or a take-over
    /// resync owed under an older rule even when nothing was edited.
    /// </summary>
    public bool AbilitiesDirty => AbilitiesEdited || TakeOverResyncOwed;

    /// <summary>
    /// Toggles and menu overrides share this one flag, so an unsynced change to either list's
    /// revision marks abilities as edited.
    /// </summary>
    public bool AbilitiesEdited => TogglesRevision != TogglesSyncedRevision || MenuOverridesRevision != MenuOverridesSyncedRevision;
    public IList<AppliedOutfit> AppliedOutfits { get; set; } = [];
    public IList<AbilityToggle> Toggles { get; set; } = [];

    public List<string> TakenOverParameters { get; set; } = [];
    public List<string> BudgetDeniedParameters { get; set; } = [];

    /// <summary>
    /// Owed only when the stored rule is older than this build's rule, abilities have been synced
    /// at least once, and some toggle has piece targets or shows whole outfits. For example,
    /// TakeOverRule 0, TogglesSyncedRevision 3 and one toggle with two piece targets gives true,
    /// while a project whose toggles were never synced gives false.
    /// </summary>
    public bool TakeOverResyncOwed => TakeOverRule < CurrentTakeOverRule
        && TogglesSyncedRevision > 0
        && Toggles.Any(t => t.PieceTargets.Count > 0 || OutfitSwitch.ShowsWholeOutfits(t));

    public IList<MenuOverride> MenuOverrides { get; set; } = [];
    public int MenuOverridesRevision { get; set; }
    public int MenuOverridesSyncedRevision { get; set; }
    /// <summary>
    /// Defaults to 0, which is below CurrentTakeOverRule, until something stores the current rule.
    /// </summary>
    public int TakeOverRule { get; set; }
    public IList<MaterialCustomization> MaterialCustomizations { get; set; } = [];
    public IList<MaterialGroupCustomization> MaterialGroupCustomizations { get; set; } = [];
    public IList<BuiltInPartOverride> BuiltInOverrides { get; set; } = [];

    public IList<TakenOffShapeSetting> ColorwayMemory { get; set; } = [];
    public IList<TakenOffPieceSetting> ColorwayPieceMemory { get; set; } = [];
    public IList<TakenOffAbility> ColorwayAbilityMemory { get; set; } = [];
    public int MaterialsRevision { get; set; }
    public int MaterialsSyncedRevision { get; set; }
    public int BuiltInsRevision { get; set; }
    public int BuiltInsSyncedRevision { get; set; }
    public IList<BlendshapeCustomization> BlendshapeCustomizations { get; set; } = [];
    public int BlendshapesRevision { get; set; }
    public int BlendshapesSyncedRevision { get; set; }
    public IList<PhysBoneSelection> PhysBoneSelections { get; set; } = [];
    public int PhysBonesRevision { get; set; }
    public int PhysBonesSyncedRevision { get; set; }
    public StandardSocketSet? StandardSocketSet { get; set; }
    public GoGoLocoVariant? GoGoLoco { get; set; }
    public IList<TransformOverride> TransformOverrides { get; set; } = [];
    public int TransformsRevision { get; set; }
    public int TransformsSyncedRevision { get; set; }
    public IList<Anchor> Anchors { get; set; } = [];
    public IList<Socket> Sockets { get; set; } = [];
    public IList<SocketOverride> SocketOverrides { get; set; } = [];
    public IList<PlugOverride> PlugOverrides { get; set; } = [];
    public IList<LollipopSetup> LollipopSetups { get; set; } = [];
    public int AttachmentsRevision { get; set; }
    public int AttachmentsSyncedRevision { get; set; }
    public bool AttachmentsDirty => AttachmentsRevision != AttachmentsSyncedRevision;

    /// <summary>
    /// Also true when only attachments changed. For example, TransformsRevision 4 equal to its
    /// synced 4, with AttachmentsRevision 2 against synced 1, still reads as dirty.
    /// </summary>
    public bool TransformsDirty => TransformsRevision != TransformsSyncedRevision || AttachmentsDirty;

    /// <summary>The edited regions that have not reached the Unity project.</summary>
    public SceneEditAreas UnsavedSceneEdits { get; set; }
    public DateTimeOffset? LastOpenedAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    public string? StudioBackground { get; set; }
    public Guid? LightingPresetId { get; set; }

    /// <summary>How the avatar test debounces hand gestures for this avatar.</summary>
    public GestureDebounceMode GestureDebounceMode { get; set; }

    /// <summary>When the project was last touched: the later of LastOpenedAt and UpdatedAt.</summary>
    public DateTimeOffset LastUsedAt => LastOpenedAt is { } opened && opened > UpdatedAt ? opened : UpdatedAt;
}
