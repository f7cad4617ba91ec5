namespace TELNELIN.Core.Setup;

/// <summary>
/// The step a setup run is on, in the order a first run passes through them.
/// </summary>
public enum SetupStage
{
    CheckingEnvironment,
    DownloadingUnityHub,
    InstallingUnityHub,
    WaitingForUnityHubSignIn,
    InstallingUnityEditor,
    InstallingVrcGet,
    CreatingProject,
    Ready,
    /// <summary>An editor repair run's own steps: the download, the install and the check after it.</summary>
    Downloading,
    Installing,
    Verifying
}
