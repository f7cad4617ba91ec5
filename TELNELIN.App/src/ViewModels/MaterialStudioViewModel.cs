using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>One material instantiated by the Studio: preference module rows
/// and Advanced sections, over one shared core. Owns its own loaded--
/// modifications--Advanced-source lifecycle; the Studio owns the window and
/// presents instances.</summary>
public sealed partial class MaterialStudioViewModel : BoundObject
{
    private readonly ILocalizedStrings _strings;
    private bool _advancedLoaded;
    private bool _advancedSearchActive;

    public BoundCollection<StudioModuleViewModel> Modules { get; } = [];

    public BoundCollection<AdvancedSectionViewModel> AdvancedSections { get; } = [];

    [ObservableProperty]
    public partial string AdvancedStatus { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string AdvancedSearchText { get; set; } = string.Empty;

    /// <summary>
    /// The hint shows only for a query with some weight below 3, one that does not yet engage the
    /// search.
    /// </summary>
    public Visibility AdvancedSearchHintVisibility =>
        CustomizeSearch.Weight(AdvancedSearchText.Trim()) is > 0 and < 3
            ? Visibility.Visible
            : Visibility.Collapsed;

    internal MaterialStudioViewModel(
        CustomizeMaterialViewModel material,
        ILocalizedStrings strings,
        bool advanced,
        int groupMemberCount = 1)
    {
        Material = material;
        _strings = strings;
        AdvancedMode = advanced;
        GroupMemberCount = groupMemberCount;
        var catalog = ShaderPropertyCatalog.For(material.View.Family);
        foreach (var module in UnifiedModules.All)
        {
            var moduleView = StudioModuleViewModel.TryCreate(module, material, strings, catalog);
            if (moduleView is not null)
            {
                Modules.Add(moduleView);
            }
        }
        // Matched by Detach; without it the material keeps this instance alive and keeps updating
        // its link text.
        material.PropertyChanged += OnMaterialChanged;
    }

    internal void Detach() =>
        Material.PropertyChanged -= OnMaterialChanged;

    private void OnMaterialChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CustomizeMaterialViewModel.IsLinked))
        {
            OnPropertyChanged(nameof(LinkCaption));
            OnPropertyChanged(nameof(LinkActionLabel));
        }
    }

    internal int GroupMemberCount { get; }

    /// <summary>
    /// Linking needs at least one other group member, and a locked material offers no link row.
    /// </summary>
    public Visibility LinkRowVisibility =>
        GroupMemberCount <= 1 || Material.View.Locked
            ? Visibility.Collapsed
            : Visibility.Visible;

    public string LinkCaption => Material.IsLinked
        ? string.Format(CultureInfo.CurrentCulture, _strings["Studio_MaterialStudioLinkedCaptionFormat"], GroupMemberCount)
        : _strings["Studio_MaterialStudioUnlinkedCaption"];

    public string LinkActionLabel => Material.IsLinked
        ? _strings["Studio_MaterialStudioUnlinkButton"]
        : _strings["Studio_MaterialStudioRelinkButton"];

    internal Func<Task<BridgeMaterialDescription>>? DescribeFetcher { get; set; }

    [ObservableProperty]
    public partial bool AdvancedLoading { get; set; }

    internal async Task EnsureAdvancedLoadedAsync()
    {
        // Not one-shot: a failed load stays retryable on the next entry.
        if (_advancedLoaded || DescribeFetcher is null || Material.View.Locked)
        {
            return;
        }
        // Set before the await so a second entry while the fetch runs does not start another load.
        _advancedLoaded = true;
        AdvancedLoading = true;
        AdvancedStatus = string.Empty;
        try
        {
            var description = await DescribeFetcher();
            // The window may have closed during the fetch; sections are then not built onto a dead
            // view.
            if (UiEnded("materialAdvanced"))
            {
                return;
            }
            foreach (var section in AdvancedMaterialTree.Build(
                ShaderPropertyCatalog.For(Material.View.Family), description))
            {
                AdvancedSections.Add(new AdvancedSectionViewModel(
                    Material, section, _strings, depth: 0, parentChanged: null));
            }
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            // Only customization and bridge failures are caught and reopen the load; any other
            // exception leaves it marked as loaded.
            _advancedLoaded = false; // next entry retries
            AdvancedStatus = _strings["Studio_MaterialStudioAdvancedLoadFailed"];
        }
        finally
        {
            AdvancedLoading = false;
        }
    }

    internal CustomizeMaterialViewModel Material { get; }

    internal IEnumerable<StudioTextureViewModel> TextureSlots =>
        Modules.SelectMany(m => m.Rows)
            .Select(r => r.Texture)
            .OfType<StudioTextureViewModel>();

    public string Title => $"{Material.DisplayName} · {Material.MaterialName}";

    [ObservableProperty]
    public partial bool AdvancedMode { get; set; }

    partial void OnAdvancedModeChanged(bool value)
    {
        OnPropertyChanged(nameof(SimpleVisibility));
        OnPropertyChanged(nameof(AdvancedVisibility));
        if (value)
        {
            // Fire-and-forget is acceptable because the load catches its expected failures and
            // reports them through AdvancedStatus.
            _ = EnsureAdvancedLoadedAsync();
        }
    }

    partial void OnAdvancedSearchTextChanged(string value)
    {
        // The committed reading, as CustomizeSearch defines it: anything that
        // does not commit — blank, or a lone term the forms floor discards —
        // yields to the plain tree, so no caller can strand the trees behind
        // an empty filter.
        var query = value.Trim();
        if (!CustomizeSearch.Engages(query))
        {
            query = string.Empty;
        }
        bool searching = query.Length > 0;
        foreach (var section in AdvancedSections)
        {
            section.SetQuery(query);
            // Leaving a search collapses the sections it expanded, but only on the transition out
            // of search, not on every blank edit.
            if (!searching && _advancedSearchActive)
            {
                section.CollapseAll();
            }
        }
        _advancedSearchActive = searching;
        OnPropertyChanged(nameof(AdvancedSearchHintVisibility));
    }

    public Visibility SimpleVisibility => AdvancedMode ? Visibility.Collapsed : Visibility.Visible;

    public Visibility AdvancedVisibility => AdvancedMode ? Visibility.Visible : Visibility.Collapsed;

    public Visibility LockedBannerVisibility =>
        Material.View.Locked && Material.View.Family == ShaderFamily.Poiyomi
            ? Visibility.Visible
            : Visibility.Collapsed;

    public bool ContentEnabled => !Material.View.Locked;

    public string ContentWhyNot => ReasonText.Of(
        MaterialStudioWhyNot.Content(Material.View.Locked), _strings);

    /// <summary>
    /// Dims locked content alongside the disabled state that ContentEnabled gives it.
    /// </summary>
    public double ContentOpacity => ContentEnabled ? 1.0 : 0.5;
}

