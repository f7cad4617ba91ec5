namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Members are numbered implicitly from zero, in declaration order. ProjectNotProvisioned is 0 and
/// also the default of an unset field.
/// </summary>
public enum WardrobeError
{
    ProjectNotProvisioned,
    AssetFilesMissing,
    NoPrefab,
    BaseNotApplied,
    BaseAlreadyApplied,
    AlreadyApplied,
    NotApplied,
    InstanceNameCollision,
    ImportTimedOut,
    SetupFailed,
    VerificationFailed,
    SceneNotFresh,
    SceneOutOfSync,
    SceneAmbiguous,
    AssetArchiveCorrupt,
    AssetFilesInUse,
    PackageInstallFailed,
    SceneRootChoice,
    PlugLinkFailed,
    ImportCompileFailed,
    ScenePromotionFailed,
    BaseNotAvatar,
    SwapIncomplete,
    EditionSwitchIncomplete,
    EditionPreviewLeftover,
    LegacySdk2Base,
    PackageSwapUnsafe,
    ItemFilesChanged,
    ProjectFolderUnreadable,
    ProjectFileUnreadable,
    ImportFailed,
    ImportCancelled,
    ImportLandingMissing,
    CompileCulpritStale,
    CompileCulpritNotInScene,
    CompileCulpritInUse,
    CompileCulpritFilesKept,
    /// <summary>An import would write where the project's own file could not be read.</summary>
    ImportTargetUnknown,
    /// <summary>An import would overwrite a file the project holds under another GUID.</summary>
    ImportTargetOccupied,
    /// <summary>The editor stopped answering while an import ran.</summary>
    EditorUnreachable,
    /// <summary>The scene already holds the base instance a replay would place.</summary>
    DuplicateSlot,
    /// <summary>The item named in <see cref="WardrobeException.Subject"/> is not there, is in use, or already exists.</summary>
    ItemNotFound,
    ItemInUse,
    ItemAlreadyExists,
}

/// <summary>
/// Paths with a Plug prefix mirror non-Plug paths such as LinkedToBone and Shipped. A switch over
/// this enum must handle both forms.
/// </summary>
public enum WearFittingPath
{
    SetupOutfit,
    LinkedToBone,
    Shipped,
    PlugLinkedToHips,
    PlugShipped
}
