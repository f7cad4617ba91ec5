using System.IO;
using System.Text.Json;
using TELNELIN.Core.Settings;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Finds Unity Editors: the configured editor, the Unity Hub's default install
/// folder, the Hub's custom install root (if set), and the editors listed in
/// the Hub's record at %AppData%\UnityHub\editors-v2.json. No registry lookup,
/// no PATH, no installer run.
/// </summary>
public sealed class UnityLocator : IUnityLocator
{
    /// <summary>
    /// Where the Hub remembers a changed install root, as a bare JSON string:
    /// %AppData%\UnityHub\.
    /// </summary>
    private const string InstallsLocationFile = "secondaryInstallPath.json";

    /// <summary>
    /// The Hub's record of editors it has installed or been pointed at:
    /// %AppData%\UnityHub\.
    /// </summary>
    private const string LocatedEditorsFile = "editors-v2.json";

    /// <summary>
    /// The Hub preference naming a machine-wide install root.
    /// </summary>
    private const string MachineWideInstallLocationProperty =
        "machineWideSecondaryInstallLocation";

    private readonly IAppSettingsService _settings;
    private readonly string _hubEditorRoot;

    /// <summary>
    /// The Hub's per-user data folder, null to read nothing there.
    /// </summary>
    private readonly string? _hubUserDataDirectory;

    /// <summary>
    /// The Hub's machine-wide configuration folder, null to read nothing there.
    /// </summary>
    private readonly string? _hubGlobalConfigDirectory;

