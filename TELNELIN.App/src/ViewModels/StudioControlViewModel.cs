using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.Core.Customization;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using Windows.UI;

namespace TELNELIN.App.ViewModels;

// Material Studio: the contract-driven material editor shown after
// a measure. StudioControlViewModel replaces CustomizeControlViewModel — one adapter per
// FamilyBinding, identical across families, color changes fan out to every packed channel.
public sealed partial class StudioControlViewModel : BoundObject
{
    private readonly CustomizeMaterialViewModel _material;
    private readonly FamilyBinding _binding;
    private readonly IReadOnlyList<double> _enumValues;
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher =
        Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
    private bool _suppress;
    private int _appliedEnumIndex = -1;

    private StudioControlViewModel(
        CustomizeMaterialViewModel material,
        FamilyBinding binding,
        string label,
        IReadOnlyList<string> enumOptions,
        IReadOnlyList<double> enumValues,
        double initialValue,
        Color initialColor,
        StudioTextureViewModel? texture = null)
    {
        _material = material;
        _binding = binding;
        OwnedProperties = UnifiedModules.OwnedProperties(material.View.Family, binding);
        Label = label;
        EnumOptions = enumOptions;
        _enumValues = enumValues;
        Texture = texture;
        // Every seed assignment below raises a change handler; suppress keeps them from writing
        // the initial values back into the material.
        _suppress = true;
        // A toggle counts as on from half a unit below EnableValue; with EnableValue 1, a stored
        // 0.5 reads as on and 0.49 as off.
        IsOn = initialValue >= binding.EnableValue - 0.5;
        Value = initialValue;
        Color = initialColor;
        SelectedEnumIndex = NearestEnumIndex(initialValue);
        _suppress = false;
        // Only enum kinds remember an applied index; -1 tells the restore paths that there is
        // nothing to put back.
        _appliedEnumIndex = binding.Kind is UnifiedControlKind.RenderingMode or UnifiedControlKind.Enum
            ? SelectedEnumIndex : -1;
    }

    public string Label { get; }
    internal string Property => _binding.Property;

    /// <summary>Every SOURCE property this control owns: the FamilyBinding plus,
    /// for a fallback binding (optimizer absent), the lilToon binding this control was
    /// built from — reset, the override fan-out and the Reseed round-trip must speak the
    /// same DTO the UnifiedControlKind contract does, otherwise the four writers disagree
    /// for exactly one corner of the family × optimizer matrix.</summary>
    internal IReadOnlyList<string> OwnedProperties { get; }

    /// <summary>True while any owned source property carries an override for the loaded
    /// material — one whole control, not one of its four surfaces. The Shared
    /// checkbox / Reset affordance is the binding's own, independent of the grouping
    /// heuristic: the grouping's 30% rule only decides which controls EXIST, not how a
    /// control shared across materials behaves once built.</summary>
    public bool HasOverride => _binding.Kind != UnifiedControlKind.Texture && HoldsOverride;

    /// <summary>Whether the control holds an override, independent of its texture veto
    /// — the Panel flow's grouping keys on it to build a material's Overridden group.</summary>
    internal bool HoldsOverride => OwnedProperties.Any(_material.HasOverrideFor);

    /// <summary>Called after any override change so the panel can refresh its
    /// per-section Overridden counts.</summary>
    internal Action? OverridesChanged { get; set; }

    /// <summary>Raised by Push for the panel's Shared fan-out. The control
    /// that announced the write also announces WHEN shared is on — Push is the one
    /// place that checks the toggle, so no call site can forget to.</summary>
    internal Action<StudioControlViewModel>? SharedChanged { get; set; }

    // --- Range for sliders/enums (UI min/max, not the color-bar stops) ---
    public double Min => _binding.Min;
    public double Max => _binding.Max;
    /// <summary>
    /// Step is one two-hundredth of the range, rounded to two places, never below 0.01. A 0..1
    /// range gives 0.01, and a 0..10 range gives 0.05.
    /// </summary>
    public double Step => Math.Max(0.01, Math.Round((_binding.Max - _binding.Min) / 200.0, 2));
    public IReadOnlyList<string> EnumOptions { get; }

    public Visibility ToggleVisibility => _binding.Kind == UnifiedControlKind.Toggle
        ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ColorVisibility => _binding.Kind == UnifiedControlKind.Color
        ? Visibility.Visible : Visibility.Collapsed;
    public Visibility RangeVisibility => IsSlider ? Visibility.Visible : Visibility.Collapsed;

