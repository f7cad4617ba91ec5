/*
 * Builds two modal flows in code for the studio page: choosing which pieces of a multi-piece
 * wardrobe asset to wear, and retexturing a customizable material with a local image file or a
 * vendor material. A card's context menu is rebuilt each time it opens and offers piece choice
 * only for wearable assets with more than one candidate prefab. Choosing it runs guard checks, a
 * compatibility confirmation and a swap offer before the picker, then passes the picked paths on
 * to be worn. The retexture dialog first waits for the schema load and for the asset's extraction,
 * then keeps its grids and combo boxes in step through local selection handlers.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Dispatching;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Text;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Microsoft.UI.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using System.Globalization;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Returns (true, empty) for any result but the primary button. On Wear it returns the Tag
    /// paths of the selected items that are enabled, so the disabled pieces shown as selected are
    /// never part of the result.
    /// </summary>
    private async Task<(bool Cancelled, List<string> Picked)> PickPiecesAsync(
        WardrobeAssetViewModel row,
        IReadOnlyCollection<string> wornPaths)
    {
        var det = row.Asset.Detection;
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Multiple,
            MaxHeight = 280
        };
        AutomationProperties.SetAutomationId(list, "PiecePickList");
        var items = new List<ListViewItem>();
        // One item per candidate prefab path, with the path kept in Tag so the final selection can
        // be mapped back to paths.
        foreach (var p in det.CandidatePrefabPaths)
        {
            var i = new ListViewItem
            {
                Content = PrefabCandidatePresenter.ListItem(_strings, det, p, row.Asset.Category.IsWearable(), Resources),
                Tag = p
            };
            // The why-not text is chosen by whether this path is already among the worn paths.
            DisabledReason.SetText(i, ReasonText.Of(WardrobeWhyNot.Piece(wornPaths.Contains(p)), _strings));
            items.Add(i);
        }

        list.ItemsSource = items;
        // Pre-select the pieces that can't be toggled; without a wearing
        // state, the library's initial checks — not every piece in the bundle.
        foreach (var disabled in items.Where(i => !i.IsEnabled))
        {
            list.SelectedItems.Add(disabled);
        }

        // The library's initial checks are added only when nothing of this asset is worn; with
        // candidates a, b, c and initial checks {a, b}, a and b start selected alongside any
        // disabled items.
        if (wornPaths.Count == 0)
        {
            var initial = Library.InitialPieceChecks(row);
            foreach (var i in items.Where(i => i.Tag is string p && initial.Contains(p, StringComparer.Ordinal)))
            {
                list.SelectedItems.Add(i);
            }
        }

        var stack = new StackPanel { Spacing = 12 };
        stack.Children.Add(new TextBlock
        {
            Text = _strings[wornPaths.Count > 0 ? "Wardrobe_PieceDialogHintWorn" : "Wardrobe_PieceDialogHint"],
            TextWrapping = TextWrapping.Wrap
        });
        stack.Children.Add(list);
        var dialog = new ContentDialog
        {
            Tag = "StudioPiecePicker",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_PieceDialogTitle"],
            Content = stack,
            PrimaryButtonText = _strings["Wardrobe_PieceDialogWear"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary
        };
        // Cancel, close and every other non-primary result return the cancelled flag, so the
        // caller wears nothing.
        if (await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary)
        {
            return (true, new List<string>());
        }

        return (false, list.SelectedItems.OfType<ListViewItem>()
            .Where(i => i.IsEnabled)
            .Select(i => i.Tag)
            .OfType<string>()
            .ToList());
    }

    /// <summary>
    /// The menu is cleared and rebuilt from the target card's DataContext on every opening, so its
    /// single item always acts on the card that opened it.
    /// </summary>
    private void OnWardrobeCardMenuOpening(object sender, object e)
    {
        if (sender is not MenuFlyout flyout)
        {
            return;
        }

        flyout.Items.Clear();
        // A null Detection also fails the 'is not > 1' test, so the menu hides; with 1 candidate
        // it hides, with 2 it shows.
        if (flyout.Target?.DataContext is not WardrobeAssetViewModel row
            || row.Asset.Detection?.CandidatePrefabPaths.Count is not > 1
            || !row.Asset.Category.IsWearable())
        {
            flyout.Hide();
            return;
        }

        var item = new MenuFlyoutItem { Text = _strings["Wardrobe_ChoosePiecesMenu"] };
        AutomationProperties.SetAutomationId(item, "ChoosePiecesMenuItem");

        // The row is captured when the menu opens, not when the item is clicked.
        item.Click += async (_, _) => await ChoosePiecesAsync(row);
        flyout.Items.Add(item);
    }

    /// <summary>
    /// Runs the steps in order: guards, re-ranking, compatibility confirmation, swap offer, piece
    /// picker, then wearing. Any declined step returns before anything changes.
    /// </summary>
    private async Task ChoosePiecesAsync(WardrobeAssetViewModel row)
    {
        // Continues only when the page can modify, the library is idle, and the row either shows
        // its apply action or is already applied.
        if (!Vm.CanModify || Library.IsBusy || (row.ApplyVisibility != Visibility.Visible && !row.IsApplied))
        {
            return;
        }

        // Later checks and the picker all use the instance RankStaleAsync returns, not the one
        // from the card.
        row = await Library.RankStaleAsync(row);

        // Only a row not yet applied is checked. An incompatible one needs confirmation, and a
        // null target or base display name falls back to the unknown-base text.
        if (!row.IsApplied
            && Library.EvaluateCompatibility(row) == OutfitCompatibility.Incompatible
            && !await ConfirmAsync(
                _strings["Wardrobe_IncompatibleDialogTitle"],
                string.Format(
                    CultureInfo.CurrentCulture,
                    _strings["Wardrobe_IncompatibleDialogBodyFormat"],
                    row.Name,
                    Library.TargetSlugDisplay(row) ?? _strings["Wardrobe_UnknownBase"],
                    Library.BaseSlugDisplay() ?? _strings["Wardrobe_UnknownBase"]),
                _strings["Wardrobe_DialogApplyAnyway"]))
        {
            return;
        }

        // Stays empty for an applied row, so adjusting its pieces takes nothing else off.
        IReadOnlyList<WardrobeAssetViewModel> takeOff = Array.Empty<WardrobeAssetViewModel>();
        if (!row.IsApplied)
        {
            // Same swap offer as a whole-asset wear; declining it cancels.
            var outcome = await OfferSwapAsync(row);
            if (outcome == null)
            {
                return;
            }

            takeOff = outcome;
        }

        // Read once and passed to both the picker and the wear call, so both work from the same
        // worn set.
        var worn = Library.AppliedPrefabPaths(row);
        var (cancelled, picked) = await PickPiecesAsync(row, worn);
        // An empty pick is treated like a cancel.
        if (cancelled || picked.Count == 0)
        {
            return;
        }

        await WearOutfitPiecesAsync(row, worn, takeOff, [.. picked]);
    }

    /// <summary>
    /// The list always starts with a null-option main-texture entry, then one entry per planned
    /// slot. A "Texture" control is labeled from its module key alone; any other appends the
    /// control id, so module "Detail" with control "Mask" reads "Customize_Module_Detail_Mask".
    /// </summary>
    private List<RetextureSlotChoice> RetextureSlotChoices(CustomizeMaterialViewModel material)
    {
        // The main texture has no slot option.
        var choices = new List<RetextureSlotChoice>
        {
            new(
                null,
                _strings["Preview_RetexSlotMain"])
        };

        foreach (var option in RetextureSlots.Plan(material.View))
        {
            var label = option.ControlId == "Texture"
                ? _strings["Customize_Module_" + option.ModuleId]
                : _strings["Customize_Module_" + option.ModuleId + "_" + option.ControlId];
            choices.Add(new RetextureSlotChoice(option, label));
        }

        return choices;
    }

    private async Task ShowRetextureDialogAsync(Asset asset)
    {
        // The panel is marked active before LoadTask is read, and a null LoadTask means nothing is
        // awaited.
        Vm.CustomizePanelActive = true;
        var schemaLoad = Vm.Customize.LoadTask;
        if (schemaLoad != null)
        {
            await schemaLoad;
        }

        // The material box and slot plan read the view's schema, so the
        // dialog must hold until that load settles.
        var cache = App.Services.GetRequiredService<IExtractionCache>();
        // The using declaration keeps the pin until the method returns, covering the dialog and
        // every apply and import that follows.
        using var pin = cache.Pin(asset.Id);
        await cache.EnsureExtractedAsync(asset.Id);

        // Read only after extraction has finished.
        var files = CustomizePanelViewModel.RetextureFiles(asset);

        // Vendor materials enumerate off the UI thread.
        var vendorMaterials = await Task.Run(() => Vm.Customize.RetextureVendorMaterials(asset));
        // && binds tighter than ||, so this stops when there are neither files nor vendor
        // materials, or when no target material exists at all.
        if (files.Count == 0 && vendorMaterials.Count == 0 || Vm.Customize.Materials.Count == 0)
        {
            Vm.Customize.StatusText = _strings["Preview_RetexNothingToApply"];
            return;
        }

        var thumbnails = Vm.Customize.Thumbnails;
        var fileGrid = new GridView { SelectionMode = ListViewSelectionMode.Single, MaxHeight = 240, Width = 620 };
        fileGrid.ItemsSource = files.Select(path => CustomizePanelViewModel.RetexturePickTile(
            thumbnails, path, Path.GetFileNameWithoutExtension(path))).ToList();
        // The first file starts selected; the material grid below starts selected only when there
        // are no files, so exactly one source is picked at the start.
        fileGrid.SelectedIndex = files.Count > 0 ? 0 : -1;
        AutomationProperties.SetAutomationId(fileGrid, "RetexFileGrid");

        // Vendor previews are fetched once, on first use.
        var vendorPreviews = new Lazy<Task<IReadOnlyDictionary<string, string>>>(
            () => CustomizePanelViewModel.RetextureVendorPreviewPaths(vendorMaterials));

        var materialGrid = new GridView { SelectionMode = ListViewSelectionMode.Single, MaxHeight = 200, Width = 620 };
        // Every tile receives the same lazily created task, so preview paths are looked up once
        // for the whole grid.
        materialGrid.ItemsSource = vendorMaterials.Select(option =>
            CustomizePanelViewModel.RetextureMaterialTile(thumbnails, vendorPreviews.Value, option)).ToList();
        materialGrid.SelectedIndex = files.Count == 0 && vendorMaterials.Count > 0 ? 0 : -1;
        AutomationProperties.SetAutomationId(materialGrid, "RetexMaterialGrid");

        var materialBox = new ScrollSafeComboBox
        {
            ItemsSource = Vm.Customize.Materials,
            DisplayMemberPath = "PickerLabel",
            SelectedIndex = 0,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetAutomationId(materialBox, "RetexMaterialBox");

        var slotBox = new ScrollSafeComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(slotBox, "RetexSlotBox");

        // An everywhere/this-part-only scope is offered only for instanced
        // skin materials.
        var scopeLabel = new TextBlock
        {
            Text = _strings["Preview_RetexScopeLabel"],
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
        };
        var scopeBox = new ScrollSafeComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(scopeBox, "RetexScopeBox");

        // Rebuilds the slot and scope pickers for the material currently in the target box; with
        // no material the slot list is empty.
        void RefreshSlots(object? sender, SelectionChangedEventArgs e)
        {
            var sel = materialBox.SelectedItem as CustomizeMaterialViewModel;
            var choices = sel == null ? new List<RetextureSlotChoice>() : RetextureSlotChoices(sel);
            slotBox.ItemsSource = choices;
            slotBox.SelectedIndex = 0;
            // Visibility, not just content: a lone main-texture choice needs no picker.
            slotBox.Visibility = choices.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            // The scope picker needs a selected material whose source is instanced on more
            // than one of the avatar's skin slots.
            var scope = sel != null
                && Vm.Customize.LinkedMemberCount(sel) > 1;
            scopeLabel.Visibility = scope ? Visibility.Visible : Visibility.Collapsed;
            scopeBox.Visibility = scope ? Visibility.Visible : Visibility.Collapsed;
            if (scope)
            {
                // A linked material labels its shared choice as all looks, an unlinked one as the
                // whole part; index 1 is always this part only.
                var wholePart = sel?.IsLinked == true ? "Preview_RetexScopeAllLooks" : "Preview_RetexScopeWholePart";
                scopeBox.ItemsSource = new[] { _strings[wholePart], _strings["Preview_RetexScopeThisPartOnly"] };
                scopeBox.SelectedIndex = 0;
            }
        }

        materialBox.SelectionChanged += RefreshSlots;
        // Called once by hand because SelectedIndex was set before the handler was attached; the
        // arguments are unused.
        RefreshSlots(null, null!);

        var saveToLibrary = new CheckBox { Content = _strings["Preview_RetexSaveToLibrary"] };
        AutomationProperties.SetAutomationId(saveToLibrary, "RetexSaveToLibrary");

        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(new TextBlock
        {
            Text = string.Format(
                CultureInfo.CurrentCulture,
                _strings[files.Count == 0 ? "Preview_RetexIntroMaterialsFormat" : "Preview_RetexIntroFormat"],
                asset.Name),
            TextWrapping = TextWrapping.Wrap
        });
        // Each texture section is added only when it has entries, and the intro wording switches
        // when there are only vendor materials.
        if (files.Count > 0)
        {
            stack.Children.Add(new TextBlock
            {
                Text = _strings["Preview_RetexFileLabel"],
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
            });
            stack.Children.Add(fileGrid);
        }

        if (vendorMaterials.Count > 0)
        {
            stack.Children.Add(new TextBlock
            {
                Text = _strings["Preview_RetexMaterialLabel"],
                Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
            });
            stack.Children.Add(materialGrid);
        }

        stack.Children.Add(new TextBlock
        {
            Text = _strings["Preview_RetexTargetLabel"],
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
        });
        stack.Children.Add(materialBox);
        stack.Children.Add(scopeLabel);
        stack.Children.Add(scopeBox);
        stack.Children.Add(new TextBlock
        {
            Text = _strings["Preview_RetexSlotLabel"],
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"]
        });
        stack.Children.Add(slotBox);
        // The checkbox appears only when a library exists; the apply loop checks the library again
        // before importing.
        if (Vm.Customize.Library != null)
        {
            stack.Children.Add(saveToLibrary);
        }

        // One file or one vendor material: picking either clears the other.
        void RefreshTexturePicks(object? sender, SelectionChangedEventArgs e)
        {
            // When the material grid changes, or on the first call, a selected material clears the
            // file; otherwise a selected file clears the material. Picking a material while a file
            // is selected clears the file, and the change that clearing raises on the file grid
            // finds nothing left to clear.
            if (sender != fileGrid && materialGrid.SelectedIndex >= 0)
            {
                fileGrid.SelectedItem = null;
            }
            else if (fileGrid.SelectedIndex >= 0)
            {
                materialGrid.SelectedItem = null;
            }
        }

        fileGrid.SelectionChanged += RefreshTexturePicks;
        materialGrid.SelectionChanged += RefreshTexturePicks;
        RefreshTexturePicks(null, null!);

        var dialog = new ContentDialog
        {
            Tag = "StudioRetexture",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Preview_RetexDialogTitle"],
            Content = stack,
            PrimaryButtonText = _strings["Preview_RetexApplyButton"],
            CloseButtonText = _strings["Preview_RetexCancelButton"],
            DefaultButton = ContentDialogButton.Primary
        };

        // The default maximum width wraps this dialog's intro across more
        // lines than the fixed-height file GridView has rows, clipping the
        // picker's own labels.
        dialog.Resources["ContentDialogMaxWidth"] = 700d;

        // Nothing picked: the dialog shows again.
        while (await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary)
        {
            var material = materialBox.SelectedItem as CustomizeMaterialViewModel;
            if (material == null)
            {
                continue;
            }

            // Index 1 is this part only, and it counts only while the scope picker is visible.
            var separateOnly = scopeBox.Visibility == Visibility.Visible && scopeBox.SelectedIndex == 1;

            // A vendor swatch applies immediately — no save, no library entry.
            if (materialGrid.SelectedItem is FrameworkElement { Tag: CustomizePanelViewModel.RetextureMaterialOption option })
            {
                // Unlinking runs before the swap so the swap reaches only this slot.
                ApplyRetextureScope(material, separateOnly);
                await Vm.Customize.ApplyMaterialSwapAsync(material, asset.Id, option);
                return;
            }

            if (fileGrid.SelectedItem is not FrameworkElement { Tag: string file })
            {
                continue;
            }

            ApplyRetextureScope(material, separateOnly);

            var slot = slotBox.SelectedItem as RetextureSlotChoice;
            // A null slot or option sends a null property, which is the main texture. A failed
            // apply leaves the loop without showing the dialog again.
            if (!await Vm.Customize.ApplyRetextureAsync(material, file, slot?.Option?.Property))
            {
                break;
            }

            // A slot's module must be enabled for its texture to show.
            var enableProperty = slot?.Option?.EnableProperty;
            if (enableProperty != null)
            {
                // A non-null enable property means both the slot and its option were present.
                material.EnsureModuleEnabled(enableProperty, slot!.Option!.EnableValue);
            }

            if (saveToLibrary.IsChecked == true && Vm.Customize.Library != null)
            {
                // An import failure only sets status text; the retexture already applied stays in
                // place.
                try
                {
                    await Vm.Customize.Library.ImportFromFileAsync(file, asset.Name);
                }
                catch (CustomizationException e)
                {
                    Vm.Customize.StatusText = Vm.Customize.DescribeError(e);
                }
            }

            // One successful apply closes the flow.
            break;
        }
    }

    /// <summary>A this-part-only retexture unlinks the material first, so the change lands on
    /// its own slot and the rest of its group keeps the shared look.</summary>
    private static void ApplyRetextureScope(CustomizeMaterialViewModel material, bool separateOnly)
    {
        if (separateOnly)
        {
            material.Unlink();
        }
    }

    /// <summary>
    /// Builds the dialog but does not show it; the exception becomes text through the library's
    /// DescribeError.
    /// </summary>
    private ContentDialog WardrobeErrorDialog(Exception exception) =>
        WardrobeErrorDialog(Library.DescribeError(exception));

    private ContentDialog WardrobeErrorDialog(string text) =>
        new ContentDialog
        {
            Tag = "StudioWardrobeError",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_ErrorDialogTitle"],
            CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
            Content = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap
            }
        };
}
