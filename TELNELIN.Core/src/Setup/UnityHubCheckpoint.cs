namespace TELNELIN.Core.Setup;

/// <summary>
/// Why setup pauses for the user in Unity Hub: to accept its terms before the editor install, to
/// sign in for a license, or because the license has still not turned up after signing in.
/// </summary>
public enum UnityHubCheckpoint
{
    /// <summary>No checkpoint: nothing in Unity Hub holds setup.</summary>
    None,
    EditorInstall,
    License,
    LicenseNotFoundYet,
    /// <summary>Setup is done and the Hub's terms notice is shown without a pause.</summary>
    ReadinessWithoutPrompt
}