    public UnityLocator(IAppSettingsService settings)
        : this(settings,
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "Unity", "Hub", "Editor"),
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "UnityHub"),
            Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData),
                "Unity", "config"))
    {
    }

    /// <param name="hubEditorRoot">
    /// Injection point for the Hub's default install folder. The Hub's
    /// user-data and global-configuration folders are not read, so a locator
    /// built this way looks under this root alone.
    /// </param>
    public UnityLocator(IAppSettingsService settings, string hubEditorRoot)
        : this(settings, hubEditorRoot, null, null)
    {
    }

    /// <param name="hubEditorRoot">As on <see cref="UnityLocator(IAppSettingsService, string)"/>.</param>
    /// <param name="hubUserDataDirectory">
    /// Injection point for the Hub's per-user data folder (which holds the
    /// <c>secondaryInstallPath.json</c> remembering a relocated install; null
    /// to read nothing there).
    /// </param>
    /// <param name="hubGlobalConfigDirectory">
    /// Injection point for the Hub's machine-wide configuration folder (which
    /// holds the install-location preference; null to read nothing there).
    /// </param>
    public UnityLocator(
        IAppSettingsService settings,
        string hubEditorRoot,
        string? hubUserDataDirectory,
        string? hubGlobalConfigDirectory)
    {
        _settings = settings;
        _hubEditorRoot = hubEditorRoot;
        _hubUserDataDirectory = hubUserDataDirectory;
        _hubGlobalConfigDirectory = hubGlobalConfigDirectory;
    }

    public IReadOnlyList<UnityInstallation> ListInstalled()
    {
        var found = new List<UnityInstallation>();
        // Case-insensitive because Windows paths are; two spellings of one executable must
        // collapse to a single entry.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddIfValid(string version, string executable)
        {
            if (!File.Exists(executable))
                return;
            // the same editor is often reachable both by folder and through the
            // Hub's registry; list it once
            if (!seen.Add(Path.GetFullPath(executable)))
                return;
            found.Add(new UnityInstallation(version, executable));
        }

        // The configured editor is added first so it wins the de-duplication and keeps the version
        // read from its own executable.
        var configured = _settings.Current.UnityEditorPath;
        if (!string.IsNullOrEmpty(configured) && File.Exists(configured))
            AddIfValid(UnityEditorExecutable.ReadVersion(configured), configured);

        AddEditorsUnder(_hubEditorRoot, AddIfValid);

        var customRoot = ReadCustomInstallRoot();
        // Skipped when the custom root is the default root, which was already scanned.
        if (customRoot != null && !SamePath(customRoot, _hubEditorRoot))
            AddEditorsUnder(customRoot, AddIfValid);

        // Entries from the Hub's record go through the same existence and duplicate checks, so
        // stale records or folders already scanned add nothing.
        foreach (var (version, location) in ReadLocatedEditors())
            AddIfValid(version, location);

        return found;
    }

    public UnityInstallation? FindRequired(KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);

        // Ordinal string equality: "2022.3.22f1" does not match "2022.3.22".
        return ListInstalled()
            .FirstOrDefault(u => u.Version == versions.Unity.Version);
    }

    /// <summary>
    /// Where the Unity Hub installs editors: its own default folder, or a
    /// custom install root. Null when the Hub's user-data folder is not read.
    /// </summary>
    public HubInstallLocation? InstallLocation()
    {
        // Without the user-data folder no custom root can be read, so the answer is unknown rather
        // than the default root.
        if (_hubUserDataDirectory == null)
            return null;

        var custom = ReadCustomInstallRoot();
        // A custom root equal to the default root is reported as the default, with the flag false.
        if (custom == null || SamePath(custom, _hubEditorRoot))
            return new(_hubEditorRoot, false);

        return new(custom, true);
    }


    /// <summary>
    /// The editor folders directly under an install root such as the Hub's
    /// <c>%ProgramFiles%\Unity\Hub\Editor</c>: each folder's name is taken as
    /// its version, paired with its <c>Editor\Unity.exe</c>.
    /// </summary>
    /// <param name="add">
    /// One editor's folder name and its executable.
    /// </param>
    private static void AddEditorsUnder(string root, Action<string, string> add)
    {
        if (!Directory.Exists(root))
            return;

        // Every subfolder is offered; those without Editor\Unity.exe are dropped by the caller's
        // existence check.
        foreach (var folder in Directory.EnumerateDirectories(root))
            add(
                Path.GetFileName(folder),
                   Path.Combine(folder, "Editor", "Unity.exe"));
    }

    /// <summary>
    /// The Hub's custom install root, if one is set.
    ///
    /// <para>
    /// First the bare JSON string in
    /// %AppData%\UnityHub\<c>secondaryInstallPath.json</c>.
    /// </para>
    ///
    /// <para>
    /// Otherwise the <c>machineWideSecondaryInstallLocation</c> preference,
    /// read from %AppData%\UnityHub\<c>settings.json</c>,
    /// %ProgramData%\Unity\config\<c>services-config.json</c> and
    /// %AppData%\UnityHub\<c>Settings</c> in that order, the last one found
    /// winning. Missing or unparseable files are skipped.
    /// </para>
    /// </summary>
    private string? ReadCustomInstallRoot()
    {
        if (_hubUserDataDirectory == null)
            return null;

        using (var customFile = TryReadJson(
            Path.Combine(_hubUserDataDirectory, InstallsLocationFile)))
        {
            // Only a bare non-empty JSON string counts; any other shape falls through to the
            // preference files.
            if (customFile?.RootElement.ValueKind == JsonValueKind.String)
            {
                var custom = customFile.RootElement.GetString();

                if (!string.IsNullOrEmpty(custom))
                    return custom;
            }
        }

        string? administratorPreference = null;

        var preferenceFiles = new List<string>
        {
            Path.Combine(_hubUserDataDirectory, "settings.json")
        };
        if (_hubGlobalConfigDirectory != null)
            preferenceFiles.Add(
                Path.Combine(_hubGlobalConfigDirectory, "services-config.json"));
        // Added last so that, when both set the preference, this file overrides the others.
        preferenceFiles.Add(Path.Combine(_hubUserDataDirectory, "Settings"));

        foreach (var file in preferenceFiles)
        {
            using var preferences = TryReadJson(file);

            // Non-object roots and unreadable files are skipped without clearing a value found
            // earlier.
            if (preferences?.RootElement.ValueKind != JsonValueKind.Object)
                continue;

            if (preferences.RootElement.TryGetProperty(
                MachineWideInstallLocationProperty, out var value)
                && value.ValueKind == JsonValueKind.String)
            {
                var preference = value.GetString();

                // An empty string does not overwrite an earlier non-empty preference.
                if (!string.IsNullOrEmpty(preference))
                    administratorPreference = preference;
            }
        }

        return administratorPreference;
    }

    /// <summary>
    /// The editors in the Hub's record, as version and location pairs.
    ///
    /// <para>
    /// Two shapes are accepted: an object with a <c>"data"</c> array of
    /// entries, or an object whose properties are entries keyed by version.
    /// An entry's own <c>"version"</c> wins over its key; its
    /// <c>"location"</c> is a string or an array of strings.
    /// </para>
    /// </summary>
    private IEnumerable<(string Version, string Location)> ReadLocatedEditors()
    {
        if (_hubUserDataDirectory == null)
            yield break;

        using var document = TryReadJson(Path.Combine(_hubUserDataDirectory, LocatedEditorsFile));
        if (document?.RootElement.ValueKind != JsonValueKind.Object)
            yield break;

        var root = document.RootElement;
        // A "data" array gives entries with no key; otherwise each property name becomes a
        // fallback version.
        var entries = root.TryGetProperty("data", out var data)
            && data.ValueKind == JsonValueKind.Array
                ? data.EnumerateArray().Select(e => ((string?)null, e))
                : root.EnumerateObject().Select(p => ((string?)p.Name, p.Value));

        foreach (var (key, element) in entries)
        {
            if (element.ValueKind != JsonValueKind.Object)
                continue;

            // A missing or non-string "version" falls back to the property name, which is null for
            // array entries, so those entries are dropped.
            var version = element.TryGetProperty("version", out var versionField)
                && versionField.ValueKind == JsonValueKind.String
                    ? versionField.GetString()
                    : key;

            if (string.IsNullOrEmpty(version)
                || !element.TryGetProperty("location", out var locations))
                continue;

            if (locations.ValueKind == JsonValueKind.String)
            {
                var single = locations.GetString();
                // An empty string location is neither yielded nor treated as an array, so the
                // entry adds nothing.
                if (!string.IsNullOrEmpty(single))
                {
                    yield return (version, single);
                    continue;
                }
            }

            if (locations.ValueKind != JsonValueKind.Array)
                continue;

            foreach (var location in locations.EnumerateArray())
            {
                if (location.ValueKind != JsonValueKind.String)
                    continue;

                var path = location.GetString();
                if (!string.IsNullOrEmpty(path))
                    yield return (version, path);
            }
        }
    }

    /// <summary>
    /// Null when the file is missing, unreadable or not valid JSON; the caller disposes the
    /// returned document.
    /// </summary>
    private static JsonDocument? TryReadJson(string file)
    {
        try
        {
            return File.Exists(file)
                ? JsonDocument.Parse(File.ReadAllText(file))
                : null;
        }
        catch (Exception ex)
            when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static bool SamePath(string a, string b)
    {
        try
        {
            // Trailing separators are trimmed so "C:\Hub\" and "C:\Hub" compare equal.
            return string.Equals(
                Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar),
                Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or PathTooLongException or NotSupportedException)
        {
            // A path that cannot be normalized is treated as different, so the root is still
            // scanned.
            return false;
        }
    }
}
