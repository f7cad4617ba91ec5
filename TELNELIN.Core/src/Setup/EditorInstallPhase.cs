namespace TELNELIN.Core.Setup;

/// <summary>
/// Where the Hub's install of the editor stands, in the order it passes through them: the download,
/// the wait for the installer to start, and the install itself.
/// </summary>
public enum EditorInstallPhase
{
    Downloading,
    WaitingForInstaller,
    Installing
}
