using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The Studio's presets dialog without its window: the saved presets, the open material's settings
/// to tick (<see cref="MaterialPresetPickerViewModel"/>) and the materials to apply to
/// (<see cref="MaterialPresetTargetViewModel"/>). Saving captures the ticked settings into a new
/// named preset; a picked preset can be renamed, have its settings replaced, be deleted, or be
/// applied to the ticked targets. Each action is gated by its <see cref="MaterialPresetWhyNot"/>
/// reason.
/// </summary>
public sealed class MaterialPresetDialogViewModel
{
    private readonly ILocalizedStrings _strings;
    private readonly MaterialPresetLibraryService _library;
    private readonly CustomizePanelViewModel _panel;
    private readonly CustomizeMaterialViewModel _material;
    private readonly MaterialPresetSource _source;
    private readonly MaterialPresetPickerTree _tree;

    private MaterialPresetDialogViewModel(ILocalizedStrings strings, MaterialPresetLibraryService library,
        CustomizePanelViewModel panel, CustomizeMaterialViewModel material, BridgeMaterialDescription? description)
    {
        _strings = strings;
        _library = library;
        _panel = panel;
        _material = material;
        _source = material.PresetSource(description!);
        _tree = MaterialPresetPicker.Build(_source, ShaderPropertyCatalog.For(Family)!);
        Presets = library.GetAll();
        Picker = NewPicker(new HashSet<string>());
    }

    /// <summary>The dialog's state for <paramref name="material"/>, the Studio's open material, whose
    /// shader description (<paramref name="describe"/>) adds its shader-only settings; a locked
    /// material, or one the editor can't describe, offers the portable settings only.</summary>
    public static async Task<MaterialPresetDialogViewModel> OpenAsync(ILocalizedStrings strings,
        MaterialPresetLibraryService library, CustomizePanelViewModel panel, CustomizeMaterialViewModel material,
        Func<Task<BridgeMaterialDescription>>? describe)
    {
        BridgeMaterialDescription? description = null;
        if (describe is not null && !material.View.Locked)
        {
            try
            {
                description = await describe();
            }
            catch (Exception ex) when (ex is CustomizationException or BridgeException)
            {
                // The portable settings are read from the material itself and need no description.
            }
        }
        return new MaterialPresetDialogViewModel(strings, library, panel, material, description);
    }

    private ShaderFamily Family => _material.View.Family;

    /// <summary>Every saved preset, by name.</summary>
    public IReadOnlyList<MaterialPreset> Presets { get; private set; }

    /// <summary>The preset being edited or applied; null while a new one is being made.</summary>
    public MaterialPreset? Picked { get; private set; }

    /// <summary>The settings to save; rebuilt for each pick, ticked with what the picked preset holds.</summary>
    public MaterialPresetPickerViewModel Picker { get; private set; }

    /// <summary>The avatar's materials the picked preset can be applied to.</summary>
    public BoundCollection<MaterialPresetTargetViewModel> Targets { get; } = [];

    /// <summary>The name to save under.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>A preset of another shader keeps its settings: only its name can be changed here.</summary>
    private bool RenameOnly => Picked is { } picked && !MaterialPresetPicker.CanEditContent(picked, Family);

    // The library is read before this state exists, so it counts as loaded.
    public ReasonKey? SaveNewWhyNot =>
        MaterialPresetWhyNot.SaveCurrent(libraryLoaded: true, _material.View.Locked, Family != ShaderFamily.Unknown)
        ?? MaterialPresetWhyNot.SaveEdited(Name, renameOnly: false, Picker.HasTicked);

    public ReasonKey? SaveEditedWhyNot => Picked is null
        ? new ReasonKey(MaterialPresetWhyNot.PickPresetKey)
        : MaterialPresetWhyNot.SaveEdited(Name, RenameOnly, Picker.HasTicked);

    public ReasonKey? DeleteWhyNot => Picked is null ? new ReasonKey(MaterialPresetWhyNot.PickPresetKey) : null;

    public ReasonKey? ApplyWhyNot => MaterialPresetWhyNot.Apply(
        Picked is not null, Targets.Count(t => t.IsApplicable), Targets.Count(t => t.IsApplicable && t.IsChecked));

    /// <summary>Picks <paramref name="preset"/> (null: none): its name, the settings it holds and the
    /// materials it applies to. The open material starts ticked as a target when it applies.</summary>
    public void Pick(MaterialPreset? preset)
    {
        Picked = preset;
        Name = preset?.Name ?? string.Empty;
        Picker = NewPicker(preset is null ? new HashSet<string>() : MaterialPresetPicker.KeysIn(_tree, preset, Family));
        var ticked = Targets.Where(t => t.IsChecked).Select(t => t.Material).ToHashSet();
        Targets.Clear();
        if (preset is null)
            return;
        foreach (var material in _panel.Materials)
        {
            var applicable = MaterialPresetPlanner.AppliesTo(preset, material.View.Family);
            Targets.Add(new MaterialPresetTargetViewModel(material, $"{material.DisplayName} · {material.MaterialName}", applicable)
            {
                IsChecked = applicable && (ticked.Count == 0 ? material == _material : ticked.Contains(material)),
            });
        }
    }

    /// <summary>Saves the open material's ticked settings as a new preset under <see cref="Name"/>.</summary>
    public MaterialPreset SaveNew()
    {
        var created = _library.Create(Name, Captured(keepFrom: null));
        Reload(created.Id);
        return created;
    }

    /// <summary>Renames the picked preset and, unless it is of another shader, replaces its settings
    /// with the ticked ones (the values it held win over the material's).</summary>
    public void SaveEdited()
    {
        if (Picked is not { } picked)
            return;
        if (!RenameOnly)
            _library.ReplaceContent(picked.Id, Captured(keepFrom: picked));
        if (!string.Equals(Name.Trim(), picked.Name, StringComparison.Ordinal))
            _library.Rename(picked.Id, Name);
        Reload(picked.Id);
    }

    public void Delete()
    {
        if (Picked is not { } picked)
            return;
        _library.Delete(picked.Id);
        Reload(null);
    }

    /// <summary>Merges the picked preset, planned for each material's shader, into every ticked
    /// target; returns how many values were applied.</summary>
    public int Apply()
    {
        if (Picked is not { } picked)
            return 0;
        var total = 0;
        foreach (var target in Targets.Where(t => t.IsApplicable && t.IsChecked).ToList())
            total += target.Material.MergeMaterialPresetPlan(MaterialPresetPlanner.Plan(picked, target.Material.View.Family));
        return total;
    }

    private MaterialPreset Captured(MaterialPreset? keepFrom) =>
        MaterialPresetComposer.Compose(Family, MaterialPresetPicker.Capture(_source, Picker.TickedLeaves, keepFrom));

    private MaterialPresetPickerViewModel NewPicker(IReadOnlySet<string> ticked)
    {
        var picker = new MaterialPresetPickerViewModel(_strings, Family);
        picker.SetTree(_tree, ticked, shaderOnlyPending: false);
        return picker;
    }

    private void Reload(Guid? pick)
    {
        Presets = _library.GetAll();
        Pick(Presets.FirstOrDefault(p => p.Id == pick));
    }
}
