namespace TELNELIN.Core.Setup;

/// <summary>
/// Finds the Unity Editors installed on the machine.
/// </summary>
public interface IUnityLocator
{
    /// <summary>
    /// Each editor once, by full executable path ignoring case, in discovery order: configured
    /// path, default root, custom root, then the Hub's record.
    /// </summary>
    IReadOnlyList<UnityInstallation> ListInstalled();

    /// <summary>
    /// The first listed editor whose version equals the known-good Unity version exactly, or null.
    /// </summary>
    UnityInstallation? FindRequired(KnownGoodVersions versions);

    /// <summary>
    /// Where the Unity Hub installs editors, or null when unknown.
    /// </summary>
    HubInstallLocation? InstallLocation() => null;
}
