namespace TELNELIN.Core.Bridge;

/// <summary>
/// The step a build or upload run is on, as the editor reports it in its progress. None when the
/// editor named no step.
/// </summary>
public enum BridgeBuildPhase
{
    None,
    Status,
    SavingScene,
    LockingMaterials,
    Applying,
    Optimizing,
    FinalPass,
    ReservingIdentity,
    RecordConsent,
    Capturing,
    CloudReads,
    WritingInformation,
    Uploading,
    UpdatingImage,
    DialogBlocked
}
