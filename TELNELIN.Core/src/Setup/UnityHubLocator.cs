using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using TELNELIN.Core.Settings;
using Microsoft.Win32;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Finds the executable of Unity Hub - the program that manages a machine's Unity Editors - returning
/// null rather than guessing when none can be found: the user's own set-path setting first, then the
/// known install locations, then the platform's uninstall registry.
/// </summary>
/// <param name="settings">Source of the user's own set-path answer.</param>
/// <param name="candidates">Every possible Hub location, in order. Defaults cover Windows.</param>
/// <param name="consultRegistry">Whether the registry is consulted too - tests exclude it because it describes the dev machine.</param>
public sealed class UnityHubLocator(
    IAppSettingsService settings,
    IReadOnlyList<string> candidates,
    bool consultRegistry = true) : IUnityHubLocator
{
    /// <summary>
    /// Uses the Windows default locations and consults the registry.
    /// </summary>
    public UnityHubLocator(IAppSettingsService settings) : this(settings, DefaultCandidates())
    {
    }

    public string? Locate()
    {
        // The user's own answer comes first - the only thing that finds a Hub living anywhere else.
        var given = settings.Current.UnityHubPath;
        // A stored path whose file has since gone is passed over rather than returned.
        if (!string.IsNullOrEmpty(given) && File.Exists(given))
        {
            return given;
        }

        // The first candidate that exists wins, so the order of the list sets the precedence.
        foreach (var candidate in candidates)
        {
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        // The registry is the last resort, after every file candidate has been tried.
        return consultRegistry ? LocateViaRegistry() : null;
    }

    /// <summary>The path the official Hub installer puts its program at.</summary>
    public static string ProgramFilesHubExe =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Unity Hub", "Unity Hub.exe");

    /// <summary>Whether the machine holds any record of a Hub having been installed - registry only.</summary>
    /// <remarks>
    /// Only the uninstall entry is looked for; whether its program file is still there is not checked.
    /// </remarks>
    public static bool HasUninstallEntry() =>
        OperatingSystem.IsWindows() && FindViaRegistry(_ => string.Empty) is not null;

    /// <summary>
    /// The machine-wide location comes first, so it wins when both installs are present.
    /// </summary>
    internal static List<string> DefaultCandidates() =>
    [
        ProgramFilesHubExe,
        // Anyone may install for themselves alone, and the Hub then lives under their own profile.
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "Unity Hub", "Unity Hub.exe"),
    ];

    /// <summary>The Hub executable named by any install's entry in the uninstall registry.</summary>
    internal static string? LocateViaRegistry()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        return FindViaRegistry(HubExeFromKey);
    }

    /// <summary>
    /// An install's installer records its own directory or the Hub's own icon/uninstaller - whichever
    /// subset is present, reading them in that order finds the program from any of them.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static string? HubExeFromKey(RegistryKey key) =>
        HubExeFromDirectory(key.GetValue("InstallLocation") as string)
        ?? HubExeNear(key.GetValue("DisplayIcon") as string)
        ?? HubExeNear(key.GetValue("UninstallString") as string);

    /// <summary>The first uninstall entry, across both hives, where <paramref name="probe"/> finds a value.</summary>
    /// <remarks>
    /// Both hives, because an installer run for one user alone lodges its entry under the current user's hive
    /// and not under the machine hive.
    /// </remarks>
    [SupportedOSPlatform("windows")]
    private static T? FindViaRegistry<T>(Func<RegistryKey, T?> probe) where T : class
    {
        // The machine hive is searched before the current user's, so a machine-wide entry wins.
        foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
        {
            using var uninstalls = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            if (uninstalls is null)
            {
                continue;
            }

            foreach (var name in uninstalls.GetSubKeyNames())
            {
                using var key = uninstalls.OpenSubKey(name);
                // Any entry whose DisplayName starts with "Unity Hub" qualifies, so later versions
                // and variants match too.
                if (key?.GetValue("DisplayName") is not string display
                    || !display.StartsWith("Unity Hub", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // An entry whose probe finds nothing does not stop the search; later entries are
                // still tried.
                if (probe(key) is { } found)
                {
                    return found;
                }
            }
        }

        return default;
    }

    /// <summary>Reads a plain directory path - no comma suffix, no program name attached - as its Hub.exe.</summary>
    /// <remarks>Returns null when the value is missing, blank, or holds no Hub.exe.</remarks>
    private static string? HubExeFromDirectory(string? directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
        {
            return null;
        }

        // Surrounding quotes and whitespace are dropped so a quoted directory value still combines
        // into a valid path.
        var exe = Path.Combine(directory.Trim().Trim('"'), "Unity Hub.exe");
        return File.Exists(exe) ? exe : null;
    }

    /// <summary>
    /// Reads a path that may point at the program itself (Hub.exe) or anywhere inside its install directory -
    /// the Hub records its uninstaller inside its own install directory - as the Hub.exe beside it.
    /// </summary>
    /// <remarks>
    /// A pathish with a comma <i>after</i> the last path separator, Windows' packaging form of pointing at a
    /// resource inside a file (<c>icon.ico,-1</c>), has the ",-1"/",0" tail stripped; a comma in an ordinary
    /// parent directory name is left alone because the last one comes before the last separator.
    /// </remarks>
    private static string? HubExeNear(string? pathish)
    {
        if (string.IsNullOrWhiteSpace(pathish))
        {
            return null;
        }

        var path = pathish.Trim();
        if (path.StartsWith('"'))
        {
            // Only the first quoted part is kept, which drops any arguments after it in an
            // uninstall command line.
            var close = path.IndexOf('"', 1);
            if (close > 0)
            {
                path = path[1..close];
            }
        }

        var comma = path.LastIndexOf(',');
        // When there is no comma, LastIndexOf returns -1, and -1 is never greater than the
        // separator index, so nothing is cut.
        if (comma > path.LastIndexOf('\\'))
        {
            path = path[..comma];
        }

        // Only the directory is used, so the icon or uninstaller file itself never has to exist.
        return Path.GetDirectoryName(path) is { } directory ? HubExeFromDirectory(directory) : null;
    }
}
