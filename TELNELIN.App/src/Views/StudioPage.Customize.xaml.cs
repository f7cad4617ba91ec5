using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using Microsoft.Extensions.DependencyInjection;

namespace TELNELIN.App.Views;

/// <summary>
/// Studio — one window. Left: avatar search + the root rig (Version/Height/Weight).
/// Center: the Hierarchy (equipped groups → swappable pieces → component Abilities, with an
/// Actions row beneath) and the Inspector over it. Right: the wardrobe (search + equipped/installed
/// lists). The viewport overlays the whole page and stays interactive beside the Inspector flyout.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost, IComponentConnector
{
    /// <summary>
    /// The "Customizing needs Unity too" pause, asking for the Unity license before customizing goes on.
    /// Returns <c>null</c> when no dialog could open, else <c>true</c> to continue and <c>false</c> to abort.
    /// </summary>
    private async Task<bool?> ShowUnitySignInAsync(bool afterFailure, string reason)
    {
        // In-app dialog, and Unity sign-in stays with the Hub — never a browser.
        if (XamlRoot is null)
        {
            // Without a XamlRoot no ContentDialog can be attached. Callers get null, not a false
            // abort.
            return null;
        }

        var journal = App.Services.GetRequiredService<ISessionJournal>();
        var probe = App.Services.GetRequiredService<IUnityLicenseProbe>();
        // A failure after Unity declined carries its own message; the nudge copy still names the license.
        var when = afterFailure ? "afterFailure" : "coldStart";
        // The licensing-client wording only applies after a failure. On a cold start the reason is
        // ignored.
        var licensingClient = afterFailure && reason == "licensingClient";
        // Shown only after a refusal: an honest "probably not yet", never a confident failure.
        var notFound = new TextBlock { Text = _strings["CreateProject_HubLicenseNotFound"], TextWrapping = TextWrapping.Wrap, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(new TextBlock
        {
            Text = _strings[licensingClient ? "Bridge_ErrorUnityLicensingClient" : afterFailure ? "Bridge_ErrorUnityLicenseNeeded" : "CreateProject_HubLicenseMessage"],
            TextWrapping = TextWrapping.Wrap,
        });
        body.Children.Add(notFound);
        var dialog = new ContentDialog
        {
            Tag = "StudioUnityLicense",
            Title = _strings[licensingClient ? "Studio_UnityLicensingClientDialogTitle" : "Studio_UnityLicenseDialogTitle"],
            Content = body,
            PrimaryButtonText = _strings["Studio_UnityLicenseOpenHubButton"],
            SecondaryButtonText = _strings["Studio_UnityLicenseContinueButton"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Secondary,
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
        };
        // This handler is attached before the dialog is shown, so the first click is never missed.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            // The dialog stays open while the Hub handles the sign-in.
            args.Cancel = true;
            OpenUnityHub();
        };
        var warned = false;
        dialog.SecondaryButtonClick += (_, args) =>
        {
            // HasLicense is read on every click, not once, so a sign-in finished in the Hub while
            // the dialog stays open is picked up here.
            if (warned || probe.HasLicense() != false)
            {
                return;
            }

            // The first "Continue" click is held back only when the probe reports a definite
            // false. A null (unknown) or true result lets the click close the dialog straight
            // away. After one warning, a second click always goes through.
            args.Cancel = true; // the button would otherwise read as final; it warns once
            warned = true;
            notFound.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            journal.Record(JournalEventKind.Navigation, "StudioLicenseNotFoundYet", new Dictionary<string, string> { ["when"] = when });
        };
        journal.Record(
            JournalEventKind.Navigation,
            "StudioLicensePauseShown",
            licensingClient ? new Dictionary<string, string> { ["when"] = when, ["reason"] = "licensingClient" } : new Dictionary<string, string> { ["when"] = when });
        // A null result means the gate would not show the dialog. It is journalled as "refused",
        // so it stays separate from a user's cancel.
        var result = await DialogGate.TryShowAsync(dialog);
        // Records the answer too, so cancels and refusals are visible next to the continues.
        journal.Record(JournalEventKind.Navigation, "StudioLicensePauseAnswered", new Dictionary<string, string>
        {
            ["when"] = when,
            ["answer"] = result is { } answered ? answered == ContentDialogResult.Secondary ? "continue" : "cancel" : "refused",
        });
        // The primary button always cancels its own close, so a finished dialog only ends as
        // Secondary (continue) or as Close/None (abort). A null from the gate means the dialog
        // never showed, and it maps to the null return.
        return result is null ? null : result == ContentDialogResult.Secondary;
    }

    /// <summary>Hands off to Unity Hub for the sign-in it would have to do anyway.</summary>
    private static void OpenUnityHub()
    {
        try
        {
            var hub = App.Services.GetRequiredService<IUnityHubLocator>().Locate();
            // No Hub found is a silent no-op. The dialog text stays the only guidance.
            if (hub is not null)
            {
                ShellLauncher.TryStart(new ProcessStartInfo(hub) { UseShellExecute = true });
            }
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            // Fire-and-forget convenience; the dialog already tells the user where to go.
        }
    }

    /// <summary>The shared in-app confirm dialog — yes/no, destructive actions default to "No".</summary>
    private async Task<bool> ConfirmAsync(string title, string body, string primaryText, string? closeText = null)
    {
        // The default is the Close button, so pressing Enter on a destructive prompt does not
        // confirm it.
        var dialog = new ContentDialog
        {
            Tag = "StudioConfirm",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = title,
            PrimaryButtonText = primaryText,
            CloseButtonText = closeText ?? _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
        };
        // A dialog the gate refuses to show yields a non-Primary result, so it counts as "no" and
        // the action does not run.
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary;
    }

    // Eye: show or hide the piece at rest (presentation only).
    private void OnPartEyeClicked(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton { DataContext: CustomizePartViewModel part } toggle)
        {
            part.RestVisible = toggle.IsChecked == true;
        }
    }

    // Wrench: opens the piece's toggle in the ability editor.
    private void OnPartToggleInGameClicked(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: CustomizePartViewModel part })
        {
            ShowPieceToggleEditorAsync(part).FireAndForget("piece toggle editor");
        }
    }

    private async Task ShowPieceToggleEditorAsync(CustomizePartViewModel part)
    {
        // A null seed means the piece has no toggle to edit, and no dialog opens.
        var seed = Vm.Customize.PieceToggleSeed(part);
        if (seed is null)
        {
            return;
        }

        // Captured before the dialog: a change inside it re-lists the hierarchy (new view models,
        // collapsed groups) and with it the row this editor was opened from.
        var before = Vm.Customize.PieceEditorRevisions();
        // The editor is awaited to the end before the follow-up runs, so
        // AfterPieceToggleEditorAsync sees every change made inside it.
        await ShowAbilityEditorAsync(seed, true);
        // It is handed the revisions from before the dialog, since the row and part view models
        // may have been replaced in the meantime.
        await Vm.Customize.AfterPieceToggleEditorAsync(before);
    }

    /// <summary>The Customize switch is the setting's editor — the change persists, not just
    /// applies for one page's lifetime. Only a genuine flip is written back.</summary>
    private void OnAutoAdjustShapesToggled(object sender, RoutedEventArgs e)
    {
        var on = AutoAdjustShapesCheck.IsChecked == true;
        // The check makes a programmatic IsChecked change that already matches the view model a
        // no-op, with no extra save.
        if (Vm.Customize.AutoAdjustShapes != on)
        {
            Vm.Customize.AutoAdjustShapes = on;
            // The stored settings are reloaded and only one field is replaced, so the other
            // interface preferences are kept as they are on disk.
            InterfaceStore.Save(InterfaceStore.Load() with { AutoAdjustBlendshapes = on });
        }
    }

    private void OnColorFlyoutOpening(object sender, object e)
    {
        if (sender is Flyout flyout && flyout.Content is WheelColorPicker wheel)
        {
            // Custom rows use the picker element Tag; accent colors still bind the picker DataContext.
            switch (wheel.Tag ?? wheel.DataContext)
            {
                case AdvancedRowViewModel advanced:
                    wheel.Seed(advanced.Color);
                    break;
                case StudioControlViewModel accent:
                    wheel.Seed(accent.Color);
                    break;
            }
        }
    }

    /// <summary>
    /// Closing the colour flyout is the commit point for every colour change made inside it.
    /// </summary>
    private void OnColorFlyoutClosed(object sender, object e) => Vm.Customize.Commit();

    /// <summary>Commits any half-typed hex in the picker before the flyout closes.</summary>
    private void OnColorFlyoutClosing(Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase sender,
                                      Microsoft.UI.Xaml.Controls.Primitives.FlyoutBaseClosingEventArgs e)
    {
        if (sender is not Flyout flyout || flyout.Content is not WheelColorPicker wheel)
        {
            return;
        }

        // Runs on Closing, before Closed commits, so a typed but unconfirmed hex is part of that
        // commit.
        wheel.CommitPendingHex();
    }

    private void OnHueSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: StudioModuleViewModel module } &&
            module.HueMaterial is not null &&
            Vm.Customize.Studio?.Material is { } material)
        {
            // While dragging, the hue is applied without a live commit. The single commit happens
            // on pointer release, which keeps history to one step per drag.
            material.SetHue(e.NewValue, commit: false);
            // Refreshes the module's override markers, which the hue change alone does not raise.
            module.NotifyOverridesChanged();
        }
    }

    private void OnStudioHueResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: StudioModuleViewModel module } &&
            module.HueMaterial is { } material)
        {
            material.ResetHue();
            module.NotifyOverridesChanged();
        }
    }

    private void OnHueSliderReleased(object sender, PointerRoutedEventArgs e) => Vm.Customize.Commit();

    private void OnBlendshapeSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // The slider carries the shape in Tag; the DataContext is the fallback.
        if (sender is FrameworkElement element &&
            (element.Tag as CustomizeBlendshapeViewModel ?? element.DataContext as CustomizeBlendshapeViewModel) is { } shape)
        {
            // Drag updates are uncommitted. CommitBlendshapes on release records the whole drag as
            // one change.
            shape.SetWeight(e.NewValue, commit: false);
        }
    }

    private void OnBlendshapeSliderReleased(object sender, PointerRoutedEventArgs e) =>
        Vm.Customize.CommitBlendshapes();

    /// <summary>ItemsRepeater's element-clearing hook: sliders and colour pickers hold their view model
    /// in <c>Tag</c>, so a recycled row drops those references before it is reused.</summary>
    private void OnRecycledRowClearing(ItemsRepeater sender, ItemsRepeaterElementClearingEventArgs args)
    {
        if (args.Element is not Grid row)
        {
            return;
        }

        foreach (var child in row.Children)
        {
            switch (child)
            {
                case Slider slider:
                    // Clearing Tag makes the next use fall back to the DataContext until the row
                    // is given its new Tag.
                    slider.Tag = null;
                    break;
                case Microsoft.UI.Xaml.Controls.DropDownButton { Flyout: Flyout { Content: WheelColorPicker wheel } }:
                    wheel.Tag = null;
                    break;
            }
        }
    }

    /// <summary>Restore-remembered-value on one row; the shape comes from Tag, else the DataContext.</summary>
    private void OnBlendshapeResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element &&
            (element.Tag as CustomizeBlendshapeViewModel ?? element.DataContext as CustomizeBlendshapeViewModel) is { } shape)
        {
            shape.Reset();
        }
    }

    private async void OnMakeHueRadialClicked(object sender, RoutedEventArgs e)
    {
        if (Vm.Customize.Studio?.Material is { } material)
        {
            await Vm.Customize.MakeHueRadialAsync(material);
        }
    }

    private void OnCustomizeResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: CustomizeMaterialViewModel material })
        {
            material.Reset();
        }
    }

    private void OnRemoveMaterialSwapClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: CustomizeMaterialViewModel material })
        {
            Vm.Customize.RemoveMaterialSwap(material);
        }
    }

    /// <summary>Launch-time hook from <c>MainWindow</c>: carry the saved frame-rate preference
    /// onto the view model.</summary>
    public void ApplyViewportFrameRate(string preference) => Vm.SetFrameRatePreference(preference);

    /// <summary>
    /// Created on first use and then reused for every load and save on this page.
    /// </summary>
    private InterfaceSettingsStore InterfaceStore =>
        _interfaceStore ??= new InterfaceSettingsStore(App.Services.GetRequiredService<AppPaths>());

    private void OnOpenMaterialStudioClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: CustomizeMaterialViewModel chip })
        {
            Vm.Customize.OpenStudio(chip, InterfaceStore.Load().MaterialEditorAdvanced);
        }
    }

    private void OnCloseMaterialStudioClicked(object sender, RoutedEventArgs e) => Vm.Customize.CloseStudio();

    // A failure must reach Customize.StatusText rather than escape the async handler.
    private async void OnReplaceMaterialClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is FrameworkElement { DataContext: CustomizeMaterialViewModel material })
            {
                await MaterialReplaceDialog.ShowAsync(XamlRoot, _strings, Vm.Customize, material);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from the dialog itself, is shown as status text.
            Vm.Customize.StatusText = Vm.Customize.DescribeError(ex);
        }
    }

    /// <summary>Brings a freshly picked chip or group into view once layout has caught up with the
    /// rebuilt hierarchy.</summary>
    private void BringPickedIntoView(object target)
    {
        // Low priority lets the rebuilt hierarchy finish its pending work before the container is
        // looked up.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // A forced layout pass makes sure newly created containers exist and have a height.
            PanelScroll.UpdateLayout();
            // Under a collapsed group the row stays virtualized out — bringing the group into
            // view is all that can be done, and the mark will find it when it's expanded.
            if (PickedContainer(target) is { ActualHeight: > 0 } container)
            {
                container.StartBringIntoView(new BringIntoViewOptions
                {
                    AnimationDesired = true,
                    // A Part's group head pins flush to the top; other rows keep some room above.
                    VerticalAlignmentRatio = target is CustomizePartGroupViewModel ? 0 : 0.3,
                });
            }
        });
    }

    /// <summary>
    /// The row that realizes <paramref name="target"/> inside a material group's container: the
    /// first list under the container holds the group's material rows. Null when the group or the
    /// row isn't realized.
    /// </summary>
    private static FrameworkElement? MaterialRowIn(DependencyObject? groupContainer, object target)
    {
        if (groupContainer is null)
        {
            return null;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(groupContainer); i++)
        {
            var child = VisualTreeHelper.GetChild(groupContainer, i);
            if ((child is ItemsControl list ? list.ContainerFromItem(target) as FrameworkElement : MaterialRowIn(child, target)) is { } row)
            {
                return row;
            }
        }

        return null;
    }

    /// <summary>The XAML-side element that realizes the target, or null when it isn't realized.</summary>
    private FrameworkElement? PickedContainer(object target)
    {
        switch (target)
        {
            case CustomizePartGroupViewModel group:
                return EquippedGroupList.ContainerFromItem(group) as FrameworkElement;

            case CustomizePartViewModel part:
                if (EquippedPartList.ContainerFromItem(part) is FrameworkElement directContainer)
                {
                    return directContainer;
                }

                // A part that is not a top-level row is looked for inside its owning group's
                // nested list. That only works when the group container itself is realized.
                if (Vm.Customize.OutfitPartGroups.FirstOrDefault(groupViewModel => groupViewModel.Parts.Contains(part)) is { } owning &&
                    EquippedGroupList.ContainerFromItem(owning) is FrameworkElement groupContainer &&
                    TELNELIN.App.Controls.VisualTree.FindNamedDescendant(groupContainer, "EquippedGroupPartList") is ItemsControl nested)
                {
                    return nested.ContainerFromItem(part) as FrameworkElement;
                }

                return null;

            case CustomizeMaterialViewModel material:
                if (Vm.Customize.MaterialGroups.FirstOrDefault(candidate => candidate.Slots.Contains(material)) is { } materialGroup)
                {
                    // A null container from an unrealized group is passed on, and MaterialRowIn is
                    // left to handle it.
                    return MaterialRowIn(MaterialGroupList.ContainerFromItem(materialGroup), target);
                }

                if (Vm.Customize.OutfitMaterialGroups.FirstOrDefault(outfit => outfit.Groups.Any(candidate => candidate.Slots.Contains(material))) is { } outfitGroup &&
                    StyleOutfitSectionList.ContainerFromItem(outfitGroup) is FrameworkElement sectionContainer &&
                    TELNELIN.App.Controls.VisualTree.FindNamedDescendant(sectionContainer, "StyleOutfitGroupList") is ItemsControl nestedGroups)
                {
                    // First cannot throw here, because outfitGroup was chosen for having a group
                    // that holds this material.
                    return MaterialRowIn(nestedGroups.ContainerFromItem(outfitGroup.Groups.First(candidate => candidate.Slots.Contains(material))), target);
                }

                return null;

            default:
                return null;
        }
    }

    private void OnStudioAdvancedToggled(object sender, RoutedEventArgs e)
    {
        // The switch is the setting's own editor — only a genuine flip is written back.
        if (sender is ToggleSwitch toggle &&
            Vm.Customize.Studio is { } studio &&
            studio.AdvancedMode != toggle.IsOn)
        {
            studio.AdvancedMode = toggle.IsOn;
            // The same reload-and-replace pattern as the blendshape switch, so only
            // MaterialEditorAdvanced changes in the store.
            InterfaceStore.Save(InterfaceStore.Load() with { MaterialEditorAdvanced = toggle.IsOn });
        }
    }

    // The slider carries its control in Tag when the flyout is built.
    private void OnStudioSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (sender is Slider { Tag: StudioControlViewModel control })
        {
            // Same drag/commit split as the hue slider: many slider updates, one Commit on
            // release.
            control.SetSliderValue(e.NewValue, commit: false);
        }
    }

    private void OnStudioSliderReleased(object sender, PointerRoutedEventArgs e) => Vm.Customize.Commit();

    // A press on blank space drops keyboard focus from the page.
    private void OnBlankSpacePressed(object sender, PointerRoutedEventArgs e) => VisualTree.DropFocus(Root);

    /// <summary>Jumps the history to the clicked step and closes the history flyout.</summary>
    private void OnHistoryStepClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: HistoryStepViewModel step })
        {
            // The jump runs in the background. Its failures go to FireAndForget's handler, not
            // this event.
            History.JumpCommand.ExecuteAsync(step).FireAndForget("history jump");
        }

        // The flyout hides even when the sender carries no step, so a click never leaves it open.
        HistoryFlyout.Hide();
    }

    private void OnHistoryUndoClicked(object sender, RoutedEventArgs e) => History.RunGated(redo: false);

    private void OnHistoryRedoClicked(object sender, RoutedEventArgs e) => History.RunGated(redo: true);

    /// <summary>Reloads what a restore of the selected project changed.</summary>
    private void OnProjectRestored(ProjectRestoredEventArgs args)
    {
        // Restores of other projects are ignored. A null selection never matches.
        if (Vm.SelectedAvatar?.Id != args.ProjectId)
        {
            return;
        }

        var changed = args.Result.Changed;
        Abilities.OnProjectRestored(changed);
        Transform.OnProjectRestored(changed);
        // Customize reloads only while its panel is active. An inactive panel is not touched.
        if (Vm.CustomizePanelActive)
        {
            Vm.Customize.OnProjectRestoredAsync(args.ProjectId, changed).FireAndForget("customize restore reload");
        }

        // The library is reloaded only when the wardrobe or root domains changed, since the other
        // domains do not affect its lists.
        if (changed.Any(d => d is RecipeDomain.Outfits or RecipeDomain.Base))
        {
            Library.Load();
        }

        // Read AFTER the pages restored their own reference rows: the realign pivots from the
        // *recipe's* preferred root, not the still-displayed pre-undo row.
        if (StageRealign.ReplacesRoot(changed))
        {
            // rootReplaced makes the stage restyle even if the base looks unchanged, because the
            // restored root may differ from the one shown.
            SyncStageToBaseAsync(rootReplaced: true).FireAndForget("stage realign after restore");
        }
    }

    /// <summary>Viewport keys while a transform is being edited with the pointer; skipped when a
    /// text field holds keyboard focus.</summary>
    private void OnPageKeyDown(object sender, KeyRoutedEventArgs e)
    {
        var eligible = !e.Handled && Transform.IsPointerEditing;
        if (eligible)
        {
            // Text input keeps its keys.
            var focused = FocusManager.GetFocusedElement(XamlRoot);
            // A null focus result counts as eligible, so viewport keys still work when nothing
            // holds focus.
            eligible = focused is not (TextBox or PasswordBox or Microsoft.UI.Xaml.Controls.RichEditBox);
        }

        if (!eligible)
        {
            return;
        }

        if (Viewport.HandleKey(e.Key))
        {
            // Only keys the viewport actually used are marked handled. Others keep bubbling.
            e.Handled = true;
        }
    }

    /// <summary>The slot a paint card's accessories live in — null for controls without a Texture.</summary>
    private static StudioTextureViewModel? SlotFor(object? sender) =>
        sender is FrameworkElement { DataContext: StudioControlViewModel { Texture: { } slot } } ? slot : null;

    private async void OnStudioChooseTextureClicked(object sender, RoutedEventArgs e)
    {
        if (Vm.Customize.Studio is { } studio &&
            SlotFor(sender) is { } slot)
        {
            // Does nothing unless the studio is open and the card's control has a texture slot.
            await TexturePickerDialog.ShowAsync(XamlRoot, _strings, Vm.Customize, studio.Material, slot.Property, slot.CurrentAssetPath);
        }
    }

}
