namespace TELNELIN.Core.Setup;

/// <summary>
/// Puts the bundled bridge package into a project.
/// </summary>
public interface IBridgePackageInstaller
{
    /// <summary>The bridge version the project holds, or null when it holds none.</summary>
    string? InstalledVersion(string projectPath);

    /// <summary>Whether the project lacks the pinned bridge version.</summary>
    bool NeedsInstall(string projectPath);

    /// <summary>Copies the bundled bridge package into the project when it is needed.</summary>
    void EnsureInstalled(string projectPath);
}
