using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.News;
using TELNELIN.Licensing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.UI;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One row of “すべて表示 / Show all”. The visible control follows the row's control kind
/// (toggle, color, range, enum, float, vector, texture).
/// Edits push through the material live.
/// </summary>
public sealed partial class AdvancedRowViewModel : BoundObject
{
    private readonly CustomizeMaterialViewModel _material;
    private readonly AdvancedTreeRow _row;
    private bool _suppress;
    private readonly DispatcherQueue _dispatcher = DispatcherQueue.GetForCurrentThread();

    /// <summary>Last enum index actually applied to the model (filtered), so a filtered-out
    /// selection can be rolled back instead of keeping the UI and the shader out of sync.</summary>
    private int _appliedEnumIndex = -1;

    internal AdvancedRowViewModel(CustomizeMaterialViewModel material, AdvancedTreeRow row)
    {
        _material = material;
        _row = row;
        Label = AdvancedSectionViewModel.Localized(row.LabelEn, row.LabelJa);
        // Seeding assigns every observable field, and each change handler would otherwise push the
        // seeded value straight back to the material as a committed edit.
        _suppress = true;
        Seed();
        _suppress = false;
        // Only a genuine enum row is rollback-able; float/vector/color don't use the combo.
        _appliedEnumIndex = row.Control == "enum" ? SelectedEnumIndex : -1;
        if (row.Control == "texture")
        {
            _ = LoadThumbnailAsync();
        }
    }

    public string Name => _row.Property.Name;
    public string Label { get; }
    public double Min => _row.Min ?? 0;
    public double Max => _row.Max ?? 1;
    /// <summary>
    /// One two-hundredth of the range, rounded to 0.01 and never below 0.01; for Min 0 and Max 1
    /// that gives 0.01, and for 0..100 it gives 0.5.
    /// </summary>
    public double Step => Math.Max(0.01, Math.Round((Max - Min) / 200, 2));
    public IReadOnlyList<string> EnumOptions => _row.EnumOptions ?? System.Array.Empty<string>();

    public Visibility ToggleVisibility => Is("toggle");
    public Visibility ColorVisibility => Is("color");
    public Visibility RangeVisibility => Is("range");
    public Visibility EnumVisibility => Is("enum");
    public Visibility FloatVisibility => Is("float");
    public Visibility VectorVisibility => Is("vector");
    public Visibility TextureVisibility => Is("texture");

