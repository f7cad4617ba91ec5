using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Lighting;

/// <summary>
/// Saved lighting presets: named looks whose names do not have to be unique. Validates, coerces
/// and timestamps; persistence is behind the repository.
/// </summary>
public sealed class LightingPresetLibraryService(ILightingPresetRepository presets, TimeProvider time)
{
    /// <summary>Longest accepted preset name after trimming.</summary>
    public const int MaxNameLength = 64;

    /// <summary>Every saved preset, by name then creation time.</summary>
    public IReadOnlyList<LightingPreset> GetAll() =>
        [.. presets.GetAll().OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(p => p.CreatedAt)];

    /// <summary>A preset by id, or <see langword="null"/> when it does not exist.</summary>
    public LightingPreset? Find(Guid id) => presets.Find(id);

    /// <summary>Saves the look of <paramref name="content"/> under a new, validated name.</summary>
    /// <exception cref="ArgumentException">When the name is invalid.</exception>
    public LightingPreset Create(string name, LightingPreset content)
    {
        var trimmed = ValidName(name);
        ArgumentNullException.ThrowIfNull(content);
        var now = time.GetUtcNow();
        var created = new LightingPreset { Name = trimmed, CreatedAt = now, UpdatedAt = now };
        LightingPresetValues.CopyLook(content, created);
        LightingPresetValues.Coerce(created);
        presets.Upsert(created);
        return created;
    }

    /// <summary>Overwrites a preset's look, keeping its id and name; null when it does not exist.</summary>
    public LightingPreset? ReplaceContent(Guid id, LightingPreset content)
    {
        ArgumentNullException.ThrowIfNull(content);
        var preset = presets.Find(id);
        if (preset is null)
        {
            return null;
        }

        LightingPresetValues.CopyLook(content, preset);
        LightingPresetValues.Coerce(preset);
        preset.UpdatedAt = time.GetUtcNow();
        presets.Upsert(preset);
        return preset;
    }

    /// <summary>Renames a saved preset; null when it does not exist.</summary>
    /// <exception cref="ArgumentException">When the name is invalid.</exception>
    public LightingPreset? Rename(Guid id, string name)
    {
        var trimmed = ValidName(name);
        var preset = presets.Find(id);
        if (preset is null)
        {
            return null;
        }

        preset.Name = trimmed;
        preset.UpdatedAt = time.GetUtcNow();
        presets.Upsert(preset);
        return preset;
    }

    /// <summary>Saves a copy of a preset's look under a new name; null when it does not exist.</summary>
    /// <exception cref="ArgumentException">When the name is invalid.</exception>
    public LightingPreset? Duplicate(Guid id, string name)
    {
        var trimmed = ValidName(name);
        return presets.Find(id) is { } source ? Create(trimmed, source) : null;
    }

    /// <summary>Deletes a saved preset; <see langword="false"/> when it did not exist.</summary>
    public bool Delete(Guid id) => presets.Delete(id);

    private static string ValidName(string name)
    {
        var trimmed = name?.Trim() ?? string.Empty;
        if (trimmed.Length == 0 || trimmed.Length > MaxNameLength)
        {
            throw new ArgumentException($"a preset name must be 1 to {MaxNameLength} characters after trimming", nameof(name));
        }

        return trimmed;
    }
}
