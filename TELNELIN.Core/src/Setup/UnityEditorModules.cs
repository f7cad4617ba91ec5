using System.Text.Json;

namespace TELNELIN.Core.Setup;

/// <summary>Support modules Unity Hub installed under one editor.</summary>
/// <remarks>
/// Found by listing the modules whose files are actually on disk rather than by trusting
/// modules.json alone: the file can lag what Unity Hub is doing - a module being removed can still read as
/// "installed" until Unity rewrites the file.
/// </remarks>
public static class UnityEditorModules
{
    /// <summary>Directory under Unity's "Data\PlaybackEngines" folder that holds each support module's build target.</summary>
    private static readonly Dictionary<string, string> PlaybackEngineFolders = new(StringComparer.OrdinalIgnoreCase)
    {
        ["android"] = "AndroidPlayer",
        ["ios"] = "iOSSupport",
        ["appletv"] = "AppleTVSupport",
        ["visionos"] = "VisionOSPlayer",
        ["linux-il2cpp"] = "LinuxStandaloneSupport",
        ["linux-mono"] = "LinuxStandaloneSupport",
        ["linux-server"] = "LinuxStandaloneSupport",
        ["mac-mono"] = "MacStandaloneSupport",
        ["mac-server"] = "MacStandaloneSupport",
        ["universal-windows-platform"] = "MetroSupport",
        ["webgl"] = "WebGLSupport",
    };

    /// <summary>The selected top-level modules of <paramref name="editor" />.</summary>
    public static IReadOnlyList<UnityEditorModule> Installed(UnityInstallation editor)
    {
        // Null is refused outright; every later failure to read or parse the manifest yields an
        // empty list instead of throwing.
        ArgumentNullException.ThrowIfNull(editor);
        try
        {
            var editorDirectory = Path.GetDirectoryName(Path.GetFullPath(editor.EditorExecutable));
            // modules.json sits one level above the editor executable's own directory, beside the
            // Editor folder rather than inside it.
            var environmentRoot = editorDirectory is null ? null : Path.GetDirectoryName(editorDirectory);
            var manifest = environmentRoot is null
                ? null
                : Path.Combine(environmentRoot, "modules.json");
            // No manifest means nothing can be listed, so the result is empty rather than a guess
            // from the folders alone.
            if (editorDirectory is null || manifest is null || !File.Exists(manifest))
            {
                return Array.Empty<UnityEditorModule>();
            }

            using var document = JsonDocument.Parse(File.ReadAllText(manifest));
            // Any root other than a JSON array, such as an object or a number, is read as listing
            // no modules.
            if (document.RootElement.ValueKind != JsonValueKind.Array)
            {
                return Array.Empty<UnityEditorModule>();
            }

            var modules = new List<UnityEditorModule>();
            foreach (var entry in document.RootElement.EnumerateArray())
            {
                // Only an explicit JSON true counts as selected; a missing flag, false, or the
                // string "true" all skip the entry.
                if (entry.ValueKind != JsonValueKind.Object
                    || !entry.TryGetProperty("selected", out var selected)
                    || selected.ValueKind != JsonValueKind.True)
                {
                    continue;
                }

                // "parent" is optional - a top-level module omits it or leaves it empty.
                if (entry.TryGetProperty("parent", out var parent)
                    && parent.ValueKind == JsonValueKind.String
                    && parent.GetString() is { Length: > 0 })
                {
                    continue;
                }

                // Only the ones Unity puts under its own install directory ({UNITY_PATH}) - not extra
                // packages placed elsewhere, which could never live in this editor's "Data".
                if (!entry.TryGetProperty("destination", out var destination)
                    || destination.GetString() is not { } target
                    || !target.StartsWith("{UNITY_PATH}", StringComparison.Ordinal))
                {
                    continue;
                }

                // The id must be a non-empty string and its files must exist on disk; a module
                // listed as selected with no files behind it is left out.
                if (!entry.TryGetProperty("id", out var idElement)
                    || idElement.GetString() is not { Length: > 0 } id
                    || !FilesThere(id, editorDirectory))
                {
                    continue;
                }

                // A missing or empty display name falls back to the id, so every returned module
                // has a non-empty name.
                var name = entry.TryGetProperty("name", out var nameElement)
                    && nameElement.GetString() is { Length: > 0 } displayName
                        ? displayName
                        : id;
                modules.Add(new UnityEditorModule(id, name));
            }

            // Order follows modules.json; duplicate ids in the file are not merged.
            return modules;
        }
        catch (Exception ex) when (ex is IOException
            or UnauthorizedAccessException
            or JsonException
            or InvalidOperationException
            or ArgumentException)
        {
            // InvalidOperationException covers GetString on a non-string "destination", "id" or
            // "name"; ArgumentException covers a malformed editor path.
            return Array.Empty<UnityEditorModule>();
        }
    }

    /// <summary>Whether the support module <paramref name="moduleId" /> has files in this editor's install.</summary>
    private static bool FilesThere(string moduleId, string editorDirectory)
    {
        var dataRoot = Path.Combine(editorDirectory, "Data");
        // Most targets ship a player folder of their own - those are the folders
        // that name their module directly, so check them first.
        if (PlaybackEngineFolders.TryGetValue(moduleId, out var playerFolder))
        {
            // Several ids share one folder, so for example linux-mono and linux-il2cpp both read
            // as installed once LinuxStandaloneSupport exists.
            return Directory.Exists(Path.Combine(dataRoot, "PlaybackEngines", playerFolder));
        }

        // The Windows standalone modules share one folder and list their variations under it.
        if (moduleId.StartsWith("windows-", StringComparison.OrdinalIgnoreCase))
        {
            var variations = Path.Combine(dataRoot, "PlaybackEngines", "WindowsStandaloneSupport", "Variations");
            // For example "windows-il2cpp" gives "il2cpp", matched as a substring of any variation
            // folder's name.
            var kind = moduleId["windows-".Length..];
            return Directory.Exists(variations)
                && Directory.EnumerateDirectories(variations).Any(directory =>
                    Path.GetFileName(directory).Contains(kind, StringComparison.OrdinalIgnoreCase));
        }
        if (moduleId.StartsWith("language-", StringComparison.OrdinalIgnoreCase))
        {
            // A language counts only while a file named for it is in the Localization folder.
            var localization = Path.Combine(dataRoot, "Localization");
            // For example "language-ja" gives "ja", matched as the prefix of any file name in
            // Localization.
            var code = moduleId["language-".Length..];
            return Directory.Exists(localization)
                && Directory.EnumerateFiles(localization).Any(file =>
                    Path.GetFileName(file).StartsWith(code, StringComparison.OrdinalIgnoreCase));
        }
        // Any id not covered above is never reported as installed.
        return false;
    }
}
