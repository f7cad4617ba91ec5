namespace TELNELIN.Core.Setup;

/// <summary>
/// Reads whether a Unity license is on file.
/// </summary>
public interface IUnityLicenseProbe
{
    /// <summary>True or false when the license folders say so; null when they cannot be read.</summary>
    bool? HasLicense();
}
