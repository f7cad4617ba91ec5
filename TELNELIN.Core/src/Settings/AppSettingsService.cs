using System.Text.Json;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Settings;

/// <summary>The settings boundary — an interface so consumers are testable without a real settings file.</summary>
public interface IAppSettingsService
{
    AppSettings Current { get; }

    void Update(Func<AppSettings, AppSettings> mutate);

    /// <summary>
    /// True when the settings file could not be read because it was locked. Current then holds
    /// the defaults plus this session's changes, which stay in memory until a later load succeeds.
    /// </summary>
    bool IsProvisional => false;
}

/// <summary>
/// The single owner of settings.json. Every consumer shares the one instance, whose Update is
/// the process's settings gate.
/// </summary>
public sealed class AppSettingsService : IAppSettingsService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
    };

    private readonly string _file;
    private readonly QuarantineStore _quarantine;
    private readonly Lock _gate = new();

    // Settings changes made while provisional are kept here and replayed on top of the file's
    // state once it can be loaded again — the provisional state is never written back.
    private readonly List<Func<AppSettings, AppSettings>> _pendingMutations = [];

    public AppSettingsService(AppPaths paths)
    {
        _file = paths.SettingsFile;
        _quarantine = new QuarantineStore(paths);
        Current = Load();
        // Registers the loaded projects folder with the scrubber; a later Update registers any new
        // one.
        PrivacyScrub.AddProjectsFolder(Current.ProjectsFolder);
    }

    public AppSettings Current { get; private set; }

    public bool IsProvisional { get; private set; }

    public void Update(Func<AppSettings, AppSettings> mutate)
    {
        ArgumentNullException.ThrowIfNull(mutate, nameof(mutate));
        using (_gate.EnterScope())
        {
            if (IsProvisional)
            {
                // Try the file again; while it is still locked the change stays in memory and
                // is queued for replay once a load succeeds.
                var reloaded = Load();
                // Load just retried the file: if it is still locked, this change is queued and
                // applied only in memory, and nothing is saved, so the defaults-based state never
                // overwrites the real file.
                if (IsProvisional)
                {
                    _pendingMutations.Add(mutate);
                    Current = mutate(Current).Normalized();
                    return;
                }

                // The file loaded again, so every queued change is replayed in order on top of its
                // contents, then the new change is applied and the merged result saved.
                foreach (var pending in _pendingMutations)
                {
                    reloaded = pending(reloaded).Normalized();
                }

                _pendingMutations.Clear();
                Current = reloaded;
            }

            Current = mutate(Current).Normalized();
            Save(Current);
        }

        // Idempotent: a folder already known to the scrubber is not added twice.
        PrivacyScrub.AddProjectsFolder(Current.ProjectsFolder);
    }

    private AppSettings Load()
    {
        // Reset first so a successful read or a parse failure clears an earlier locked state; only
        // the IO catch sets it again.
        IsProvisional = false;
        try
        {
            if (File.Exists(_file))
            {
                var parsed = JsonSerializer
                    .Deserialize<AppSettings>(File.ReadAllText(_file));
                // A file containing just "null" deserializes to null and falls back to the
                // defaults.
                return parsed?.Normalized() ?? new AppSettings();
            }
        }
        catch (JsonException exception)
        {
            // A corrupt file is set aside and the defaults stand without being provisional, so the
            // next Update overwrites settings.json.
            _quarantine.TrySetAsideFile(_file, "settings.json failed to parse: " + exception.Message);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The file is locked — the defaults stand and the file is left untouched.
            IsProvisional = true;
        }

        return new AppSettings();
    }

    private void Save(AppSettings settings)
    {
        // Writing to a sibling temp file and then moving it over the target means a crash
        // mid-write never leaves a half-written settings.json.
        var tempPath = _file + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(settings, JsonOptions));
        File.Move(tempPath, _file, overwrite: true);
    }
}
