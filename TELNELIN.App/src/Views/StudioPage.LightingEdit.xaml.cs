/*
 * Runs the Studio page's lighting editor flyout, the lighting preset library actions, the PostFX
 * toggle, popup theming and size-driven layout. Slider and button handlers pass values straight to
 * the view model Vm. Library actions hide their flyout, await a naming or confirm dialog from
 * LightingPresetDialogs, and return early without touching Vm if the dialog gives null. Async work
 * starts from the synchronous event handlers through FireAndForget with a label. The layout
 * handlers recompute widths and margins from the new size on every resize.
 */
using System;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.Core;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Detection;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.System;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    // === LIGHTING EDIT FLYOUT ===
    void OnLightingEditClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        => LightingColorPicker.CommitPendingHex();

    /// <summary>
    /// Closing fires before Closed, so the picker's pending hex is committed before
    /// Vm.CommitBackdrop runs.
    /// </summary>
    void OnLightingEditClosed(object sender, object e)
        => Vm.CommitBackdrop();

    // One shared handler for every lighting slider — the Tag names the field.
    void OnLightingSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        var value = e.NewValue;
        // A sender that is not a Slider, or a Tag not listed here, matches no case and is ignored.
        switch ((sender as Slider)?.Tag as string)
        {
            case "KeyYaw": Vm.LightKeyYaw = value; break;
            case "KeyPitch": Vm.LightKeyPitch = value; break;
            case "KeyIntensity": Vm.LightKeyIntensity = value; break;
            case "AmbientIntensity": Vm.LightAmbientIntensity = value; break;
            case "WorldLights": Vm.LightWorldLights = value; break;
            case "Bloom": Vm.LightBloom = value; break;
            case "BloomThreshold": Vm.LightBloomThreshold = value; break;
        }
    }

    void OnLightingSaveClick(object sender, RoutedEventArgs e)
        => Vm.SaveLightingPreset();

    void OnLightingRevertClick(object sender, RoutedEventArgs e)
    {
        Vm.RevertLightingPreset();
        // Background stays the color target only while the background row is still visible after
        // the revert; otherwise the picker falls back to Key rather than editing a hidden target.
        SetLightingColorTarget(_lightingColorTarget == LightingColorTarget.Background
                               && Vm.LightBackgroundVisibility != Visibility.Visible
            ? LightingColorTarget.Key
            : _lightingColorTarget);
    }

    void OnLightingSaveAsClick(object sender, RoutedEventArgs e)
        => SaveLightingAsAsync().FireAndForget("lighting preset save as");

    async Task SaveLightingAsAsync()
    {
        // Close the editor first — the naming dialog must not sit on top of it.
        LightingEditFlyout.Hide();

        // The suggested name comes from the current preset name passed through the copy-name
        // format string.
        var name = await LightingPresetDialogs.AskNameAsync(
            XamlRoot,
            _strings,
            _strings["Studio_LightingSaveAsTitle"],
            _strings.Format("Studio_LightingCopyNameFormat", Vm.LightingPresetName));
        // Vm is left unchanged when the dialog returns null.
        if (name is null) return;                    // cancelled

        Vm.SaveLightingPresetAs(name);
    }

    // === LIGHTING PRESET LIBRARY ===
    // These act on the LIBRARY, not the live edit — the flyout has to close
    // before the confirm dialog can give the Studio page focus.

    void OnLightingDuplicateClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the preset id; a sender without a Guid Tag does nothing.
        if (sender is FrameworkElement { Tag: Guid id })
            DuplicateLightingAsync(id).FireAndForget("lighting preset duplicate");
    }

    async Task DuplicateLightingAsync(Guid id)
    {
        LightingPresetFlyout.Hide();

        var name = await LightingPresetDialogs.AskNameAsync(
            XamlRoot,
            _strings,
            _strings["Studio_LightingDuplicateTitle"],
            _strings.Format("Studio_LightingCopyNameFormat", Vm.LightingPresetDisplayName(id)));
        if (name is null) return;                    // cancelled

        Vm.DuplicateLightingPreset(id, name);
    }

    void OnLightingRenameClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: Guid id })
            RenameLightingAsync(id).FireAndForget("lighting preset rename");
    }

    async Task RenameLightingAsync(Guid id)
    {
        LightingPresetFlyout.Hide();

        // Rename pre-fills the current display name as-is, while duplicate pre-fills the copy-name
        // format.
        var name = await LightingPresetDialogs.AskNameAsync(
            XamlRoot, _strings, _strings["Studio_LightingRenameTitle"],
            Vm.LightingPresetDisplayName(id));
        if (name is null) return;                    // cancelled

        Vm.RenameLightingPreset(id, name);
    }

    void OnLightingDeleteClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: Guid id })
            DeleteLightingAsync(id).FireAndForget("lighting preset delete");
    }

    async Task DeleteLightingAsync(Guid id)
    {
        LightingPresetFlyout.Hide();

        // The preset is deleted only when the confirm dialog returns true.
        if (await LightingPresetDialogs.ConfirmDeleteAsync(XamlRoot, _strings,
                Vm.LightingPresetDisplayName(id)))
            Vm.DeleteLightingPreset(id);
    }

    void OnPostFxToggled(object sender, RoutedEventArgs e)
    {
        // ON = normal PostFX. OFF = quick A/B path.
        bool quickOff = PostFxToggle.IsChecked != true;
        // IsChecked of null counts as off, the same as false.
        Vm.SetPostFxQuickOff(quickOff);

        // Persist the last manual choice locally; frontend-only.
        InterfaceStore.Save(InterfaceStore.Load() with { ViewportPostFxOff = quickOff });
    }

    void ApplyPopupThemes()
    {
        // Each tour tip gets the effective theme set on it directly.
        foreach (var tip in AllTourTips)
            tip.RequestedTheme = ThemeSettings.EffectiveElementTheme;
    }

    // === WARDROBE GRID ===
    // The column count is the only bit the view chooses: integer columns,
    // each item stretched to share the available width.
    void OnWardrobeGridSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is GridView grid
            && grid.ItemsPanelRoot is ItemsWrapGrid panel)
        {
            var inner = e.NewSize.Width - grid.Padding.Left - grid.Padding.Right;
            // Padding wider than the grid leaves no usable width, which would give zero or
            // negative item widths.
            if (inner <= 0) return;
            // Columns aim at about 154px each. Example: inner width 640 gives 640/154 ≈ 4.16,
            // rounded to 4 columns of 160px. Math.Max keeps one column when inner is under 77 and
            // rounds to 0, which avoids dividing by zero.
            int cols = Math.Max(1, (int)Math.Round(inner / 154));
            panel.ItemWidth = inner / cols;
        }
    }

    /// <summary>
    /// Pushes the rail card below the history dock by the dock's current height plus a 6px gap.
    /// </summary>
    void OnHistoryDockSizeChanged(object sender, SizeChangedEventArgs e)
        => RailCard.Margin = new(0, e.NewSize.Height + 6, 0, 0);

    void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // 480px at compact widths, growing to 560px on wider windows.
        double panelWidth = e.NewSize.Width < 1100 ? 480 : 560;
        // Example: a window 1000px wide gives a 480px panel; at 1280px it gives 560px.
        PanelColumn.Width = new GridLength(panelWidth);

        // Right margin mirrors panel width so viewport/overlay stay clear of the dock.
        var dockGap = new Thickness(0, 0, panelWidth + 24, 0);
        // With a 560px panel this is a 584px right margin.
        Viewport.Margin = dockGap;
        StartOverlay.Margin = dockGap;
        // Dock-aligned chrome uses a 12px gap instead of 24. The toolbar and the modal readout are
        // also stacked 48px and 96px from the top.
        CameraDock.Margin = new(0, 0, panelWidth + 12, 0);
        StageHeader.Margin = new(0, 0, panelWidth + 12, 0);
        TransformToolbar.Margin = new(0, 48, panelWidth + 12, 0);
        TransformModalReadout.Margin = new(0, 96, panelWidth + 12, 0);
    }
}
