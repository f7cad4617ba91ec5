using System.IO;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Looks for a Unity license file where the Unity Hub leaves one, in two kinds
/// of folder:
///
///   <b>Serial activation</b> - <c>Unity_lic.ulf</c> under
///   <c>%ProgramData%\Unity</c> and under
///   <c>%LocalAppData%\VirtualStore\ProgramData\Unity</c>, the copy written for
///   an unelevated process.
///
///   <b>Unity Personal</b> - <c>*.xml</c> entitlement files under
///   <c>%LocalAppData%\Unity\licenses</c>.
///
/// <para>
/// A file being present says a license was written there, not that it is still
/// valid; Unity itself decides that.
/// </para>
/// </summary>
public sealed class UnityLicenseProbe : IUnityLicenseProbe
{
    /// <summary>
    /// A serial activation's license file.
    /// </summary>
    private const string SerialLicenseFile = "Unity_lic.ulf";

    private readonly string[] _serialFolders;
    private readonly string _entitlementFolder;

    public UnityLicenseProbe()
        : this(
            new[]
            {
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Unity"),
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "VirtualStore", "ProgramData", "Unity"),
            },
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Unity", "licenses"))
    {
    }

    /// <param name="serialFolders">The folders a serial activation can land in.</param>
    /// <param name="entitlementFolder">The store of Personal entitlement files.</param>
    public UnityLicenseProbe(string[] serialFolders, string entitlementFolder)
    {
        _serialFolders = serialFolders;
        _entitlementFolder = entitlementFolder;
    }

    /// <summary>
    /// True when a serial license file is in any serial folder, else whether the entitlement folder
    /// holds at least one xml file; null when a folder could not be read, so callers can tell
    /// "unknown" from "absent".
    /// </summary>
    public bool? HasLicense()
    {
        try
        {
            // Serial folders are checked first and short-circuit, so the entitlement folder is not
            // touched once a serial file is found.
            if (_serialFolders.Any(folder => File.Exists(Path.Combine(folder, SerialLicenseFile))))
                return true;

            // A missing entitlement folder counts as no license rather than as an error.
            return Directory.Exists(_entitlementFolder)
                && Directory.EnumerateFiles(_entitlementFolder, "*.xml").Any();
        }
        catch (Exception ex)
            when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access failures become null; any other exception reaches the caller.
            return null;
        }
    }
}