    private Visibility Is(string kind) => _row.Control == kind ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] private bool _isOn;
    [ObservableProperty] private double _value;
    [ObservableProperty] private Color _color;
    public Color OpaqueColor => Color.FromArgb(255, Color.R, Color.G, Color.B);
    /// <summary>
    /// Alpha scaled onto a 14-unit bar: A 255 gives 14, A 128 gives about 7.03.
    /// </summary>
    public double AlphaBarWidth => 14 * Color.A / 255.0;

    /// <summary>Index of the selected enum value (union order; filtering only restricts the pickable subset).</summary>
    [ObservableProperty] private int _selectedEnumIndex;

    [ObservableProperty] private double _vectorX;
    [ObservableProperty] private double _vectorY;
    [ObservableProperty] private double _vectorZ;
    [ObservableProperty] private double _vectorW;

    [ObservableProperty] private double _tilingX;
    [ObservableProperty] private double _tilingY;
    [ObservableProperty] private double _offsetX;
    [ObservableProperty] private double _offsetY;

    [ObservableProperty] private string _textureFileName = string.Empty;
    [ObservableProperty] private ImageSource? _thumbnail;

    /// <summary>Texture path the inspector is currently mapped with: the material's own
    /// override first, then a per-property override (custom main-less texture rows).</summary>
    internal string CurrentTexturePath
        => string.Equals(Name, _material.View.MainTexture?.Property, StringComparison.Ordinal)
            ? _material.TextureOverride ?? _row.Property.TexturePath ?? ""
            : _material.TexturePropOverrides.GetValueOrDefault(Name) ?? _row.Property.TexturePath ?? "";

    public Visibility TextureEmptyVisibility
        => CurrentTexturePath.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TextureClearVisibility
        => CurrentTexturePath.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>True while this property carries a 効果別 (v4) override.</summary>
    public bool HasOverride => _material.HasOverrideFor(Name);

    /// <summary>Wired by the panel: refreshes the shared 効果別 summary/reset header.</summary>
    internal Action? OverridesChanged { get; set; }

    /// <summary>Re-asserts the enum selection last applied to the model for this row, so a
    /// selection clamped away while async texture work settled is restored.</summary>
    public void ReapplyEnumSelection()
    {
        if (_appliedEnumIndex < 0) return;
        // Re-select the SAME index so OnSelectedEnumIndexChanged fires and re-reads the
        // filtered value.
        _suppress = true;
        // Assigning -1 first forces a real change, so setting the same index again still raises
        // OnSelectedEnumIndexChanged; _suppress keeps that handler from pushing a write, it only
        // records _appliedEnumIndex.
        SelectedEnumIndex = -1;
        SelectedEnumIndex = _appliedEnumIndex;
        _suppress = false;
    }

    /// <summary>Live drag path (panel throttles it; changes don't spam the undo history).</summary>
    public void SetSliderValue(double value, bool commit)
    {
        // Equal live values are dropped so a throttled drag that lands on the same number adds no
        // write; _suppress is set around the assignment so OnValueChanged does not push a second,
        // committing write for a range row.
        if (_suppress || _row.Control != "range" || (!commit && value.Equals(Value))) return;
        _suppress = true;
        Value = value;
        _suppress = false;
        Push(() => _material.SetModuleFloat(Name, value, commit));
    }

    /// <summary>Live picker path (final edit commits the undo entry).</summary>
    public void ApplyColor(Color color, bool commit)
    {
        if (_suppress || _row.Control != "color") return;
        _suppress = true;
        Color = color;
        _suppress = false;
        Push(() => _material.SetModuleColor(Name, color, commit));
    }

    private void PushVector()
    {
        double[] v = { VectorX, VectorY, VectorZ, VectorW };
        // All four components are sent together, and only when each is finite, so a half-typed or
        // NaN entry in one box never reaches the material.
        if (!_suppress && _row.Control == "vector" && Array.TrueForAll(v, double.IsFinite))
            Push(() => _material.SetVectorOverride(Name, v, true));
    }

    private void PushTiling()
    {
        double[] v = { TilingX, TilingY, OffsetX, OffsetY };
        if (!_suppress && _row.Control == "texture" && Array.TrueForAll(v, double.IsFinite))
            Push(() => _material.SetTextureTiling(Name, v, true));
    }

    public void ClearTexture()
    {
        if (_row.Control != "texture") return;
        Push(() => _material.SetTextureProp(Name, string.Empty));
        RefreshTexture();
    }

    /// <summary>Re-resolve the displayed path and the thumbnail after the material mutated it.</summary>
    internal void RefreshTexture()
    {
        if (_row.Control != "texture") return;
        string path = CurrentTexturePath;
        TextureFileName = path.Length == 0 ? string.Empty : Path.GetFileName(path);
        OnPropertyChanged(nameof(TextureEmptyVisibility));
        OnPropertyChanged(nameof(TextureClearVisibility));
        OnPropertyChanged(nameof(HasOverride));
        OverridesChanged?.Invoke();
        _ = LoadThumbnailAsync();
    }

    private async Task LoadThumbnailAsync()
    {
        try
        {
            string path = CurrentTexturePath;
            if (path.Length == 0) { Thumbnail = null; return; }
            string? src = await _material.GetThumbnailAsync(path);
            // The UI may have closed while the thumbnail was awaited; the bitmap is only built if
            // it is still up.
            if (src is not null && !UiEnded("materialRowThumbnail"))
                Thumbnail = new BitmapImage(new Uri(src));
        }
        catch (Exception ex) when (ex is IOException or UriFormatException) { /* no thumbnail */ }
    }

    public void ResetOverride()
    {
        // The override is cleared before reseeding so Seed reads the shader's base values rather
        // than the removed override.
        _material.ClearOverride(Name);
        _suppress = true;
        Seed();
        _suppress = false;
        OnPropertyChanged(nameof(HasOverride));
        OverridesChanged?.Invoke();
        // Also raises HasOverride and OverridesChanged again, and for non-texture rows returns
        // immediately.
        RefreshTexture();
    }

    internal bool MatchesQuery(string query)
        => Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)
           || Label.Contains(query, StringComparison.CurrentCultureIgnoreCase);

    private void Push(Action write)
    {
        // HasOverride and the shared header are refreshed after every write because any write may
        // create an override.
        write();
        OnPropertyChanged(nameof(HasOverride));
        OverridesChanged?.Invoke();
    }

    private void Seed()
    {
        BridgeShaderProperty p = _row.Property;
        // Material override first, then the shader's value, then 0; the same number seeds the
        // toggle (on at 0.5 or above), the slider and the nearest enum entry.
        double v = _material.ModuleFloat(Name) ?? p.Value ?? 0;
        IsOn = v >= 0.5;
        Value = v;
        Color = CustomizePanelViewModel.ParseHex(_material.ModuleColorHex(Name) ?? p.ColorHex ?? "#FFFFFF");
        SelectedEnumIndex = NearestEnumIndex(v);
        // Source vectors of any length other than 4 fall back to zeros, and tiling falls back to
        // scale 1,1 with offset 0,0, so the tuple deconstruction always has four elements.
        double[] vec = _material.VectorOverrides.GetValueOrDefault(Name)
                       ?? (p.ValueVector is { Count: 4 } sv ? new[] { sv[0], sv[1], sv[2], sv[3] }
                                                            : new[] { 0.0, 0.0, 0.0, 0.0 });
        (VectorX, VectorY, VectorZ, VectorW) = (vec[0], vec[1], vec[2], vec[3]);
        double[] t = _material.TextureTilingOverrides.GetValueOrDefault(Name)
                     ?? (p.TilingOffset is { Count: 4 } to ? new[] { to[0], to[1], to[2], to[3] }
                                                           : new[] { 1.0, 1.0, 0.0, 0.0 });
        (TilingX, TilingY, OffsetX, OffsetY) = (t[0], t[1], t[2], t[3]);
        string path = CurrentTexturePath;
        TextureFileName = path.Length == 0 ? string.Empty : Path.GetFileName(path);
    }

    private int NearestEnumIndex(double value)
    {
        IReadOnlyList<double>? values = _row.EnumValues;
        if (values is null || values.Count == 0) return -1;
        // Ties keep the earlier index because only a strictly closer value replaces best; an
        // absent or empty value list yields -1, meaning no selection.
        int best = 0;
        for (int i = 1; i < values.Count; i++)
            if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value)) best = i;
        return best;
    }

    partial void OnIsOnChanged(bool value)
    {
        // The toggle writes exact 1 or 0 even though any seeded value of 0.5 or more reads as on.
        if (!_suppress && _row.Control == "toggle")
            Push(() => _material.SetModuleFloat(Name, value ? 1 : 0, true));
    }

    partial void OnValueChanged(double value)
    {
        // Only free float rows commit here; range rows write through SetSliderValue, which
        // suppresses this handler.
        if (!_suppress && _row.Control == "float" && double.IsFinite(value))
            Push(() => _material.SetModuleFloat(Name, value, true));
    }

    partial void OnColorChanged(Color value)
    {
        // Derived swatch properties are refreshed even during seeding, since they carry no write
        // to the material.
        OnPropertyChanged(nameof(OpaqueColor));
        OnPropertyChanged(nameof(AlphaBarWidth));
    }

    partial void OnSelectedEnumIndexChanged(int value)
    {
        if (_row.Control != "enum" || _row.EnumValues is not { } values) return;
        if (value >= 0 && value < values.Count)
        {
            // Recorded even while suppressed, so seeding and ReapplyEnumSelection keep the
            // rollback target in step with the model.
            _appliedEnumIndex = value;
            if (!_suppress) Push(() => _material.SetModuleFloat(Name, values[value], true));
        }
        else if (!_suppress && _appliedEnumIndex >= 0)
        {
            // The model filtered this selection out.
            // Roll the ComboBox back to the value actually applied.
            _dispatcher.TryEnqueue(() =>
            {
                if (SelectedEnumIndex < 0 && _appliedEnumIndex >= 0)
                {
                    _suppress = true;
                    SelectedEnumIndex = _appliedEnumIndex;
                    _suppress = false;
                }
            });
        }
    }

    partial void OnVectorXChanged(double value) => PushVector();
    partial void OnVectorYChanged(double value) => PushVector();
    partial void OnVectorZChanged(double value) => PushVector();
    partial void OnVectorWChanged(double value) => PushVector();

    partial void OnTilingXChanged(double value) => PushTiling();
    partial void OnTilingYChanged(double value) => PushTiling();
    partial void OnOffsetXChanged(double value) => PushTiling();
    partial void OnOffsetYChanged(double value) => PushTiling();
}

