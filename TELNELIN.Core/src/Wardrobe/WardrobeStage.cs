namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// StartingEditor is the zero value, so an unset stage reads as starting the editor.
/// </summary>
public enum WardrobeStage
{
    StartingEditor,
    ImportingPackage,
    Instantiating,
    RunningSetupOutfit,
    Removing,
    Verifying,
    SavingScene,
    ExtractingFiles,
    InstallingPackages,
    PromotingScene,
    LinkingPlug,
    RollingBackImport,
    LinkingToBone,
    UpdatingMaterials,

    /// <summary>
    /// "Waiting for Unity Editor window", the seventh row of the protocol's "Build runtime intent" when
    /// the Editor's own authority didn't answer within its timeout. Named the same as Build's stage so
    /// the User sees one truthful stage across both workflows. Carries the only proven automatic retry.
    /// </summary>
    WaitingForUnityWindow,
}
