namespace TELNELIN.Core.Upload;

/// <summary>The step an upload run is at (<see cref="AvatarUploadProgress.Stage"/>).</summary>
public enum AvatarUploadStage
{
    Preparing,
    InstallingPackages,
    StoppingTest,
    StartingEditor,
    LockingMaterials,
    Building,
    Uploading,
    UpdatingDetails,
}