    private bool IsSlider => _binding.Kind is UnifiedControlKind.Range or UnifiedControlKind.HdrIntensity;
    public Visibility EnumVisibility => _binding.Kind is UnifiedControlKind.RenderingMode or UnifiedControlKind.Enum
        ? Visibility.Visible : Visibility.Collapsed;
    public Visibility TextureVisibility => _binding.Kind == UnifiedControlKind.Texture
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Carries the Customize_Texture_* strings for the texture surface.</summary>
    public StudioTextureViewModel? Texture { get; }

    // --- Live state (values are stored raw / linear as each family's contract specifies) ---
    [ObservableProperty] private bool _isOn;
    [ObservableProperty] private double _value;
    [ObservableProperty] private Color _color;
    [ObservableProperty] private int _selectedEnumIndex;

    partial void OnIsOnChanged(bool value)
    {
        if (_suppress || _binding.Kind != UnifiedControlKind.Toggle) return;
        Push(() => _material.SetModuleFloat(_binding.Property, value ? _binding.EnableValue : 0, commit: true));
    }

    partial void OnColorChanged(Color value)
    {
        // Re-tint the checkerboard under the alpha bar; the color conversion strips
        // the user's alpha so the bar reads as this color at 100% opacity.
        OnPropertyChanged(nameof(OpaqueColor));
        OnPropertyChanged(nameof(AlphaBarWidth));
    }

    public Color OpaqueColor => Color.FromArgb(255, Color.R, Color.G, Color.B);
    /// <summary>
    /// The alpha bar is at most 14 units wide, scaled by alpha; an alpha of 128 gives about 7.03.
    /// </summary>
    public double AlphaBarWidth => 14.0 * Color.A / 255.0;

    partial void OnSelectedEnumIndexChanged(int value)
    {
        if (_binding.Kind is not (UnifiedControlKind.RenderingMode or UnifiedControlKind.Enum)) return;
        // An index outside the option list, such as the -1 a picker reports while its items
        // repopulate, is never written to the material.
        if (value >= 0 && value < _enumValues.Count)
        {
            // The applied index is recorded even under suppress, so a seeded or reapplied choice
            // is the one later restored.
            _appliedEnumIndex = value;
            if (!_suppress)
                Push(_binding.Kind == UnifiedControlKind.RenderingMode
                    ? () => _material.SetLilRenderingMode((LilRenderingMode)(int)_enumValues[value])
                    : () => _material.SetModuleFloat(_binding.Property, _enumValues[value], commit: true));
        }
        else if (!_suppress && _appliedEnumIndex >= 0)
        {
            // The binding list just repopulated with un-indexed items (Slot 1 advertised an
            // empty option set) — restore the chip the user actually picked.
            _dispatcher.TryEnqueue(() =>
            {
                if (SelectedEnumIndex < 0 && _appliedEnumIndex >= 0)
                {
                    // The restored index is the one already written, so it is put back under
                    // suppress and does not write twice.
                    _suppress = true;
                    SelectedEnumIndex = _appliedEnumIndex;
                    _suppress = false;
                }
            });
        }
    }

    /// <summary>Reapply the chip the user actually picked after the picker's
    /// item collection repopulated (Slot 1 advertised an empty option set):
    /// <c>-1 → value</c> is an ItemsSource change — a real SelectionChanged —
    /// so the off-contract-enum guard clears a wrongly drifted module (the
    /// cross-material drift TuningHarness surfaces) and no write happens while
    /// SelectedEnumIndex is unchanged. <see cref="OnSelectedEnumIndexChanged"/>'s
    /// dispatcher retry covers a repopulation that lands after the bind-time
    /// notification; _suppress keeps the bind no-op inside it.</summary>
    public void ReapplyEnumSelection()
    {
        // Only an enum control with an applied choice has anything to reapply.
        if (_appliedEnumIndex < 0) return;
        _suppress = true;
        // Stepping through -1 makes the next assignment a real change even when the index equals
        // the current one, so bindings see a fresh selection.
        SelectedEnumIndex = -1;
        SelectedEnumIndex = _appliedEnumIndex;
        _suppress = false;
    }

    /// <summary>Drag commit from the slider thumb.</summary>
    public void SetSliderValue(double value, bool commit)
    {
        // A live drag back to the value already held writes nothing, and a re-entrant call
        // during a suppressed update is dropped.
        if (_suppress || !IsSlider || (!commit && value.Equals(Value))) return;
        // Value is set under suppress so the bound slider echoing it back into SetSliderValue
        // cannot start a second write.
        _suppress = true;
        Value = value;
        _suppress = false;
        Push(_binding.Kind == UnifiedControlKind.HdrIntensity
            ? () => _material.SetModuleHdrIntensity(_binding, value, commit)
            : () => _material.SetModuleFloat(_binding.Property, value, commit));
    }

