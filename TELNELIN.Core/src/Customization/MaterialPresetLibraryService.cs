using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Saved material presets: named snapshots whose names do not have to be unique.
/// Validates and timestamps; persistence is behind the repository.
/// </summary>
public sealed class MaterialPresetLibraryService(IMaterialPresetRepository presets, TimeProvider time)
{
    /// <summary>Longest accepted preset name after trimming.</summary>
    public const int MaxNameLength = 64;

    /// <summary>Every saved preset, by name then creation time.</summary>
    public IReadOnlyList<MaterialPreset> GetAll()
    {
        var list = new List<MaterialPreset>();
        // Names need not be unique, so creation time breaks ties between equal names; the
        // comparison follows the current culture and ignores case, so the order can differ between
        // locales.
        list.AddRange(presets.GetAll().OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(p => p.CreatedAt));
        return list.AsReadOnly();
    }

    /// <summary>A preset by id, or <see langword="null"/> when it does not exist.</summary>
    public MaterialPreset Find(Guid id) => presets.Find(id);

    /// <summary>Saves <paramref name="content"/> under a new, validated name.</summary>
    /// <exception cref="CustomizationException">When the name is invalid or the content empty.</exception>
    public MaterialPreset Create(string name, MaterialPreset content)
    {
        // The name is validated before the content, so a call with both a bad name and empty
        // content reports the name.
        var trimmed = ValidName(name);
        EnsureContent(content);
        var now = time.GetUtcNow();
        // A fresh preset gets its own id and timestamps; only the values are copied from the
        // content, never its id, name or dates.
        var created = new MaterialPreset { Name = trimmed, CreatedAt = now, UpdatedAt = now };
        // Values are copied entry by entry, so later edits to the caller's preset never reach the
        // saved one.
        CopyContent(content, created);
        presets.Upsert(created);
        return created;
    }

    /// <summary>Renames a saved preset, or returns <see langword="null"/> when it does not exist.</summary>
    /// <exception cref="CustomizationException">When the name is invalid.</exception>
    public MaterialPreset Rename(Guid id, string name)
    {
        // The name is checked before the lookup, so an invalid name throws even when the id does
        // not exist.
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

    /// <summary>
    /// Overwrites a preset's values from <paramref name="content"/>, keeping its id and name, or returns
    /// <see langword="null"/> when it does not exist.
    /// </summary>
    /// <exception cref="CustomizationException">When the content is empty.</exception>
    public MaterialPreset ReplaceContent(Guid id, MaterialPreset content)
    {
        // Empty content throws before the lookup, so a missing id with empty content raises rather
        // than returning null.
        EnsureContent(content);
        var preset = presets.Find(id);
        if (preset is null)
        {
            return null;
        }
        // Name and CreatedAt stay untouched; only the values and UpdatedAt change.
        CopyContent(content, preset);
        preset.UpdatedAt = time.GetUtcNow();
        presets.Upsert(preset);
        return preset;
    }

    /// <summary>Deletes a saved preset; <see langword="false"/> when it did not exist.</summary>
    public bool Delete(Guid id) => presets.Delete(id);

    private static string ValidName(string name)
    {
        // Null becomes empty and fails the length check; e.g. "  Skin  " is stored as "Skin", and
        // 65 characters after trimming is rejected.
        var trimmed = name?.Trim() ?? string.Empty;
        if (trimmed.Length == 0 || trimmed.Length > MaxNameLength)
        {
            throw new CustomizationException(
                CustomizationError.InvalidEntry,
                $"a preset name must be 1 to {MaxNameLength} characters after trimming");
        }
        return trimmed;
    }

    private static void EnsureContent(MaterialPreset content)
    {
        ArgumentNullException.ThrowIfNull(content);
        // A preset holding only a SourceFamily counts as empty; a single value in any of the five
        // collections is enough.
        if (content.Controls.Count + content.Colors.Count + content.Floats.Count
            + content.Vectors.Count + content.TextureTilings.Count == 0)
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "a preset needs at least one value");
        }
    }

    private static void CopyContent(MaterialPreset from, MaterialPreset to)
    {
        to.SourceFamily = from.SourceFamily;
        to.Controls = [.. from.Controls.Select(c => new MaterialPresetControlValue
        {
            ModuleId = c.ModuleId,
            ControlId = c.ControlId,
            Value = c.Value,
            Hex = c.Hex,
        })];
        to.Colors = [.. from.Colors.Select(c => new MaterialColorEntry { Name = c.Name, Hex = c.Hex })];
        to.Floats = [.. from.Floats.Select(f => new MaterialFloatEntry { Name = f.Name, Value = f.Value })];
        to.Vectors = [.. from.Vectors.Select(CopyVector)];
        to.TextureTilings = [.. from.TextureTilings.Select(CopyVector)];
    }

    private static MaterialVectorEntry CopyVector(MaterialVectorEntry v) => new()
    {
        Name = v.Name,
        X = v.X,
        Y = v.Y,
        Z = v.Z,
        W = v.W,
    };
}
