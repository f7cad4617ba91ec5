/*
 * Holds one colour swatch's colour and derives an opaque copy, an alpha bar width and a hex string
 * from it. A change to Color raises change notifications for all three derived values, so bindings
 * to them refresh together.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// 色見本 1 つ分。色と、その表示用の派生値を持つ。
/// </summary>
public sealed partial class LollipopColorWellViewModel : BoundObject
{
    private const byte OpaqueAlpha = 255;
    /// <summary>
    /// This is the bar width at full opacity. AlphaBarWidth scales it by A / 255, so A = 128 gives
    /// 14 * 128 / 255 ≈ 7.03 and A = 0 gives 0.
    /// </summary>
    private const double AlphaBarMaxWidth = 14;

    public LollipopColorWellViewModel(LollipopColorKind kind, string label)
    {
        Kind = kind;
        Label = label;
        _color = Microsoft.UI.Colors.White;
    }

    public LollipopColorKind Kind { get; }

    /// <summary>領域の名。</summary>
    public string Label { get; }

    [ObservableProperty]
    private Windows.UI.Color _color;

    /// <summary>見本のソリッド（α を外した値）。</summary>
    public Windows.UI.Color OpaqueColor => Windows.UI.Color.FromArgb(OpaqueAlpha, Color.R, Color.G, Color.B);

    /// <summary>α バーの幅（α に比例）。</summary>
    public double AlphaBarWidth => AlphaBarMaxWidth * Color.A / OpaqueAlpha;

    public string Hex => CustomizePanelViewModel.ToHex(Color);

    partial void OnColorChanged(Windows.UI.Color value)
    {
        OnPropertyChanged(nameof(OpaqueColor));
        OnPropertyChanged(nameof(AlphaBarWidth));
        OnPropertyChanged(nameof(Hex));
    }
}
