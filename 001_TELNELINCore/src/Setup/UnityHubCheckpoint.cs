namespace TELNELIN.Core.Setup;

/// <summary>
/// Why setup pauses for the user in Unity Hub: to accept its terms before the editor install, to
/// sign in for a license, or because the license has still not turned up after signing in.
/// </summary>
public enum UnityHubCheckpoint
{
    EditorInstall,
    License,
    LicenseNotFoundYet
}