/// <summary>One article of the 最新情報 / News modal list.</summary>
public sealed partial class NewsCardItem : BoundObject
{
    public NewsCardItem(NewsPost post, string kindText, string dateText, bool isNew, UIElement body)
    {
        Post = post;
        // Built from the post id, so two cards with the same id share one automation id.
        AutomationId = "NewsCard_" + post.Id;
        KindText = kindText;
        DateText = dateText;
        NewVisibility = isNew ? Visibility.Visible : Visibility.Collapsed;
        Body = body;
    }

    internal NewsPost Post { get; }

    /// <summary>Per-card UIA id ("NewsCard_&lt;id&gt;") — ItemsRepeater does not propagate an
    /// outer x:Name as a UIA Name, so the header-block regression pin finds cards this way.</summary>
    public string AutomationId { get; }
    public string Title => Post.Title;
    public string Summary => Post.Summary;
    public string KindText { get; }
    public string DateText { get; }

    /// <summary>Loaded async; collapses when absent.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CoverVisibility))]
    private ImageSource? _cover;
    public string CoverAlt => Post.CoverAlt ?? "";
    public Visibility CoverVisibility => Cover is null ? Visibility.Collapsed : Visibility.Visible;
    public Visibility NewVisibility { get; }

    /// <summary>The rendered post body.</summary>
    public UIElement Body { get; }
}