    /// <summary>Color pick commit from the popup.</summary>
    public void ApplyColor(Color color, bool commit)
    {
        if (_suppress || _binding.Kind != UnifiedControlKind.Color) return;
        _suppress = true;
        Color = color;
        _suppress = false;
        // The write goes to the material first; the swatch read after it reflects what the module
        // actually stored.
        Push(() => _material.SetModuleColor(_binding.Property, color, commit));
        // lilToon ⇔ Poiyomi preserves alpha (CUS-SA): feed back the post-write alpha so
        // the user's alpha edit cannot leak as a stale hidden sub-color on the next read.
        var actual = _material.ModuleSwatchHex(_binding.Property);
        if (actual != null)
        {
            _suppress = true;
            Color = CustomizePanelViewModel.ParseHex(actual);
            _suppress = false;
        }
    }

    /// <summary>Every user-initiated write funnels through here: bubble to the panel (which
    /// recomputes per-material differ counts) and re-signal HasOverride (a write
    /// creates the override this checkbox reports; the fan-out makes the controls of OTHER
    /// materials check too). SharedChanged is Push's one exit, so every control announces
    /// its shared group exactly when the shared flag is live.</summary>
    private void Push(System.Action write)
    {
        // The write must come before the notifications so that HasOverride and the panel counts
        // read the state after the edit.
        write();
        OnPropertyChanged(nameof(HasOverride));
        OverridesChanged?.Invoke();
        // The shared handler is told after every write, including toggles and enum choices, which
        // all go through here.
        SharedChanged?.Invoke(this);
    }

    /// <summary>Drop the override and re-seed the live state from the module (the
    /// per-control Reset affordance — the whole OwnedProperties set goes, reverting the
    /// material to its effective source without rebuilding or collapsing anything).</summary>
    public void ResetOverride()
    {
        // Every owned property is cleared, not only Property, so a fallback binding does not keep
        // a stale override on its other source.
        _material.ClearOverrides(OwnedProperties);
        // Reseed runs after the clear so the control shows the material's value without the
        // override.
        Reseed();
        OverridesChanged?.Invoke();
        SharedChanged?.Invoke(this);
    }

    /// <summary>Overwrite the bound state in place from the material's CURRENT module values
    /// (the override engine's source of truth) — the suppress guard keeps every
    /// bound write inert. The rendering-mode enum seeds from the effective shader and packed
    /// sliders from their HDR intensity; HasOverride change notifies.</summary>
    internal void Reseed()
    {
        _suppress = true;
        var reseeded = _binding.Kind == UnifiedControlKind.RenderingMode
            ? (int)(LilToonRenderingModes.ModeOf(_material.EffectiveShaderName) ?? default)
            : _binding.Kind == UnifiedControlKind.HdrIntensity
                ? SliderIntensity(_binding, _material.ModuleHdrState(_binding))
            : _material.ModuleFloat(_binding.Property) ?? 0;
        IsOn = reseeded >= _binding.EnableValue - 0.5;
        Value = reseeded;
        if (_material.ModuleSwatchHex(_binding.Property) is string hex)
            Color = CustomizePanelViewModel.ParseHex(hex);
        // NearestEnumIndex returns 0 for an empty option list, so non-enum controls hold index 0,
        // which the enum handler ignores for their kind.
        SelectedEnumIndex = NearestEnumIndex(reseeded);
        _appliedEnumIndex = _binding.Kind is UnifiedControlKind.RenderingMode or UnifiedControlKind.Enum
            ? SelectedEnumIndex : -1;
        _suppress = false;
        // Raised after suppress is lifted so the override checkbox rereads the state now cleared.
        OnPropertyChanged(nameof(HasOverride));
    }

    /// <summary>A lilToon packed slider's live value is its resolved HDR intensity,
    /// clamped to the binding's range.</summary>
    private static double SliderIntensity(FamilyBinding binding, HdrColorState? state) =>
        Math.Clamp(state?.Intensity ?? 0, binding.Min, binding.Max);

    /// <summary>
    /// Returns the option closest to the value; on a tie the earlier option wins because only a
    /// strictly smaller distance replaces it.
    /// </summary>
    private int NearestEnumIndex(double value)
    {
        var best = 0;
        for (var i = 1; i < _enumValues.Count; i++)
            if (Math.Abs(_enumValues[i] - value) < Math.Abs(_enumValues[best] - value))
                best = i;
        return best;
    }

