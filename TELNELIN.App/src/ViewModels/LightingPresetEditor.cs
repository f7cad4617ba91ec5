using TELNELIN.Core.Domain;
using TELNELIN.Core.Lighting;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The studio's lighting editor state: the preset that is open (<see cref="Active"/>, shipped or
/// saved) and the working copy the controls edit (<see cref="Draft"/>). Save writes the draft back
/// to a saved preset; a shipped look is only ever saved as a new preset.
/// </summary>
public sealed class LightingPresetEditor(LightingPresetLibraryService library)
{
    /// <summary>The open preset as last saved.</summary>
    public LightingPreset Active { get; private set; } = BuiltInLightingPresets.Find(BuiltInLightingPresets.ColourId)!;

    /// <summary>The working copy of <see cref="Active"/>'s look that edits change.</summary>
    public LightingPreset Draft { get; private set; } = BuiltInLightingPresets.Find(BuiltInLightingPresets.ColourId)!;

    public bool ActiveIsBuiltIn => BuiltInLightingPresets.IsBuiltIn(Active.Id);

    /// <summary>Whether the draft's look differs from the open preset's.</summary>
    public bool IsDirty => !LightingPresetValues.SameLook(Draft, Active);

    /// <summary>Shipped looks first, then the saved presets.</summary>
    public IEnumerable<LightingPreset> ListPresets() => BuiltInLightingPresets.All().Concat(library.GetAll());

    /// <summary>
    /// Opens a preset by id; null, or an id that is neither shipped nor saved, opens the default
    /// colour look. Unsaved draft changes are dropped.
    /// </summary>
    public void Open(Guid? id)
    {
        Active = id is { } value
            ? BuiltInLightingPresets.Find(value) ?? library.Find(value) ?? BuiltInLightingPresets.Find(BuiltInLightingPresets.ColourId)!
            : BuiltInLightingPresets.Find(BuiltInLightingPresets.ColourId)!;
        Revert();
    }

    /// <summary>Writes the draft into the open saved preset; false when it is shipped, unchanged or gone.</summary>
    public bool Save()
    {
        if (ActiveIsBuiltIn || !IsDirty)
        {
            return false;
        }

        if (library.ReplaceContent(Active.Id, Draft) is not { } saved)
        {
            return false;
        }

        Active = saved;
        Revert();
        return true;
    }

    /// <summary>
    /// Saves the draft as a new preset named <paramref name="name"/> and opens it. A draft that
    /// shows the project's backdrop keeps <paramref name="backdrop"/> as its own.
    /// </summary>
    /// <exception cref="ArgumentException">When the name is invalid.</exception>
    public void SaveAs(string name, string backdrop)
    {
        var content = LightingPresetValues.Clone(Draft);
        content.Background ??= backdrop;
        Active = library.Create(name, content);
        Revert();
    }

    /// <summary>Drops the draft's changes.</summary>
    public void Revert() => Draft = LightingPresetValues.Clone(Active);

    /// <summary>Renames a saved preset; false for a shipped look or one that no longer exists.</summary>
    public bool Rename(Guid id, string name)
    {
        if (BuiltInLightingPresets.IsBuiltIn(id) || library.Rename(id, name) is not { } renamed)
        {
            return false;
        }

        if (id == Active.Id)
        {
            Active = renamed;
            Draft.Name = renamed.Name;
        }

        return true;
    }

    /// <summary>Deletes a saved preset; deleting the open one opens the default look.</summary>
    public bool Delete(Guid id)
    {
        if (BuiltInLightingPresets.IsBuiltIn(id) || !library.Delete(id))
        {
            return false;
        }

        if (id == Active.Id)
        {
            Open(null);
        }

        return true;
    }
}
