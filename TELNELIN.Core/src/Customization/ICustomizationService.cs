/*
 * Edits one avatar project's customizations, and every member takes the project id first. The
 * synchronous members add, change, reset or remove recorded entries and return without awaiting.
 * The awaited members read from or sync to the project, take an optional cancellation token, and
 * most also take an optional progress sink typed to CustomizationStage (StartingEditor, Reading,
 * ImportingTexture, Syncing, InstallingPackages). Each Sync method has a saveScene flag that
 * defaults to true. Socket and plug overrides come in matching upsert, prune, reset and shipped
 * remove/restore sets.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

public partial interface ICustomizationService
{
    /// <summary>
    /// The progress sink defaults to null, so a caller that shows no stage can omit it.
    /// </summary>
    Task<IReadOnlyList<MaterialSlotView>> GetMaterialsAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Addresses one material by renderer path plus slot index, so a renderer with several slots
    /// needs one call per slot.
    /// </summary>
    Task<BridgeMaterialDescription> GetMaterialDescriptionAsync(Guid projectId, string rendererPath, int slot, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeShaderPreset>> GetShaderPresetsAsync(Guid projectId, ShaderFamily family, CancellationToken cancellationToken = default);

    Task<BridgeShaderPresetDiff> ReadShaderPresetAsync(Guid projectId, string presetAssetPath, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeProjectMaterial>> GetProjectMaterialsAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the wanted locked value rather than toggling it, so repeating a call with the same
    /// value asks for the same state.
    /// </summary>
    Task<BridgeMaterialLockState> SetMaterialLockedAsync(Guid projectId, string materialPath, bool locked, CancellationToken cancellationToken = default);

    /// <summary>
    /// The upsert takes a whole entry and returns one of the same type, while the remove below
    /// addresses it only by its Guid.
    /// </summary>
    MaterialCustomization UpsertMaterialCustomization(Guid projectId, MaterialCustomization entry);

    void RemoveMaterialCustomization(Guid projectId, Guid customizationId);

    MaterialGroupCustomization UpsertMaterialGroupCustomization(Guid projectId, MaterialGroupCustomization entry);

    /// <summary>
    /// Looks a group up by its original material path rather than by id, unlike
    /// RemoveMaterialGroupCustomization.
    /// </summary>
    MaterialGroupCustomization FindMaterialGroupCustomization(Guid projectId, string originalMaterialPath);

    void RemoveMaterialGroupCustomization(Guid projectId, Guid customizationId);

    /// <summary>
    /// saveScene defaults to true; passing false asks for the sync without the scene save, which
    /// every other Sync method allows too.
    /// </summary>
    Task<MaterialSyncResult> SyncMaterialsAsync(Guid projectId, bool saveScene = true, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the entries to preview as an explicit list, and the MaterialPreviewOutcome result can
    /// be Applied, NeedsFullSync or Dropped, so a caller has to handle the two non-applied answers.
    /// </summary>
    Task<MaterialPreviewOutcome> PreviewMaterialsAsync(Guid projectId, IReadOnlyList<MaterialCustomization> entries, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BoneChainView>> GetBoneChainsAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// A PhysBone preset goes in as a whole selection and comes out by that selection's Guid.
    /// </summary>
    PhysBoneSelection SetPhysBonePreset(Guid projectId, PhysBoneSelection selection);

    void RemovePhysBonePreset(Guid projectId, Guid selectionId);

    Task<PhysBoneSyncResult> SyncPhysBonesAsync(Guid projectId, bool saveScene = true, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AvatarPartView>> GetAvatarPartsAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// HidePart and SetPartRest both return a BuiltInPartOverride, ShowPart removes one by its
    /// override id, and FindPartOverride looks one up by path.
    /// </summary>
    BuiltInPartOverride HidePart(Guid projectId, string path, string partName);

    void ShowPart(Guid projectId, Guid overrideId);

    /// <summary>
    /// The shown flag picks between the two rest kinds BuiltInPartOverrideKind lists beside
    /// Removed.
    /// </summary>
    BuiltInPartOverride SetPartRest(Guid projectId, string path, string partName, bool shown);

    BuiltInPartOverride FindPartOverride(Guid projectId, string path);

    Task<BuiltInSyncResult> SyncBuiltInsAsync(Guid projectId, bool saveScene = true, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<RendererBlendshapesView>> GetBlendshapesAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    BlendshapeCustomization UpsertBlendshapeCustomization(Guid projectId, BlendshapeCustomization entry);

    void RemoveBlendshapeCustomization(Guid projectId, Guid customizationId);

    Task<BlendshapeSyncResult> SyncBlendshapesAsync(Guid projectId, bool saveScene = true, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    TransformOverride UpsertTransformOverride(Guid projectId, TransformOverride entry);

    void RemoveTransformOverride(Guid projectId, Guid overrideId);

    /// <summary>
    /// Returns an int, unlike the single-entry remove methods, which return nothing.
    /// </summary>
    int ClearTransformOverrides(Guid projectId);

    /// <summary>
    /// The component is Position, Rotation or Scale, and the call returns a TransformOverride for
    /// the given override id.
    /// </summary>
    TransformOverride ResetTransformComponent(Guid projectId, Guid overrideId, TransformComponent component);

    Anchor UpsertAnchor(Guid projectId, Anchor anchor);

    void RemoveAnchor(Guid projectId, Guid anchorId);

    /// <summary>
    /// Creates a socket from a base name, a bone path and that bone's display name; later calls
    /// address the socket by the returned id.
    /// </summary>
    Socket AddSocket(Guid projectId, string baseName, string bonePath, string boneDisplayName);

    Socket RenameSocket(Guid projectId, Guid socketId, string name);

    Socket UpdateSocket(Guid projectId, Socket socket);

    void DeleteSocket(Guid projectId, Guid socketId);

    /// <summary>
    /// shipped is optional and defaults to null; when given, it is a SocketShippedValues passed
    /// alongside the patch.
    /// </summary>
    SocketOverride UpsertSocketOverride(Guid projectId, SocketOverride patch, SocketShippedValues shipped = null);

    /// <summary>
    /// Takes shipped values keyed by path for the whole project and returns an int;
    /// PrunePlugOverrides has the same shape.
    /// </summary>
    int PruneSocketOverrides(Guid projectId, IReadOnlyDictionary<string, SocketShippedValues> shipped);

    void ResetSocketOverride(Guid projectId, string path);

    /// <summary>
    /// The SocketSetting names the one setting to reset, from Deformation to Icon, whereas
    /// ResetSocketOverride resets by path without naming one.
    /// </summary>
    SocketOverride ResetSocketSetting(Guid projectId, string path, SocketSetting setting);

    /// <summary>
    /// RemoveShippedSocket and RestoreShippedSocket form a pair addressed by path, and each returns
    /// a SocketOverride.
    /// </summary>
    SocketOverride RemoveShippedSocket(Guid projectId, string path);

    SocketOverride RestoreShippedSocket(Guid projectId, string path);

    Task<BridgeStandardSocketPlan> PlanStandardSocketsAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a StandardSocketSet, the same type RestoreStandardSocketsAsync takes as previous, so a
    /// caller can hold an earlier set and hand it back.
    /// </summary>
    Task<StandardSocketSetResult> AddStandardSocketsAsync(Guid projectId, StandardSocketSet request, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    Task<StandardSocketRemoveResult> RemoveStandardSocketsAsync(Guid projectId, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    Task RestoreStandardSocketsAsync(Guid projectId, StandardSocketSet previous, CancellationToken cancellationToken = default);

    /// <summary>
    /// GoGoLocoVariant is None, All or Beyond, while RestoreGoGoLocoAsync takes no variant, only
    /// the project.
    /// </summary>
    Task<GoGoLocoSetResult> SetGoGoLocoAsync(Guid projectId, GoGoLocoVariant variant, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    Task RestoreGoGoLocoAsync(Guid projectId, CancellationToken cancellationToken = default);

    Task<LollipopState> GetLollipopStateAsync(Guid projectId, string path, CancellationToken cancellationToken = default);

    Task<LollipopSetupResult> MatchLollipopSkinAsync(Guid projectId, string path, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// preview defaults to false. The lollipop members address one lollipop by path, except
    /// AdoptLollipopsAsync, which covers the whole project and returns an int.
    /// </summary>
    Task<LollipopSetupResult> SetLollipopColorsAsync(Guid projectId, string path, BridgeLollipopColors colors, bool preview = false, CancellationToken cancellationToken = default);

    Task<int> AdoptLollipopsAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The plug override members mirror the socket ones, with PlugSetting (Deformation, Autorig,
    /// Overrun, Length, Radius, HipAvoidance) as the per-setting choice.
    /// </summary>
    PlugOverride UpsertPlugOverride(Guid projectId, PlugOverride patch, PlugShippedValues shipped = null);

    int PrunePlugOverrides(Guid projectId, IReadOnlyDictionary<string, PlugShippedValues> shipped);

    void ResetPlugOverride(Guid projectId, string path);

    PlugOverride ResetPlugSetting(Guid projectId, string path, PlugSetting setting);

    PlugOverride RemoveShippedPlug(Guid projectId, string path);

    PlugOverride RestoreShippedPlug(Guid projectId, string path);

    /// <summary>
    /// anchorId is nullable and bonePath defaults to null, so the signature lets a call name an
    /// anchor, a bone path, both, or neither.
    /// </summary>
    Task<AttachResult> AttachToAnchorAsync(Guid projectId, string path, Guid? anchorId, string bonePath = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Detaches by anchor id and returns a list of strings rather than a count.
    /// </summary>
    Task<IReadOnlyList<string>> DetachAllAsync(Guid projectId, Guid anchorId, CancellationToken cancellationToken = default);

    Task<TransformSyncResult> SyncTransformsAsync(Guid projectId, bool saveScene = true, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The texture members are synchronous except ImportTextureAsync, which takes a source file
    /// path, accepts a progress sink and returns a string.
    /// </summary>
    IReadOnlyList<TextureCandidate> GetTextureVariantCandidates(Guid projectId, string currentTexturePath);

    IReadOnlyList<string> GetProjectTextures(Guid projectId);

    Task<string> ImportTextureAsync(Guid projectId, string sourceFilePath, IProgress<CustomizationStage> progress = null, CancellationToken cancellationToken = default);
}
