namespace TELNELIN.Core.Bridge;

// What the world is actually waiting on right now: the next step of a launch or restart, or the project finishing opening
// once the editor becomes interactive. Distinct from the coarse startup phase, which tops out at "opening" even while the
// open still has whole asset batches to go.
public enum EditorNarrationStep
{
    /// <summary>
    /// Members are named for the step being waited on, not the coarse phase, so one phase can show
    /// several of these in turn.
    /// </summary>
    UpdatingBridge,
    ClosingStuckEditor,
    ReusingRunningEditor,
    RestartingForUpdatedBridge,
    ReplacingUnresponsiveEditor,
    UpdatingPackagesAndRestartingEditor,
    UpdatingPackages,
    PackageUpdateFailed,
    RestartingEditor,
    StartingUnity,
    UnityReady,
    StillOpeningProject,
    ResolvingPackages,
    ImportingAssets,
    CompilingScripts,
    CompilingShaders,
    OpeningProject,
    RestartingAfterUnityClosed,
    WaitingOnUnityDialog,
    WaitingOnPackageDownload,
    WaitingOnUnityRepair,
    OpeningDespiteScriptErrors,

    // Narrated with a count (EditorStartupNarration.Count): the worlds being switched off or claimed.
    DisablingDisabledLayoutWorlds,
    DisablingSystemLayoutWorlds,
    DegreeWorldsPubliclyClaimed
}