    /// <summary>Production seeding: live value from the loaded material's module through
    /// the contract's UnifiedModule — the ONE reader behind both tiers. A
    /// missing property component, an absent module, or an option-less/unmatched enum
    /// yields null: the surface is omitted, never a fabricated editor.</summary>
    internal static StudioControlViewModel? TryCreate(
        CustomizeMaterialViewModel material, FamilyBinding binding, string label,
        ShaderCatalog? catalog, ILocalizedStrings strings)
    {
        if (binding.Kind == UnifiedControlKind.RenderingMode)
        {
            var mode = LilToonRenderingModes.ModeOf(material.EffectiveShaderName);
            // A shader without a recognized rendering mode gets no enum control.
            if (mode is not { } current) return null;
            // Options and values follow the LilRenderingMode declaration order, so index i names
            // mode i and carries its numeric value.
            var modes = System.Enum.GetValues<LilRenderingMode>();
            return new StudioControlViewModel(
                material, binding, label,
                new List<string>(modes.Select(m => strings[$"Customize_LilRenderingMode_{m}"])),
                new List<double>(modes.Select(static m => (double)m)),
                (double)current, default);
        }
        if (binding.Kind == UnifiedControlKind.Texture)
        {
            // An absent property writes nothing (lilToon owns _TessEdgeLength ⇔
            // Poiyomi's _TessMaxDisp — no mirror write), so the surface is omitted.
            var texture = StudioTextureViewModel.TryCreate(material, binding.Property);
            if (texture == null) return null;
            return new StudioControlViewModel(
                material, binding, label, System.Array.Empty<string>(), System.Array.Empty<double>(), 0, default, texture);
        }
        if (binding.Kind == UnifiedControlKind.Color)
        {
            // Omitted at the source — CUS-SA guarantees the presence map reports
            // the canonical name on BOTH fixtures, so null here is a LOAD FAULT
            // (lil.colorAbsent / opt.colorAbsent / material.colorModuleAbsent at
            // the panel build), never an expected-empty path.
            var hex = material.ModuleSwatchHex(binding.Property);
            if (hex is null) return null;
            return new StudioControlViewModel(material, binding, label,
                System.Array.Empty<string>(), System.Array.Empty<double>(), 0,
                CustomizePanelViewModel.ParseHex(hex));
        }
        if (binding.Kind == UnifiedControlKind.HdrIntensity)
        {
            // lilToon packed slider (CUS-PACK): _OutlineWidth carries the enable
            // switch in its alpha — read the INTENSITY channel into an ordinary
            // slider. Absent HDR state → omitted.
            if (material.ModuleHdrState(binding) is not { } state) return null;
            return new StudioControlViewModel(material, binding, label,
                System.Array.Empty<string>(), System.Array.Empty<double>(),
                SliderIntensity(binding, state), default);
        }
        if (binding.Kind == UnifiedControlKind.Enum)
        {
            var prop = catalog?.Sections.SelectMany(s => s.Properties)
                .FirstOrDefault(p => string.Equals(p.Name, binding.Property, StringComparison.Ordinal));
            // The control is built only when options and values are both non-empty and of equal
            // length, so an index always maps to a value, and only when the module holds a float
            // to seed from.
            if (prop?.EnumOptions is not { Count: > 0 } opts || prop.EnumValues is not { Count: > 0 } vals
                || opts.Count != vals.Count || material.ModuleFloat(binding.Property) == null)
                return null;
            return new StudioControlViewModel(material, binding, label, opts, vals,
                material.ModuleFloat(binding.Property)!.Value, default);
        }

        // Any other kind needs a readable module float, or the control is omitted.
        if (material.ModuleFloat(binding.Property) is not { } current2) return null;
        return new StudioControlViewModel(material, binding, label,
            System.Array.Empty<string>(), System.Array.Empty<double>(), current2, default);
    }
}

// Per-material texture layer: the batch metadata's current
// source, local-only replacement (lifted to a batch-wide Use in Panel mode),
// Clear (blank TEXTURE REFERENCE) and the real bitmap as a 96-px thumbnail.
public sealed partial class StudioTextureViewModel : BoundObject
{
    private readonly CustomizeMaterialViewModel _material;
    private readonly bool _isMain;

    [ObservableProperty] private Microsoft.UI.Xaml.Media.ImageSource? _thumbnail;

    private StudioTextureViewModel(CustomizeMaterialViewModel material, string property, bool isMain)
    {
        _material = material;
        Property = property;
        _isMain = isMain;
    }

