namespace TELNELIN.Core.Setup;

/// <summary>
/// Installs Unity Hub and, through it, the known-good Unity editor.
/// </summary>
public interface IUnityInstaller
{
    /// <summary>Downloads and installs Unity Hub when it is not installed.</summary>
    Task EnsureHubInstalledAsync(IProgress<SetupProgress>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>Installs the known-good editor through the Hub when it is not installed.</summary>
    Task EnsureEditorInstalledAsync(IProgress<SetupProgress>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>Removes an installed editor that no longer works, so a fresh install can take its place.</summary>
    Task RemoveBrokenEditorAsync(UnityInstallation editor, CancellationToken cancellationToken = default);
}
