/*
 * Holds view models for a test menu tree and for studio backdrop swatches. BackdropSwatch pairs a
 * fixed id, name and automation id with an observable color and selection flag.
 * TestMenuItemViewModel wraps one bridge menu item at a given tree depth and derives its indent,
 * icon and per-type visibilities from that item. Its observable checked, open and slider state is
 * refreshed from newer bridge items through ApplyLive, which holds back slider updates while the
 * user's last input is recent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

public sealed partial class BackdropSwatch : BoundObject
{
    public BackdropSwatch(string id, string displayName, Color color)
    {
        Id = id;
        DisplayName = displayName;
        // For an id of "blue" this gives "StudioBackgroundSwatch_blue".
        AutomationId = "StudioBackgroundSwatch_" + id;
        // Writing the backing field directly sets the color without raising a change notification
        // during construction.
        this.color = color;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public string AutomationId { get; }
    [ObservableProperty]
    private Color color;
    [ObservableProperty]
    private bool isSelected;
}

/// <summary>One row per menu entry - a view model, not the bridge DTO.</summary>
public sealed partial class TestMenuItemViewModel : BoundObject
{
    private readonly BridgeTestMenuItem _item;
    private BitmapImage? _icon;

    public TestMenuItemViewModel(BridgeTestMenuItem item, int depth, bool isExpanded)
    {
        _item = item;
        DisplayName = MenuText.Display(item.Name);
        Depth = depth;
        IsExpanded = isExpanded;
        // SyncCheckedState reads TargetValue through _item, so _item must be assigned first.
        SyncCheckedState(item.Value);
        // The slider works on a 0-100 scale, so a value of 0.25 becomes 25; a null value becomes
        // 0.
        SliderValue = item.Value.GetValueOrDefault() * 100.0;
        IsOpen = item.IsOpen;
    }

    /// <summary>The menu text as shown - see MenuText.</summary>
    public string DisplayName { get; } = string.Empty;

    /// <summary>
    /// Half of long.MinValue keeps nowMs - LastInputMs from overflowing while still leaving a huge
    /// gap, so the first ApplyLive passes the quiet check.
    /// </summary>
    public long LastInputMs { get; set; } = long.MinValue / 2;

    public string Address => _item.Address;
    public BitmapImage? Icon
    {
        get
        {
            var path = _item.IconFile;
            if (path is null)
            {
                return null;
            }

            // The image is built once and kept; IgnoreImageCache makes it load from the file
            // rather than from a shared cache. A path that Uri cannot parse throws here.
            return _icon ??= new BitmapImage
            {
                CreateOptions = Microsoft.UI.Xaml.Media.Imaging.BitmapCreateOptions.IgnoreImageCache,
                UriSource = new Uri(path)
            };
        }
    }
    public Visibility IconVisibility => _item.IconFile is null ? Visibility.Collapsed : Visibility.Visible;
    public double TargetValue => _item.TargetValue;
    public IReadOnlyList<BridgeTestMenuItem> Children => _item.Items;

    /// <summary>Nesting depth in the tree (0 = top-level) - drives the
    /// indent the Test Menu tab renders each row with.</summary>
    public int Depth { get; }
    /// <summary>
    /// Depth 2, for example, gives a 32-pixel left indent.
    /// </summary>
    public Thickness Margin => new(Depth * 16, 0, 0, 0);

    /// <summary>Whether this entry opens a submenu - drives the chevron's
    /// visibility.</summary>
    public bool IsSubMenu => _item.Type == "subMenu";
    public Visibility SubMenuVisibility => IsSubMenu ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ToggleVisibility => _item.Type == "toggle" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ButtonVisibility => _item.Type == "button" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility RadialVisibility => _item.Type == "radialPuppet" ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Opening requires a radial puppet that also has an open parameter.
    /// </summary>
    public bool CanOpen => _item.Type == "radialPuppet" && _item.OpenParameter is not null;
    public Visibility OpenVisibility => IsOpen ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// The fallback view shows only when the type is none of subMenu, toggle, button or
    /// radialPuppet.
    /// </summary>
    public Visibility UnsupportedVisibility => IsSubMenu || ToggleVisibility == Visibility.Visible
        || ButtonVisibility == Visibility.Visible || RadialVisibility == Visibility.Visible
            ? Visibility.Collapsed
            : Visibility.Visible;

    [ObservableProperty]
    public partial bool IsChecked { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ChevronGlyph))]
    public partial bool IsExpanded { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OpenVisibility))]
    public partial bool IsOpen { get; set; }
    [ObservableProperty]
    public partial double SliderValue { get; set; }
    public string ChevronGlyph => IsExpanded ? "\uE70D" : "\uE76C";

    /// <summary>Sets the checked state to the one the user asked for, right
    /// after a press, and always raises the change.</summary>
    public void ForceToggleState(bool value)
    {
        IsChecked = value;
        // The generated setter skips notification when the value is unchanged, so the change is
        // raised again here.
        OnPropertyChanged(nameof(IsChecked));
    }

    /// <summary>
    /// Checked only when the value matches the target and is non-zero: with target 1, a value of 1
    /// checks, while a value of 0 with target 0 stays unchecked.
    /// </summary>
    public void SyncCheckedState(double? value) => IsChecked = value.HasValue && value == TargetValue && value != 0;

    public void ApplyLive(BridgeTestMenuItem item, long nowMs, long quietMs)
    {
        ArgumentNullException.ThrowIfNull(item);
        SyncCheckedState(item.Value);
        IsOpen = item.IsOpen;
        // With LastInputMs 1000 and quietMs 500, a nowMs of 1400 skips the update and 1600 applies
        // it. Unlike the constructor, the scaled value is rounded to a whole number.
        if (_item.Type == "radialPuppet" && item.Value is { } value && nowMs - LastInputMs > quietMs)
            SliderValue = Math.Round(value * 100.0);
    }
}
