using System.Text.Json;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Whether Unity Hub is set to tuck itself into the notification area instead of opening its own window.
/// </summary>
/// <remarks>
/// Both settings involved are read from the files Hub keeps them in; a file that is missing or cannot be
/// read counts as the setting being off.
/// </remarks>
public sealed class UnityHubTraySettings : IUnityHubTraySettings
{
    private readonly string _userSettingsFile;
    private readonly string _hideHubOnEditorOpenFile;

    public UnityHubTraySettings()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnityHub"))
    {
    }

    /// <param name="hubDataDirectory">
    /// Where Hub keeps its settings. Defaults to its place under
    /// <see cref="Environment.SpecialFolder.ApplicationData"/>.
    /// </param>
    public UnityHubTraySettings(string hubDataDirectory)
    {
        _userSettingsFile = Path.Combine(hubDataDirectory, "user-settings.json");
        _hideHubOnEditorOpenFile = Path.Combine(hubDataDirectory, "hideHubOnEditorOpen.json");
    }

    /// <inheritdoc />
    public bool BothVerifiablyOn() => MinimizeToTrayOn() && HideHubOnEditorOpenOn();

    /// <summary>Hub's own minimise-to-tray setting.</summary>
    private bool MinimizeToTrayOn()
    {
        var userSettings = ParseFile(_userSettingsFile);
        // The root must be a JSON object, and the flag must be literal true; a missing file,
        // invalid JSON or another kind of root all read as off.
        return userSettings is { ValueKind: JsonValueKind.Object } root
            && root.TryGetProperty("minimizeToTray", out var value)
            && value.ValueKind == JsonValueKind.True;
    }

    /// <summary>Hub's setting to hide itself once it has opened an Editor.</summary>
    private bool HideHubOnEditorOpenOn()
    {
        var setting = ParseFile(_hideHubOnEditorOpenFile);
        // This file holds a bare JSON value, and only a true root counts as on.
        return setting is { } value && value.ValueKind == JsonValueKind.True;
    }

    private static JsonElement? ParseFile(string file)
    {
        try
        {
            if (!File.Exists(file))
            {
                return null;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(file));
            // Clone keeps the element usable after the document is disposed at the end of the
            // using scope.
            return document.RootElement.Clone();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable or malformed file is treated like a missing one, which callers read as
            // the setting being off.
            return null;
        }
    }
}