    /// <summary>Null when this material's document carries no readable slot for the
    /// property (CUS-TEXM): the surface is OMITTED, never rendered as a "None" shell —
    /// mirrors ModulesByComponent's omission of absent families.</summary>
    internal static StudioTextureViewModel? TryCreate(CustomizeMaterialViewModel material, string property)
    {
        // Main when the lilToon view's main slot IS this property, whatever its name
        // ("_MainTex" on lilToon, "_MainTexture" on Poiyomi) — never a second surface
        // for the same slot. CurrentAssetPath already reads TextureOverride ?? material
        // default, so the Main branch honors lifted batch Use proposals.
        var main = material.View.MainTexture;
        // Names are compared ordinally, so the match is case-sensitive.
        if (main != null && string.Equals(property, main.Property, StringComparison.Ordinal))
            return new StudioTextureViewModel(material, property, isMain: true);
        // Non-main properties exist only when LiveTextures holds the property; a null LiveTextures
        // also omits them.
        if (material.View.LiveTextures?.ContainsKey(property) != true) return null;
        return new StudioTextureViewModel(material, property, isMain: false);
    }
    internal string Property { get; }

    /// <summary>Main: the lifted batch Use path or the material's own (toolbar override
    /// included); others: the Use proposal (TexturePropOverrides) or the
    /// material's own default carried by LiveTextures.</summary>
    public string CurrentAssetPath => _isMain
        ? _material.TextureOverride ?? _material.View.MainTexture!.CurrentPath
        : _material.TexturePropOverrides.GetValueOrDefault(Property)
          ?? _material.View.LiveTextures?.GetValueOrDefault(Property)
          ?? string.Empty;

    /// <summary>
    /// An empty path gives an empty name rather than passing it to Path.GetFileName.
    /// </summary>
    public string FileName => CurrentAssetPath.Length == 0 ? string.Empty : Path.GetFileName(CurrentAssetPath);

    public Visibility EmptyVisibility => CurrentAssetPath.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ClearVisibility => CurrentAssetPath.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>Only when an override is active — otherwise Reset = Clear.</summary>
    public Visibility ResetVisibility => HasOverride ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Main tracks the material-wide TextureOverride; other slots track their own entry in
    /// TexturePropOverrides.
    /// </summary>
    private bool HasOverride => _isMain ? _material.TextureOverride != null : _material.TexturePropOverrides.ContainsKey(Property);

    /// <summary>Drop this property's local texture override and fall back to the material's
    /// own default (the texture Reset affordance — main's local Use or the
    /// other property's Use proposal).</summary>
    internal void ResetToDefault()
    {
        _material.ClearOverride(Property);
    }

    /// <summary>Called after a texture change so the panel can refresh its
    /// per-section Overridden counts (parity with the spectrum controls).</summary>
    internal Action? OverridesChanged { get; set; }

    /// <summary>Clear this material's texture only (blank TEXTURE REFERENCE) — any
    /// fallback line is dropped so the block is drawn. The same path's multi-material Clear
    /// goes through <c>CustomizePanelViewModel.ClearMainTextureAsync</c>.</summary>
    internal void Clear() => _material.SetTextureProp(Property, string.Empty);

    /// <summary>
    /// Each path-derived property is raised, since none of them notify by themselves when the
    /// material's texture state changes.
    /// </summary>
    internal void RefreshCurrent()
    {
        OnPropertyChanged(nameof(CurrentAssetPath));
        OnPropertyChanged(nameof(FileName));
        OnPropertyChanged(nameof(EmptyVisibility));
        OnPropertyChanged(nameof(ClearVisibility));
        OnPropertyChanged(nameof(ResetVisibility));
        OverridesChanged?.Invoke();
    }

    internal async Task LoadThumbnailAsync(Func<string, Task<string?>> loadThumbnail)
    {
        // The same three-check seam protocol as the panel's other
        // awaits (no ternaries in awaits).
        try
        {
            // An empty path clears any old thumbnail before anything is loaded.
            if (CurrentAssetPath.Length == 0) { Thumbnail = null; return; }
            var file = await loadThumbnail(CurrentAssetPath);
            // A null result leaves the previous thumbnail in place, and nothing is assigned once
            // the UI has ended while the load was awaited.
            if (file != null && !this.UiEnded("materialThumbnail"))
                Thumbnail = new BitmapImage(new Uri(file));
        }
        catch (Exception ex) when (ex is IOException or System.UriFormatException)
        {
            // Fail-soft like OwnerThumbnailStrip — a broken picture is not a Studio error.
        }
    }
}
