/*
 * Registers the core, non-UI services of the app in a Microsoft dependency-injection container,
 * all as singletons, so every consumer shares one instance of each service for the life of the
 * provider. Options objects, AppPaths, HttpClient and TimeProvider use TryAdd, so a host that
 * registers its own before calling this keeps it; the other registrations always append.
 * Constructors are resolved lazily on first request, so registration order does not decide which
 * dependency is available. The Windows-only block leaves some interfaces unregistered elsewhere,
 * and anything that requires them fails only when resolved.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Export;
using TELNELIN.Core.History;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Samples;
using TELNELIN.Core.Lighting;
using TELNELIN.Core.Import;
using TELNELIN.Core.News;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Upload;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Wardrobe;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TELNELIN.Core;

/// <summary>DI registration for the non-UI core + infrastructure services.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Extension entry point meant to be called once per container. Calling it twice keeps a single
    /// registration for each TryAdd type but appends a second registration for every AddSingleton
    /// type. A plain resolve then returns the last registration, while resolving IEnumerable of
    /// that type yields both.
    /// </summary>
    public static IServiceCollection AddTelnelinCore(this IServiceCollection services)
    {
        // The factory runs once, on the first request for AppPaths, and that result is then shared
        // by every service that takes AppPaths, including NewsFeed and TextureThumbnailService
        // below.
        services.TryAddSingleton(_ => AppPaths.ForThisRun());
        // One HttpClient is shared by all consumers instead of one per service. A host that
        // registered HttpClient beforehand, for example with its own handler or headers, keeps its
        // registration.
        services.TryAddSingleton<System.Net.Http.HttpClient>();
        // Registered by concrete type only, so consumers must ask for TelnelinDatabase itself,
        // because no interface maps to it.
        services.AddSingleton<TelnelinDatabase>();
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<IAvatarProjectRepository, AvatarProjectRepository>();
        services.AddSingleton<IProjectHistories, ProjectHistories>();
        services.AddSingleton<IProjectCommitter, ProjectCommitter>();
        services.AddSingleton<IAssetRepository, AssetRepository>();
        services.AddSingleton<IImportItemRepository, ImportItemRepository>();
        services.AddSingleton<IPipelineRunRepository, PipelineRunRepository>();
        services.AddSingleton<IAssetTombstoneRepository, AssetTombstoneRepository>();
        services.AddSingleton<ILibraryTextureRepository, LibraryTextureRepository>();
        services.AddSingleton<IMaterialPresetRepository, MaterialPresetRepository>();
        services.AddSingleton<ILightingPresetRepository, LightingPresetRepository>();
        services.AddSingleton<IAssetLedgerService, AssetLedgerService>();
        services.AddSingleton<QuarantineStore>();
        services.AddSingleton<IDataDoctor, DataDoctor>();
        services.AddSingleton<ManagedStorageMigrator>();
        services.AddSingleton<IThumbnailJanitor, ThumbnailJanitor>();
        // The options instance is built when this line runs and is registered as is. It is used
        // only if no NewsFeedOptions was registered earlier, so a host overrides feed settings by
        // registering its own before this call.
        services.TryAddSingleton(new NewsFeedOptions());
        // An explicit factory passes exactly these two dependencies, so the container does not
        // pick among NewsFeed constructors. Construction still waits until INewsFeed is first
        // resolved.
        services.AddSingleton<INewsFeed>(sp => new NewsFeed(
            sp.GetRequiredService<AppPaths>(), sp.GetRequiredService<NewsFeedOptions>()));
        services.AddSingleton<IAvatarThumbnailService, AvatarThumbnailService>();
        services.AddSingleton<TextureLibraryService>();
        services.AddSingleton<MaterialPresetLibraryService>();
        services.AddSingleton<LightingPresetLibraryService>();
        // Services that take TimeProvider get the system clock unless the host, for example a
        // test, registered another provider first. That lets time-dependent code be driven by a
        // fake clock.
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<IRecentPageTracker, RecentPageTracker>();
        services.AddSingleton<IDownloadCorrelator, DownloadCorrelator>();
        services.TryAddSingleton(new DownloadWatcherOptions());
        services.AddSingleton<IDownloadFolderWatcher, DownloadFolderWatcher>();
        services.AddSingleton<IArchiveExtractor, ArchiveExtractor>();
        services.AddSingleton<ExtractionGate>();
        services.AddSingleton<ImportRowGate>();
        services.AddSingleton<ExtractionCacheService>();
        // This forwards the interface to the ExtractionCacheService singleton above, so both types
        // resolve to the same object and share its cache state. Mapping the interface straight to
        // the class would give the container a second, separate instance.
        services.AddSingleton<IExtractionCache>(sp => sp.GetRequiredService<ExtractionCacheService>());
        services.AddSingleton<IDetectionTelemetry, DetectionTelemetryService>();
        services.AddSingleton<ISessionJournal, SessionJournalService>();
        services.AddSingleton<ICrashReportWriter, CrashReportWriter>();
        services.AddSingleton<ISupportReportBuilder, SupportReportBuilder>();
        services.AddSingleton<OpenProjectTracker>();
        services.AddSingleton<IImportIntakeService, ImportIntakeService>();
        services.TryAddSingleton(new SampleAvatarBundleOptions());
        services.AddSingleton<ISampleAvatarService, SampleAvatarService>();
        services.AddSingleton<IThumbnailCache, ThumbnailCache>();
        services.AddSingleton<IStoreMetadataFetcher, StoreMetadataFetcher>();
        services.AddSingleton<IBoothProductSearch, BoothProductSearch>();

        // Setup flow.
        services.AddSingleton(_ => KnownGoodVersions.Load());
        // Like the other option objects, this default is used only when the host has not already
        // registered BridgeBundleOptions.
        services.TryAddSingleton(new BridgeBundleOptions());
        services.AddSingleton<SetupRetry>();
        services.AddSingleton<IBridgePackageInstaller, BridgePackageInstaller>();
        services.AddSingleton<IProcessRunner, ProcessRunner>();
        services.AddSingleton<IElevatedProcessRunner, ElevatedProcessRunner>();
        // These five services are registered only on Windows. On other systems, resolving any of
        // these interfaces, or any service whose constructor requires one, throws at resolve time
        // rather than here.
        if (OperatingSystem.IsWindows())
        {
            services.AddSingleton<IAuthenticodeVerifier, AuthenticodeVerifier>();
            services.AddSingleton<IRecycleBin, WindowsRecycleBin>();
            services.AddSingleton<IFolderLockInspector, WindowsFolderLockInspector>();
            services.AddSingleton<ILockHolderCloser, LockHolderCloser>();
            services.AddSingleton<IProjectLockProbe, ProjectLockProbe>();
        }
        services.AddSingleton<IUnityLocator, UnityLocator>();
        services.AddSingleton<IUnityHubLocator, UnityHubLocator>();
        services.AddSingleton<IUnityHubTerms, UnityHubTerms>();
        services.AddSingleton<IUnityLicenseProbe, UnityLicenseProbe>();
        services.AddSingleton<IUnityHubTraySettings, UnityHubTraySettings>();
        services.AddSingleton<IUnityInstaller, UnityInstaller>();
        services.AddSingleton<IVrcGetTool, VrcGetTool>();
        services.AddSingleton<IAvatarProjectFactory, AvatarProjectFactory>();
        services.AddSingleton<IProjectDoctor, ProjectDoctor>();
        services.AddSingleton<IEnvironmentService, EnvironmentService>();
        services.AddSingleton<IEnvironmentBootstrapper, EnvironmentBootstrapper>();
        services.AddSingleton<IProvisioningClaims, ProvisioningClaims>();
        services.AddSingleton<ISetupResidueJanitor, SetupResidueJanitor>();
        services.AddSingleton<IProjectProvisioner, ProjectProvisioner>();

        // Project loader: export + import, Unity-package native form.
        services.AddSingleton<IAvatarProjectExporter, AvatarProjectExporter>();
        services.AddSingleton<IUnityPackageWriter, UnityPackageWriter>();
        services.AddSingleton<IAvatarProjectImporter, AvatarProjectImporter>();

        // Unity Bridge client + launchers and the Editor Busy marker.
        services.TryAddSingleton(new BridgeClientOptions());
        // The bridge client talks to the Unity side over a named pipe, configured by the
        // BridgeClientOptions registered just above unless the host supplied its own.
        services.AddSingleton<IUnityBridgeClient, NamedPipeBridgeClient>();
        services.AddSingleton<IEditorBusyTracker, EditorBusyTracker>();
        services.AddSingleton<IEditorKillReporter, EditorKillReporter>();
        services.AddSingleton<IEditorProcessFactory, EditorProcessFactory>();
        services.AddSingleton<IEditorLivenessProbeFactory, EditorLivenessProbeFactory>();
        // Registered by concrete type, so it is injected as EditorStartupStatus and is shared by
        // all editor-startup services that take it.
        services.AddSingleton<EditorStartupStatus>();
        services.AddSingleton<IHubWindowGuard, HubWindowGuard>();
        services.AddSingleton<IEditorWindowSupervisor, EditorWindowSupervisor>();
        services.AddSingleton<IEditorStartupDialogProbe, EditorStartupDialogProbe>();
        services.AddSingleton<IUnityEditorHost, UnityEditorHost>();

        // Wardrobe manager: the outfit library + asset catalog.
        services.AddSingleton<PostApplyNotices>();
        services.AddSingleton<IWardrobeService, WardrobeService>();
        services.AddSingleton<PrefabStructureBackfill>();
        // ToggleService shares the wardrobe's singletons, so toggle changes and outfit state come
        // from the same instances.
        services.AddSingleton<IToggleService, ToggleService>();
        // The TimeProvider is optional — the service falls back when none is registered.
        services.AddSingleton<IMissingFileLookup>(sp => new MissingFileLookup(
            sp.GetRequiredService<IAssetRepository>(), sp.GetService<TimeProvider>()));

        // Avatar-specific testing shortcuts.
        services.AddSingleton<IAvatarTestService, AvatarTestService>();
        // PlayModeHold is a concrete singleton, so the test service and any other holder see the
        // same hold state.
        services.AddSingleton<PlayModeHold>();

        // Upload trigger.
        services.AddSingleton<IAvatarUploadService, AvatarUploadService>();

        // Upload settings layer.
        services.AddSingleton<IUploadSettingsService, UploadSettingsService>();

        // Lite/Full variant selection.
        services.AddSingleton<ILiteVersionService, LiteVersionService>();

        // Shared-blueprint sync/status.
        services.AddSingleton<ISharedBlueprintService, SharedBlueprintService>();

        // Customization: colour, preset masters, and per-outfit material overrides.
        services.AddSingleton<ICustomizationService, CustomizationService>();

        // Restore pair + the service recipe path.
        services.AddSingleton<IRecipeSyncer, ServiceRecipeSyncer>();
        // The restore service and the recipe syncer above are both singletons, so restore and
        // recipe sync work against the same shared instances.
        services.AddSingleton<IProjectRestoreService, ProjectRestoreService>();
        services.AddSingleton<OutfitSwapper>();

        // Unsaved-scene marker, save-on-stop and restore.
        services.AddSingleton<UnsavedSceneTracker>();
        // The save-on-stop step is exposed only through IEditorStopSave, and SceneCloseSave is its
        // implementation.
        services.AddSingleton<IEditorStopSave, SceneCloseSave>();
        services.AddSingleton<UnsavedSceneRestore>();

        // Texture thumbnails.
        services.AddSingleton(sp => new TextureThumbnailService(
            sp.GetRequiredService<AppPaths>(),
            sp.GetRequiredService<IAvatarProjectRepository>(),
            sp.GetRequiredService<IUnityBridgeClient>()));

        // Returns the same collection so callers can chain further registrations.
        return services;
    }
}