/// <summary>
/// One unified module on an instance: its controls applicable to the
/// instance's family, and nothing for a family with none of the module.
/// </summary>
public sealed partial class StudioModuleViewModel : BoundObject
{
    private readonly CustomizeMaterialViewModel _material;

    public BoundCollection<StudioControlViewModel> Rows { get; } = [];

    private StudioModuleViewModel(
        CustomizeMaterialViewModel material,
        string header,
        string? note,
        CustomizeMaterialViewModel? hueMaterial)
    {
        _material = material;
        Header = header;
        Note = note;
        HueMaterial = hueMaterial;
    }

    public string Header { get; }

    /// <summary>
    /// The material whose base-hue RGB this module's tinter recolors, when the
    /// tinter is the module's anchor control (Main Color); otherwise null. The
    /// view draws the material's original base map, tinted with
    /// <see cref="CustomizeMaterialViewModel.PreviewColor"/>, as the hue
    /// preview's background, and disables the tinter while none is bound.
    /// </summary>
    public CustomizeMaterialViewModel? HueMaterial { get; }

    public string? Note { get; }

    public Visibility NoteVisibility => Note is null ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ResetVisibility =>
        Rows.Any(r => r.HoldsOverride) || HueMaterial?.HueOverride is not null
            ? Visibility.Visible
            : Visibility.Collapsed;

    internal void NotifyOverridesChanged() => OnPropertyChanged(nameof(ResetVisibility));

    /// <summary>
    /// The writer just wrote a property its siblings display: re-show them the
    /// new value by their own rule. Reapplying instead would write the
    /// material a second time, which is what thrashes the view.
    /// </summary>
    internal void ReseedSharing(StudioControlViewModel writer)
    {
        // The module's own memory — never Material.View, never a shader
        // default — so the rows keep moving together whether or not anything
        // written has been scanned yet.
        foreach (var row in Rows)
        {
            // A row is reseeded when it shares at least one property name with the writer; the
            // writer itself is skipped since it already shows its value.
            if (!ReferenceEquals(row, writer)
                && row.OwnedProperties.Intersect(writer.OwnedProperties, StringComparer.Ordinal).Any())
            {
                row.Reseed();
            }
        }
    }

    public void ResetModule()
    {
        // Each property is cleared once even when several rows own it.
        _material.ClearOverrides(
            Rows.SelectMany(r => r.OwnedProperties).Distinct(StringComparer.Ordinal));
        // The hue tint is not one of the rows' properties, so it is reset separately.
        HueMaterial?.ResetHue();
        foreach (var row in Rows)
        {
            // Rows are reseeded after clearing so they show the values without overrides.
            row.Reseed();
        }
        NotifyOverridesChanged();
    }

    internal static StudioModuleViewModel? TryCreate(
        UnifiedModule module,
        CustomizeMaterialViewModel material,
        ILocalizedStrings strings,
        ShaderCatalog catalog)
    {
        var family = material.View.Family;
        if (!module.AppliesTo(family))
        {
            return null;
        }
        // Only the AudioLink module carries a note.
        var note = module.Id == "AudioLink"
            ? strings["Customize_Module_AudioLink_Note"]
            : null;
        // Only Main Color anchors the hue tinter.
        var hueMaterial = module.Id == "MainColor" ? material : null;
        var moduleView = new StudioModuleViewModel(
            material,
            strings["Customize_Module_" + module.Id],
            note,
            hueMaterial);
        foreach (var control in module.Controls)
        {
            // A control with no binding for this family is left out of the module.
            var binding = control.For(family);
            if (binding is null)
            {
                continue;
            }
            var rowView = StudioControlViewModel.TryCreate(
                material, binding,
                strings["Customize_Module_" + module.Id + "_" + control.Id],
                catalog, strings);
            if (rowView is null)
            {
                continue; // not shipped by this family's catalog
            }
            // Row and texture changes are wired to the module so its reset button and shared rows
            // stay current.
            rowView.OverridesChanged = moduleView.NotifyOverridesChanged;
            rowView.SharedChanged = moduleView.ReseedSharing;
            if (rowView.Texture is not null)
            {
                rowView.Texture.OverridesChanged = moduleView.NotifyOverridesChanged;
            }
            moduleView.Rows.Add(rowView);
        }
        // A module with no applicable controls is omitted, so the view never shows an empty
        // header.
        return moduleView.Rows.Count > 0 ? moduleView : null;
    }
}
