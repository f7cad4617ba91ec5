/*
 * Declares the asynchronous contract callers use to drive a Unity editor over the bridge. It
 * covers connectivity checks, scenes and assets, avatar materials, physics, transforms and
 * sockets, SDK build and upload, a remote viewport and an avatar test session. Every
 * Task-returning member ends with an optional CancellationToken. Implementers must supply every
 * member except three that have default bodies: the DialogBlocked event and UseDialogSettler,
 * whose defaults do nothing, and the MeasureAvatarPerformanceAsync overload taking offAtRestKeep,
 * which forwards to the two-argument form. Results typed as nullable, such as asset previews,
 * shader presets, lock states and lollipop states, must be null-checked by callers.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Headless control of a running Unity editor, over the TELNELIN bridge.
/// </summary>
public interface IUnityBridgeClient
{
    /// <summary>
    /// Reachability — and, when the editor answers, its liveness.
    /// </summary>
    Task<BridgePing> PingAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the same BridgeHello type as WaitForReloadRecoveryAsync, so a caller can handle the
    /// first handshake and the one after a reload through one type.
    /// </summary>
    Task<BridgeHello> HelloAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports only a yes or no, unlike PingAsync, whose BridgePing result can carry the editor's
    /// liveness as well as reachability.
    /// </summary>
    Task<bool> IsBridgeUpAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits until the bridge answers or <paramref name="deadline"/> passes.
    /// </summary>
    Task WaitForBridgeAsync(TimeSpan deadline, CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits out an assembly reload.
    /// </summary>
    Task<BridgeHello> WaitForReloadRecoveryAsync(int lastSeenGeneration, TimeSpan deadline,
        CancellationToken cancellationToken = default);

    // ----------------------------------------------------------------- scene

    Task<BridgeSceneRoots> ListSceneRootsAsync(CancellationToken cancellationToken = default);

    Task<BridgeSceneState> GetSceneStateAsync(CancellationToken cancellationToken = default);

    Task<BridgeSceneSaveResult> SaveSceneAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no scene path, so which scene opens is up to the implementation; the bool is the only
    /// outcome the caller sees.
    /// </summary>
    Task<bool> OpenSceneAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports through a BridgeImportResult rather than a bool as OpenSceneAsync does, so callers
    /// inspect that object for the outcome.
    /// </summary>
    Task<BridgeImportResult> ImportPackageAsync(string packagePath,
        CancellationToken cancellationToken = default);

    // ----------------------------------------------------------------- editor

    Task<BridgeCompileLedger> ListCompileErrorsAsync(CancellationToken cancellationToken = default);

    Task<bool> AssetExistsAsync(string assetPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// folderFilter is optional and null by default; the prefabs come back as a read-only list of
    /// strings.
    /// </summary>
    Task<IReadOnlyList<string>> FindPrefabsAsync(string? folderFilter = null,
        CancellationToken cancellationToken = default);

    Task<BridgeInstantiatedPrefab> InstantiatePrefabAsync(string assetPath,
        string? parentName = null, CancellationToken cancellationToken = default);

    Task<BridgePromoteSceneAvatarResult> PromoteSceneAvatarAsync(string scenePath,
        string? root = null, CancellationToken cancellationToken = default);

    Task<BridgeSetupOutfitResult> SetupOutfitAsync(string target, string? rootName = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes with no value, while RefreshAssetsAndWaitAsync below reports a bool a caller can
    /// test before going on.
    /// </summary>
    Task RefreshAssetsAsync(CancellationToken cancellationToken = default);

    Task<bool> RefreshAssetsAndWaitAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Addresses the object by a single name; DeleteObjectAtPathAsync instead takes a root name
    /// plus a path, the same pairing as the two query methods below.
    /// </summary>
    Task DeleteObjectAsync(string objectName, CancellationToken cancellationToken = default);

    /// <summary>
    /// rootName is optional here but required in QueryObjectAtPathAsync; both return
    /// BridgeObjectQueryResult, so callers can handle either lookup the same way.
    /// </summary>
    Task<BridgeObjectQueryResult> QueryObjectByNameAsync(string name, string? rootName = null,
        CancellationToken cancellationToken = default);

    Task<BridgeObjectQueryResult> QueryObjectAtPathAsync(string rootName, string path,
        CancellationToken cancellationToken = default);

    Task DeleteObjectAtPathAsync(string rootName, string path,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Each Sync method in this interface takes the avatar root name plus a read-only list and
    /// returns its own BridgeSync…Result type.
    /// </summary>
    Task<BridgeSyncTogglesResult> SyncTogglesAsync(string avatarRootName,
        IReadOnlyList<BridgeToggleSpec> toggles, CancellationToken cancellationToken = default);

    Task<BridgeAvatarParameters> GetAvatarParametersAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeMenuInventory> ListMenuItemsAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeFxAbility>> TraceFxAbilitiesAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeSyncMenuOverridesResult> SyncMenuOverridesAsync(string avatarRootName,
        IReadOnlyList<BridgeMenuOverrideSpec> overrideSpecs,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeRendererBlendshapes>> ListBlendshapesAsync(string targetObjectName,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeRendererMaterials>> ListMaterialsAsync(string avatarRootName,
        BridgeMaterialPropertyQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Identifies one material by renderer path plus slot index, the same addressing
    /// PreviewMaterialPropsAsync uses.
    /// </summary>
    Task<BridgeMaterialDescription> DescribeMaterialAsync(string avatarRootName, string rendererPath,
        int slot, CancellationToken cancellationToken = default);

    /// <summary>
    /// maxSize defaults to 128; the nullable result means a caller must cope with getting no
    /// preview back.
    /// </summary>
    Task<BridgeAssetPreview?> GetAssetPreviewAsync(string assetPath, int maxSize = 128,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeProjectMaterial>> ListProjectMaterialsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeShaderPreset>> ListShaderPresetsAsync(string family,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Nullable result: callers must check for null before reading the diff.
    /// </summary>
    Task<BridgeShaderPresetDiff?> ReadShaderPresetAsync(string assetPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Like ReadShaderPresetAsync, may yield null, so the lock state must be checked before use.
    /// </summary>
    Task<BridgeMaterialLockState?> SetMaterialLockedAsync(string materialPath, bool locked,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// tolerant defaults to false, so a caller gets the non-tolerant form unless it passes true.
    /// </summary>
    Task<BridgeSyncMaterialsResult> SyncMaterialOverridesAsync(string avatarRootName,
        IReadOnlyList<BridgeMaterialOverrideSpec> overrideSpecs, bool tolerant = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Every property map is optional and null by default, so a call may carry only colors, only
    /// floats or any mix; vectors and textureST map each name to a list of doubles.
    /// </summary>
    Task<BridgeMaterialPreviewResult> PreviewMaterialPropsAsync(string avatarRootName,
        string rendererPath, int slot,
        IReadOnlyDictionary<string, string>? colors = null,
        IReadOnlyDictionary<string, double>? floats = null,
        IReadOnlyDictionary<string, IReadOnlyList<double>>? vectors = null,
        IReadOnlyDictionary<string, IReadOnlyList<double>>? textureST = null,
        CancellationToken cancellationToken = default);

    // ------------------------------------------------------- avatar physics

    Task<IReadOnlyList<BridgeBoneChain>> ListBoneChainsAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeSyncPhysBonesResult> SyncPhysBonePresetsAsync(string avatarRootName,
        IReadOnlyList<BridgePhysBonePresetSpec> presets,
        CancellationToken cancellationToken = default);

    // ------------------------------------------------------- live transforms

    Task<BridgeBoneList> ListBonesAsync(string avatarRootName, bool itemBones = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// GetTransformAsync and ConvertTransformAsync both address a transform by avatar root name
    /// plus path.
    /// </summary>
    Task<BridgeTransformInfo> GetTransformAsync(string avatarRootName, string path,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// from is required, while position and rotation are nullable with null defaults, so a call may
    /// pass either, both or neither.
    /// </summary>
    Task<BridgeConvertedTransform> ConvertTransformAsync(string avatarRootName, string path,
        BridgeGizmoSpace from, BridgeVector3? position = null, BridgeVector3? rotation = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The default accessors drop every handler, so subscribing through an implementation that does
    /// not supply its own add and remove never delivers a notification.
    /// </summary>
    public event EventHandler<BridgeException>? DialogBlocked
    {
        add { }
        remove { }
    }

    /// <summary>
    /// The default body discards the settler, so on an implementation without its own version this
    /// call has no effect; a settler receives the BridgeException and a token and yields a bool.
    /// </summary>
    void UseDialogSettler(Func<BridgeException, CancellationToken, Task<bool>> settler)
    {
    }

    Task<BridgeAttachmentInfo> DescribeAttachmentAsync(string avatarRootName, string path,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeAttachmentInfo>> ListAttachablesAsync(string avatarRootName,
        string path, CancellationToken cancellationToken = default);

    Task<BridgeSyncTransformsResult> SyncTransformsAsync(string avatarRootName,
        IReadOnlyList<BridgeTransformSpec> transforms, CancellationToken cancellationToken = default);

    Task<BridgeSyncAnchorsResult> SyncAnchorsAsync(string avatarRootName,
        IReadOnlyList<BridgeAnchorSpec> anchors, CancellationToken cancellationToken = default);

    Task<BridgeSyncSocketsResult> SyncSocketsAsync(string avatarRootName,
        IReadOnlyList<BridgeSocketSpec> sockets, CancellationToken cancellationToken = default);

    Task<BridgeSyncSocketOverridesResult> SyncSocketOverridesAsync(string avatarRootName,
        IReadOnlyList<BridgeSocketOverrideSpec> socketOverrides,
        CancellationToken cancellationToken = default);

    Task<BridgeSyncPlugOverridesResult> SyncPlugOverridesAsync(string avatarRootName,
        IReadOnlyList<BridgePlugOverrideSpec> plugOverrides,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// anchorId is a nullable Guid with no default, so callers must pass it, even as null; bonePath
    /// is optional.
    /// </summary>
    Task<BridgeAttachResult> AttachToAnchorAsync(string avatarRootName, string path, Guid? anchorId,
        string? bonePath = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// keepOffsets defaults to true and seedAtBone to false; other combinations must be passed
    /// explicitly.
    /// </summary>
    Task<BridgeLinkToBoneResult> LinkToBoneAsync(string avatarRootName, string path, string bonePath,
        bool keepOffsets = true, bool seedAtBone = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// excludePaths is optional and null by default; the plan comes back as its own type, separate
    /// from the add and remove results.
    /// </summary>
    Task<BridgeStandardSocketPlan> PlanStandardSocketsAsync(string avatarRootName,
        IReadOnlyList<string>? excludePaths = null,
        CancellationToken cancellationToken = default);

    Task<BridgeAddStandardSocketsResult> AddStandardSocketsAsync(string avatarRootName,
        BridgeStandardSocketRequest request,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// keepEdited defaults to false, so a caller passes true to ask for the keep-edited form.
    /// </summary>
    Task<BridgeRemoveStandardSocketsResult> RemoveStandardSocketsAsync(string avatarRootName,
        IReadOnlyList<string> names, bool keepEdited = false,
        CancellationToken cancellationToken = default);

    Task<BridgeGoGoLocoState> GetGoGoLocoStateAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Shares BridgeGoGoLocoSetResult with RestoreShippedGoGoLocoAsync, so both outcomes can be
    /// handled by the same code.
    /// </summary>
    Task<BridgeGoGoLocoSetResult> SetGoGoLocoAsync(string avatarRootName, GoGoLocoVariant variant,
        CancellationToken cancellationToken = default);

    Task<BridgeGoGoLocoSetResult> RestoreShippedGoGoLocoAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeLegacyMaterialUpgrade> UpgradeLegacyMaterialsAsync(string avatarRootName,
        string path, CancellationToken cancellationToken = default);

    Task<BridgeProbeAnchorsResult> MatchProbeAnchorsAsync(string avatarRootName,
        IReadOnlyList<string> items, CancellationToken cancellationToken = default);

    /// <summary>
    /// Nullable result: callers must allow for no state coming back.
    /// </summary>
    Task<BridgeLollipopState?> GetLollipopStateAsync(string avatarRootName, string path,
        CancellationToken cancellationToken = default);

    Task<BridgeLollipopSetupResult> SetupLollipopAsync(string avatarRootName, string path,
        BridgeLollipopSetupRequest request, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeAvatarPart>> ListAvatarPartsAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Only hiddenPaths is required; restHiddenPaths and restShownPaths default to null, so either
    /// may be left unset.
    /// </summary>
    Task<BridgeSyncBuiltinsResult> SyncBuiltinOverridesAsync(string avatarRootName,
        IReadOnlyList<string> hiddenPaths,
        IReadOnlyList<string>? restHiddenPaths = null,
        IReadOnlyList<string>? restShownPaths = null,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeRendererBlendshapeState>> ListBlendshapeStateAsync(
        string avatarRootName, CancellationToken cancellationToken = default);

    Task<BridgeDecimationInventory> ListDecimationRenderersAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeAvatarHeight> MeasureAvatarHeightAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This two-argument form is what the offAtRestKeep overload at the end of the interface falls
    /// back to.
    /// </summary>
    Task<BridgeScenePerformance> MeasureAvatarPerformanceAsync(string avatarRootName,
        CancellationToken cancellationToken = default);

    Task<BridgeSyncBlendshapesResult> SyncBlendshapeWeightsAsync(string avatarRootName,
        IReadOnlyList<BridgeBlendshapeRendererSpec> renderers,
        CancellationToken cancellationToken = default);

    Task OpenSdkPanelAsync(CancellationToken cancellationToken = default);

    Task<BridgeLoginStatus> GetLoginStatusAsync(CancellationToken cancellationToken = default);

    Task<BridgeUploadAgreement> GetUploadAgreementAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeAutoFix>> ListAutoFixesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// StartBuildAndUploadAsync, GetBuildStatusAsync and CancelBuildAsync are separate calls;
    /// BuildAndUploadAsync returns the same BridgeBuildStatus type that GetBuildStatusAsync
    /// reports.
    /// </summary>
    Task StartBuildAndUploadAsync(BridgeUploadRequest request,
        CancellationToken cancellationToken = default);

    Task<BridgeBuildStatus> GetBuildStatusAsync(CancellationToken cancellationToken = default);

    Task CancelBuildAsync(CancellationToken cancellationToken = default);

    Task<BridgeBuildStatus> BuildAndUploadAsync(BridgeUploadRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a BridgeBuildRequest, not the BridgeUploadRequest the upload members use.
    /// </summary>
    Task StartBuildAsync(BridgeBuildRequest request, CancellationToken cancellationToken = default);

    Task<BridgeBuildStatus> BuildAvatarAsync(BridgeBuildRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a BridgeUploadRequest like the upload members, but returns no status.
    /// </summary>
    Task StartUpdateAvatarMetaAsync(BridgeUploadRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// width, height, outputPath and preset are all optional and null by default.
    /// </summary>
    Task<BridgeViewportCapture> CaptureViewportAsync(int? width = null, int? height = null,
        string? outputPath = null, BridgeViewportPreset? preset = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// buttonLabel is optional and null by default; the call yields a string.
    /// </summary>
    Task<string> DismissDialogAsync(string? buttonLabel = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// settings and lighting are optional; ConfigureViewportAsync and SetViewportLightingAsync take
    /// the same types and return the same BridgeViewportStatus.
    /// </summary>
    Task<BridgeViewportStatus> StartViewportAsync(string targetObjectName,
        BridgeViewportSettings? settings = null, BridgeViewportLighting? lighting = null,
        CancellationToken cancellationToken = default);

    Task StopViewportAsync(CancellationToken cancellationToken = default);

    Task<BridgeViewportStatus> GetViewportStatusAsync(CancellationToken cancellationToken = default);

    Task<BridgeViewportStatus> ConfigureViewportAsync(BridgeViewportSettings settings,
        CancellationToken cancellationToken = default);

    Task<BridgeViewportStatus> SetViewportLightingAsync(BridgeViewportLighting lighting,
        CancellationToken cancellationToken = default);

    Task OrbitViewportAsync(double degrees, CancellationToken cancellationToken = default);

    /// <summary>
    /// Defaults are zero for yaw, pitch, panX and panY and one for zoomFactor, so a caller can pass
    /// only the values it needs.
    /// </summary>
    Task MoveViewportCameraAsync(double yawDegrees = 0, double pitchDegrees = 0,
        double zoomFactor = 1, double panX = 0, double panY = 0,
        CancellationToken cancellationToken = default);

    Task SetViewportPresetAsync(BridgeViewportPreset preset,
        CancellationToken cancellationToken = default);

    Task SetViewportTurntableAsync(double degreesPerSecond,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// button defaults to 0 and modifiers to BridgePointerModifiers.None.
    /// </summary>
    Task<BridgeViewportPointerResult> SendViewportPointerAsync(BridgePointerKind kind, double x,
        double y, int button = 0, BridgePointerModifiers modifiers = BridgePointerModifiers.None,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// exclude and depth are optional and null by default.
    /// </summary>
    Task<BridgeViewportPick> PickViewportAsync(double x, double y, string? exclude = null,
        int? depth = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// markers is nullable but has no default, so callers must pass it, even as null; slot is
    /// optional.
    /// </summary>
    Task<bool> SelectInViewportAsync(string path, BridgeViewportMarkerSet? markers,
        int? slot = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// space is nullable yet has no default, so it must be given; target, surface and pivot are
    /// optional.
    /// </summary>
    Task<BridgeViewportGizmoState> SetViewportGizmoAsync(BridgeGizmoMode mode,
        BridgeGizmoSpace? space, string? target = null, BridgeSurfaceOptions? surface = null,
        BridgeGizmoPivot? pivot = null, CancellationToken cancellationToken = default);

    Task<BridgeGizmoHandles> ListGizmoHandlesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// StartViewportModalAsync, ConstrainViewportModalAsync and SetViewportModalValueAsync all
    /// return BridgeViewportModalState.
    /// </summary>
    Task<BridgeViewportModalState> StartViewportModalAsync(BridgeModalKind kind, double x, double y,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// axis and space are nullable without defaults, so every call passes both explicitly along
    /// with plane.
    /// </summary>
    Task<BridgeViewportModalState> ConstrainViewportModalAsync(BridgeModalAxis? axis, bool plane,
        BridgeGizmoSpace? space, CancellationToken cancellationToken = default);

    /// <summary>
    /// amount is nullable with no default, so callers pass it even when it is null.
    /// </summary>
    Task<BridgeViewportModalState> SetViewportModalValueAsync(double? amount,
        CancellationToken cancellationToken = default);

    Task<BridgeTestStart> StartAvatarTestAsync(BridgeTestStartRequest request,
        CancellationToken cancellationToken = default);

    Task<bool> StopAvatarTestAsync(CancellationToken cancellationToken = default);

    Task<BridgeTestStatus> GetAvatarTestStatusAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BridgeTestMenuItem>> GetAvatarTestMenuAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// value is optional and null by default; like the other test controls, the outcome is a
    /// BridgeTestControlResult.
    /// </summary>
    Task<BridgeTestControlResult> FireAvatarTestControlAsync(string address, double? value = null,
        CancellationToken cancellationToken = default);

    Task<BridgeTestControlResult> CloseAvatarTestRadialAsync(string address,
        CancellationToken cancellationToken = default);

    Task<BridgeTestControlResult> SetAvatarTestParameterAsync(string parameterName, double value,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The gesture is a plain int, with the hand chosen by BridgeGestureHand.
    /// </summary>
    Task<BridgeTestControlResult> SetAvatarTestGestureAsync(BridgeGestureHand hand, int gesture,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The default body forwards to the two-argument MeasureAvatarPerformanceAsync and ignores
    /// offAtRestKeep, so the list affects the result only where an implementation overrides this
    /// overload.
    /// </summary>
    Task<BridgeScenePerformance> MeasureAvatarPerformanceAsync(string avatarRootName,
        IReadOnlyList<string> offAtRestKeep, CancellationToken cancellationToken = default)
        => MeasureAvatarPerformanceAsync(avatarRootName, cancellationToken);
}
