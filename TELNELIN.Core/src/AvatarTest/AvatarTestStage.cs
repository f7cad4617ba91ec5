namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// The step an avatar test start or stop is on.
/// </summary>
public enum AvatarTestStage
{
    Starting,
    CheckingLibrary,
    StartingEditor,
    InstallingPackages,
    SyncingToggles,
    SyncingTransforms,
    SyncingParts,
    SyncingCustomizations,
    BuildingAvatar,
    LeavingPlayMode,
    Stopping
}

/// <summary>
/// The English label the editor shows for a stage while it works on it.
/// </summary>
public static class AvatarTestStageLabels
{
    public static string Label(this AvatarTestStage stage) => stage switch
    {
        AvatarTestStage.Starting => "Starting the test",
        AvatarTestStage.CheckingLibrary => "Checking the library",
        AvatarTestStage.StartingEditor => "Starting Unity",
        AvatarTestStage.InstallingPackages => "Installing packages",
        AvatarTestStage.SyncingToggles => "Syncing toggles",
        AvatarTestStage.SyncingTransforms => "Syncing positions",
        AvatarTestStage.SyncingParts => "Syncing parts",
        AvatarTestStage.SyncingCustomizations => "Syncing customizations",
        AvatarTestStage.BuildingAvatar => "Building the avatar",
        AvatarTestStage.LeavingPlayMode => "Leaving Play Mode",
        AvatarTestStage.Stopping => "Stopping the test",
        _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, null),
    };
}
