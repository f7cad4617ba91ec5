using System;
using System.IO;
using System.Text.Json;
using TELNELIN.Core.Storage;

namespace TELNELIN.App.Views;

public sealed class InterfaceSettingsStore
{
    private readonly string _path;

    private readonly QuarantineStore _quarantine;

    public InterfaceSettingsStore(AppPaths paths)
    {
        _path = Path.Combine(paths.Root, "interface-settings.json");
        // Quarantine is built here once so Load can move an unparseable file aside.
        _quarantine = new QuarantineStore(paths, null);
    }

    public InterfaceSettings Load()
    {
        try
        {
            if (File.Exists(_path))
            {
                // A file holding the JSON literal null deserializes to null, so defaults are
                // returned instead.
                return JsonSerializer.Deserialize<InterfaceSettings>(File.ReadAllText(_path)) ?? new InterfaceSettings();
            }
        }
        catch (JsonException ex)
        {
            // Set the corrupt file aside so a fresh default can be saved.
            _quarantine.TrySetAsideFile(_path, ("interface-settings.json failed to parse: " + ex.Message));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Fall back to defaults when settings cannot be read.
        }

        // Reached when the file is absent, unparseable or unreadable.
        return new InterfaceSettings();
    }

    public void Save(InterfaceSettings settings)
    {
        try
        {
            var tempPath = _path + ".tmp";
            File.WriteAllText(tempPath, JsonSerializer.Serialize(settings));
            // Writing to a temp file and then moving it over the target keeps a crash mid-write
            // from leaving a truncated settings file.
            File.Move(tempPath, _path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Settings persistence is best-effort and must not crash the app.
        }
    }
}
