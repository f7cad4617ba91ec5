/*
 * Event handlers for the studio page's material studio and abilities tree. Each handler takes its
 * target view model from the sender's Tag or DataContext, ignores senders that don't match, and
 * forwards the action to Vm.Customize or Abilities. Ability rows are edited through
 * AbilityEditorDialog, and ReconcileAbilityTreeNodes keeps the TreeView nodes matched to
 * Abilities.Roots through the _abilityNodes map. Drag-and-drop state lives in _draggedAbilityRow
 * and Abilities.DragActive. Both are set on drag start, read by the drag-over and drop handlers,
 * and cleared when the drop finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>Clears a texture slot.</summary>
    private void OnStudioClearTextureClicked(object sender, RoutedEventArgs e)
    {
        // When SlotFor yields no slot for this sender, the click does nothing.
        var slot = SlotFor(sender);
        if (slot is null)
            return;
        slot.Clear();
        // The studio texture is refreshed after the slot change so the refresh sees the cleared
        // slot.
        Vm.Customize.RefreshStudioTexture();
    }

    /// <summary>Resets a texture slot to its default.</summary>
    private void OnStudioTextureResetClicked(object sender, RoutedEventArgs e)
    {
        var slot = SlotFor(sender);
        if (slot is null)
            return;
        // Same order as clearing: reset the slot first, then refresh the studio texture.
        slot.ResetToDefault();
        Vm.Customize.RefreshStudioTexture();
    }

    /// <summary>
    /// The control comes from the button's Tag. Unlike the module reset, this path does not refresh
    /// the studio texture.
    /// </summary>
    private void OnStudioRowResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: StudioControlViewModel control })
            control.ResetOverride();
    }

    private void OnStudioModuleResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: StudioModuleViewModel module })
            return;
        // The module is reset before the texture refresh so the refresh reads the reset values.
        module.ResetModule();
        Vm.Customize.RefreshStudioTexture();
    }

    private async void OnUnlockMaterialClicked(object sender, RoutedEventArgs e)
    {
        // The material comes from DataContext rather than Tag. Any other sender is ignored.
        if (sender is FrameworkElement { DataContext: CustomizeMaterialViewModel material })
            await Vm.Customize.UnlockMaterialAsync(material);
    }

    private async void OnStudioUnlockClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
            return;
        // The button shows the in-progress unlock reason while the unlock is awaited. The finally
        // block switches it back to the idle reason even if the unlock throws.
        Controls.DisabledReason.SetText(button, ReasonText.Of(MaterialStudioWhyNot.Unlock(true), _strings));
        try
        {
            await Vm.Customize.UnlockStudioMaterialAsync();
        }
        finally
        {
            Controls.DisabledReason.SetText(button, ReasonText.Of(MaterialStudioWhyNot.Unlock(false), _strings));
        }
    }

    private async void OnStudioLinkActionClicked(object sender, RoutedEventArgs e)
    {
        // The studio is captured before any await so that, after relinking, the code can tell
        // whether the same studio is still open.
        var studio = Vm.Customize.Studio;
        if (studio is null)
            return;
        var material = studio.Material;
        // A linked material is simply unlinked, with no await and no change to the button's reason
        // text.
        if (material.IsLinked)
        {
            material.Unlink();
            return;
        }
        // Relinking needs the button to show its reason text. A sender that isn't a Button makes
        // the click do nothing.
        if (sender is not Button button)
            return;
        Controls.DisabledReason.SetText(button, ReasonText.Of(MaterialStudioWhyNot.Relink(true), _strings));
        try
        {
            await material.RelinkAsync();
        }
        finally
        {
            // The relink reason is reset in finally, so the button returns to its idle text on
            // success and on failure alike.
            Controls.DisabledReason.SetText(button, ReasonText.Of(MaterialStudioWhyNot.Relink(false), _strings));
        }
        // Reopen the studio only while it is still the one this click started from.
        if (ReferenceEquals(Vm.Customize.Studio, studio))
            Vm.Customize.OpenStudio(material, studio.AdvancedMode);
    }

    private async void OnStudioPresetsClicked(object sender, RoutedEventArgs e)
    {
        // Presets can only be opened while a studio is open.
        if (Vm.Customize.Studio is null)
            return;
        await MaterialPresetDialogs.ShowAsync(XamlRoot, _strings, Vm.Customize);
    }

    private void OnAdvancedSliderChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        // The row is carried on the slider's Tag. Value changes from other sliders are ignored.
        if (sender is Slider slider && slider.Tag is AdvancedRowViewModel row)
            row.SetSliderValue(e.NewValue, false);
    }

    private void OnAdvancedColorEdited(Controls.WheelColorPicker sender, Windows.UI.Color color)
    {
        if (Vm.Customize.Studio is null)
            return;
        // When the picker reports the colour the row already holds, the apply is skipped.
        if (sender.Tag is AdvancedRowViewModel row && color != row.Color)
            row.ApplyColor(color, false);
    }

    private async void OnAdvancedChooseTextureClicked(object sender, RoutedEventArgs e)
    {
        var studio = Vm.Customize.Studio;
        if (studio is not null && sender is FrameworkElement { Tag: AdvancedRowViewModel row })
        {
            // The picker dialog is awaited first. RefreshTexture then runs whatever the dialog's
            // outcome was.
            await TexturePickerDialog.ShowAsync(XamlRoot, _strings, Vm.Customize, studio.Material, row.Name, row.CurrentTexturePath);
            row.RefreshTexture();
        }
    }

    private void OnAdvancedClearTextureClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: AdvancedRowViewModel row })
            row.ClearTexture();
    }

    private void OnAdvancedRowResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: AdvancedRowViewModel row })
            row.ResetOverride();
    }

    private void OnAdvancedSectionResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: AdvancedSectionViewModel section })
            section.ResetSection();
    }

    // A section's children container gets the section template once it loads without one.
    private void OnAdvancedChildrenLoaded(object sender, RoutedEventArgs e)
    {
        // The template is assigned only while ItemTemplate is still null, so a container that
        // loads again keeps the template it already has. The template is looked up in the page
        // resources under "AdvancedSectionTemplate".
        if (sender is ItemsControl { ItemTemplate: null } children)
            children.ItemTemplate = (DataTemplate)Resources["AdvancedSectionTemplate"];
    }

    private void OnStudioColorEdited(Controls.WheelColorPicker sender, Windows.UI.Color color)
    {
        if (Vm.Customize.Studio is null)
            return;
        // Studio controls are read from DataContext here, while advanced rows use Tag.
        if (sender.DataContext is StudioControlViewModel control && color != control.Color)
            control.ApplyColor(color, false);
    }

    // After the combo has loaded, its row reapplies the enum selection on the next dispatcher turn.
    private void OnEnumComboLoaded(object sender, RoutedEventArgs e)
    {
        // The cast assumes this handler is wired only to ComboBoxes; any other sender throws.
        var box = (ComboBox)sender;
        // The reapply is deferred to a later dispatcher turn. Tag is checked before DataContext,
        // so an advanced row on the Tag wins over a studio control in the DataContext.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (box.Tag ?? box.DataContext)
            {
                case AdvancedRowViewModel row:
                    row.ReapplyEnumSelection();
                    break;
                case StudioControlViewModel studioControl:
                    studioControl.ReapplyEnumSelection();
                    break;
            }
        });
    }

    /// <summary>Add ability — opens the editor on a new toggle.</summary>
    private async void OnAddAbilityClicked(object sender, RoutedEventArgs e)
    {
        // A new draft starts with DefaultOn and Saved both true and is opened with isNew set.
        var draft = new Core.Domain.AbilityToggle { DefaultOn = true, Saved = true };
        await ShowAbilityEditorAsync(draft, isNew: true);
    }

    /// <summary>Outfit switch creation.</summary>
    private void OnOutfitSwitchClicked(object sender, RoutedEventArgs e)
    {
        ((Task)ShowOutfitSwitchAsync()).FireAndForget("outfit switch");
    }

    /// <summary>Outfit switch creation from the Wardrobe; switches to the Abilities category afterwards.</summary>
    private void OnWardrobeOutfitSwitchClicked(object sender, RoutedEventArgs e)
    {
        // The task is handed to FireAndForget with a label rather than awaited.
        ShowWardrobeOutfitSwitchAsync().FireAndForget("wardrobe outfit switch");
    }

    private async Task ShowWardrobeOutfitSwitchAsync()
    {
        // The rail switches to Abilities only when the outfit switch dialog reports true.
        if (await ShowOutfitSwitchAsync())
            SetCategory(RailAbilities);
    }

    /// <summary>
    /// Without a selected avatar this returns false without showing the dialog.
    /// </summary>
    private async Task<bool> ShowOutfitSwitchAsync() =>
        Abilities.SelectedAvatar is not null
        && await OutfitSwitchDialog.ShowAsync(XamlRoot, Resources, _strings, Abilities);

    /// <summary>Hands the picked GoGo Loco option to the abilities model.</summary>
    private void OnGoGoLocoPicked(object sender, SelectionChangedEventArgs e) =>
        Abilities.PickGoGoLocoAsync(((ComboBox)sender).SelectedIndex).FireAndForget("gogoloco pick");

    /// <summary>Edits the clicked ability row: shipped rows go through the overlay, implicit
    /// menus start from a menu draft, all others edit a copy of their toggle.</summary>
    private async void OnAbilityEditClicked(object sender, RoutedEventArgs e)
    {
        // Edits need a resolved row, a selected avatar and an interactive row. Otherwise the click
        // is ignored.
        var row = AbilityRowOf(sender);
        if (row is null || Abilities.SelectedAvatar is null || !row.IsInteractive)
            return;
        if (row.IsShipped)
        {
            var dialog = new AbilityEditorDialog(Abilities, _strings, row) { XamlRoot = XamlRoot };
            await Controls.DialogGate.TryShowAsync(dialog);
            // The socket request is checked first. If it was requested but the node has no
            // SocketPath, control falls through to the convert check.
            if (dialog.OpenSocketRequested
                && row.Node.SocketPath is string socketPath)
            {
                ShowTransformSocket(socketPath);
            }
            else if (dialog.ConvertRequested)
            {
                // Convert: a new toggle prefilled from the shipped row's menu placement.
                var converted = new Core.Domain.AbilityToggle
                {
                    Name = row.Name,
                    Page = Core.Toggles.MenuPaths.Parent(row.Node.Path),
                    Kind = row.Node.Item.Type == "radialPuppet"
                        ? Core.Domain.ToggleKind.Slider
                        : Core.Domain.ToggleKind.Toggle,
                    IconSourcePath = row.Node.Override?.IconSourcePath is { Length: > 0 } ic ? ic : null,
                    DefaultOn = true,
                    Saved = true,
                };
                // The draft above maps a "radialPuppet" item to Slider and any other type to
                // Toggle. It keeps the override icon only when that path is non-empty. The editor
                // receives the shipped row as convertFrom and StartPreviewAsync as its project
                // loader.
                await Controls.DialogGate.TryShowAsync(new AbilityEditorDialog(
                    Abilities, _strings, converted, isNew: true,
                    loadProjectAsync: () => Vm.StartPreviewAsync(),
                    materialize: null,
                    convertFrom: row) { XamlRoot = XamlRoot });
            }
        }
        else if (row.IsImplicitMenu)
        {
            // Synthesized parent-menu row: the editor starts from a menu-kind draft.
            var menuDraft = new Core.Domain.AbilityToggle
            {
                Name = row.Node.Name,
                Page = Core.Toggles.MenuPaths.Parent(row.Node.Path),
                Kind = Core.Domain.ToggleKind.Menu,
            };
            // The implicit menu row is passed as materialize, with no project loader and no
            // convertFrom.
            await Controls.DialogGate.TryShowAsync(new AbilityEditorDialog(Abilities, _strings, menuDraft, isNew: true,
                loadProjectAsync: null, materialize: row, convertFrom: null) { XamlRoot = XamlRoot });
        }
        else
        {
            // An ordinary row opens the editor on a clone of its toggle, with isNew false.
            await ShowAbilityEditorAsync(row.Node.Toggle.Clone(), isNew: false);
        }
    }

    private async Task ShowAbilityEditorAsync(Core.Domain.AbilityToggle toggle, bool isNew)
    {
        // The refresh runs before the avatar check, so it happens even when the editor then isn't
        // shown.
        Abilities.RefreshForEditor();
        if (Abilities.SelectedAvatar is null)
            return;
        await Controls.DialogGate.TryShowAsync(new AbilityEditorDialog(Abilities, _strings, toggle, isNew,
            loadProjectAsync: () => Vm.StartPreviewAsync()) { XamlRoot = XamlRoot });
    }

    private async void OnTestAbilitiesClicked(object sender, RoutedEventArgs e)
    {
        // The category switches to Try It before test mode is entered.
        SetCategory(RailTryIt);
        await EnterTestModeAsync();
    }

    /// <summary>Remove: a confirmation for a non-empty menu first, then an offer to show the
    /// pieces the ability hid.</summary>
    private async void OnAbilityDeleteClicked(object sender, RoutedEventArgs e)
    {
        var row = AbilityRowOf(sender);
        // Only custom rows can be removed.
        if (row is null || !row.IsCustom)
            return;
        // Confirmation is asked only for a menu that has children. Declining returns before the
        // hidden-pieces question is asked.
        if (row.IsMenu && row.Node.Children.Count > 0
            && !await ConfirmAsync(_strings["Abilities_DeleteMenuDialogTitle"],
                string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    _strings["Abilities_DeleteMenuDialogBodyFormat"], row.DisplayName),
                _strings["Abilities_DeleteMenuConfirm"]))
        {
            return;
        }
        // Pieces the ability hid: ask whether to show them again; a cancel aborts the removal.
        var rest = Core.Toggles.RemovedPieceRest.KeepHidden;
        var hiddenPieces = Abilities.RestHiddenPiecesOnRemove(row);
        if (hiddenPieces.Count > 0)
        {
            // The dialog lists the hidden pieces by their PartName, in the order the model
            // returned them.
            var answer = await AskRemovedPiecesAsync(row.DisplayName, hiddenPieces.Select(p => p.PartName).ToList());
            if (answer is null)
                return;
            rest = answer.Value;
        }
        try
        {
            // A failure in the removal is shown in the ability error dialog instead of escaping
            // this async void handler.
            Abilities.RemoveToggle(row, rest);
        }
        catch (Exception ex)
        {
            await ShowAbilityErrorAsync(ex);
        }
    }

    /// <summary>Asks whether the pieces the ability hid should show again: primary shows them,
    /// secondary keeps them as they are, a cancel returns null.</summary>
    private async Task<Core.Toggles.RemovedPieceRest?> AskRemovedPiecesAsync(string ability, IReadOnlyList<string> pieces)
    {
        // A single piece selects the singular button texts. Two or more select the plural ones.
        var single = pieces.Count == 1;
        // The Close (cancel) button is the dialog's default button.
        var dialog = new ContentDialog
        {
            Tag = "AbilityRemovePiecesConfirm",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Abilities_RemovePiecesDialogTitle"],
            PrimaryButtonText = _strings[single ? "Abilities_RemovePiecesShowOne" : "Abilities_RemovePiecesShowMany"],
            SecondaryButtonText = _strings[single ? "Abilities_RemovePiecesKeepOne" : "Abilities_RemovePiecesKeepMany"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock
            {
                Text = _strings.Format("Abilities_RemovePiecesDialogBodyFormat", ability, string.Join(", ", pieces)),
                TextWrapping = TextWrapping.Wrap,
            },
        };
        // Primary maps to Show and Secondary maps to KeepHidden. Any other result maps to null,
        // which the caller treats as cancelling the removal.
        return await Controls.DialogGate.TryShowAsync(dialog) switch
        {
            ContentDialogResult.Primary => Core.Toggles.RemovedPieceRest.Show,
            ContentDialogResult.Secondary => Core.Toggles.RemovedPieceRest.KeepHidden,
            _ => null,
        };
    }

    private async void OnShippedHideClicked(object sender, RoutedEventArgs e)
    {
        var row = AbilityRowOf(sender);
        // The action runs only while the row's Hide button is visible, so the handler follows the
        // same rule the UI shows.
        if (row is null || row.HideVisibility != Visibility.Visible)
            return;
        try
        {
            // Errors from hiding are shown in the ability error dialog, not rethrown.
            Abilities.HideShipped(row);
        }
        catch (Exception ex)
        {
            await ShowAbilityErrorAsync(ex);
        }
    }

    private async void OnShippedRestoreClicked(object sender, RoutedEventArgs e)
    {
        var row = AbilityRowOf(sender);
        // Same guard as hiding, using the Restore button's visibility.
        if (row is null || row.RestoreVisibility != Visibility.Visible)
            return;
        try
        {
            Abilities.RestoreShipped(row);
        }
        catch (Exception ex)
        {
            await ShowAbilityErrorAsync(ex);
        }
    }

    /// <summary>Resolves the row bound to the tree node behind a clicked element.</summary>
    private static AbilityRowViewModel? AbilityRowOf(object sender) =>
        (sender as FrameworkElement)?.DataContext is TreeViewNode { Content: AbilityRowViewModel row } ? row : null;

    /// <summary>Reconciles the TreeView's node shape to <see cref="AbilitiesViewModel.Roots"/>
    /// in place: dropped rows lose their node, new rows get one, survivors keep theirs and are
    /// moved into position.</summary>
    private void ReconcileAbilityTreeNodes()
    {
        // Nothing is reconciled once UiLifetime reports the app ended for this key.
        if (TELNELIN.App.Services.UiLifetime.App.Ended("studioAbilityTree"))
            return;

        // Reconcile makes nodes match rows in order. The first pass drops nodes whose rows are
        // gone. The second pass inserts or moves nodes so nodes[i] holds rows[i]'s node, then
        // recurses into children.
        void Reconcile(IList<TreeViewNode> nodes, IReadOnlyList<AbilityRowViewModel> rows)
        {
            // Removal walks backwards so RemoveAt doesn't shift the indices still to be checked.
            for (var i = nodes.Count - 1; i >= 0; i--)
            {
                if (nodes[i].Content is not AbilityRowViewModel row || !rows.Contains(row))
                {
                    // Forget drops the whole subtree's entries from _abilityNodes, so rows that
                    // reappear later get fresh nodes.
                    Forget(nodes[i]);
                    nodes.RemoveAt(i);
                }
            }
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // Example: nodes [A,B,C] and rows [C,A,D]. The first pass removes B, leaving
                // [A,C]. At i=0, C is moved from index 1 to 0, giving [C,A]. At i=1, A already
                // matches. At i=2, a new node for D is inserted, giving [C,A,D].
                if (!_abilityNodes.TryGetValue(row, out var node))
                {
                    // IsExpanded is copied from the row only when the node is created. Later
                    // changes come through the expand and collapse handlers.
                    node = new TreeViewNode { Content = row, IsExpanded = row.IsExpanded };
                    _abilityNodes[row] = node;
                    nodes.Insert(i, node);
                }
                else if (!ReferenceEquals(nodes[i], node))
                {
                    // A surviving node is taken from this level, or from the parent it still
                    // sits under when its row moved to another level between reconciles.
                    var index = nodes.IndexOf(node);
                    // A node found on this level is removed before being reinserted at i.
                    // Otherwise it is detached from its current parent.
                    if (index >= 0)
                        nodes.RemoveAt(index);
                    else
                        node.Parent?.Children.Remove(node);
                    nodes.Insert(i, node);
                }
                // The recursion runs for every row, whether its node is new, moved or already in
                // place.
                Reconcile(node.Children, row.Children);
            }
        }

        void Forget(TreeViewNode node)
        {
            if (node.Content is AbilityRowViewModel row)
                _abilityNodes.Remove(row);
            // Descendants are forgotten as well, so no map entry outlives its removed ancestor.
            foreach (var child in node.Children)
                Forget(child);
        }

        // Reconciliation starts at the tree's root nodes against the model's root rows.
        Reconcile(AbilityTree.RootNodes, Abilities.Roots);
    }

    /// <summary>Mirrors a row's expansion into the abilities model.</summary>
    private void OnAbilityRowExpanding(TreeView sender, TreeViewExpandingEventArgs args)
    {
        // Expand and collapse events write the row's state back into the model, which
        // ReconcileAbilityTreeNodes reads when it creates nodes.
        if (args.Node.Content is AbilityRowViewModel row)
            Abilities.SetExpanded(row, true);
    }

    private void OnAbilityRowCollapsed(TreeView sender, TreeViewCollapsedEventArgs args)
    {
        if (args.Node.Content is AbilityRowViewModel row)
            Abilities.SetExpanded(row, false);
    }

    private void OnAbilityRowDragStarting(UIElement sender, DragStartingEventArgs args)
    {
        // Rows without CanDrag cancel the drag before it starts.
        if (AbilityRowOf(sender) is { CanDrag: true } row)
        {
            // The dragged row is held in a field because the drag-over and drop handlers on other
            // rows read it from there.
            _draggedAbilityRow = row;
            args.Data.RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
            Abilities.DragActive = true;
        }
        else
        {
            args.Cancel = true;
        }
    }

    private void OnAbilityRowDropCompleted(UIElement sender, DropCompletedEventArgs args)
    {
        // The drag source clears the drag state here, which covers drags that end without a drop
        // on a row.
        _draggedAbilityRow = null;
        Abilities.DragActive = false;
    }

    /// <summary>The middle half of a Menu row nests; otherwise the pointer's half of the row
    /// decides whether the drop goes above or below it.</summary>
    private static (bool Nests, bool Below) ResolveAbilityDrop(FrameworkElement element, AbilityRowViewModel target, Windows.Foundation.Point position)
    {
        // The minimum of 1 keeps the fractions meaningful on a zero-height element. Example: with
        // height 40, a Menu nests for Y between 10 and 30 (exclusive). Below is true for Y of 20
        // or more, so Y=5 on a non-menu row places the drop above it.
        var height = Math.Max(element.ActualHeight, 1);
        var nests = target.IsMenu && position.Y > height * 0.25 && position.Y < height * 0.75;
        return (nests, position.Y >= height / 2);
    }

    /// <summary>Reorder gesture: a Move operation and caption where the drop is legal, nothing
    /// where it is refused.</summary>
    private void OnAbilityRowDragOver(object sender, DragEventArgs e)
    {
        // None is the default, so any failed check leaves the drop refused.
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
        if (_draggedAbilityRow is { } dragged
            && sender is FrameworkElement { } element
            && AbilityRowOf(element) is { } target)
        {
            var (nests, _) = ResolveAbilityDrop(element, target, e.GetPosition(element));
            // The pointer zone picks the rule: nesting checks CanNestInto, while placing beside
            // checks CanPlaceBeside.
            if (nests ? AbilitiesViewModel.CanNestInto(dragged, target) : AbilitiesViewModel.CanPlaceBeside(dragged, target))
            {
                e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
                e.DragUIOverride.Caption = string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    _strings[nests ? "Abilities_DropIntoFormat" : "Abilities_DropBesideFormat"],
                    target.Name);
                e.DragUIOverride.IsGlyphVisible = false;
            }
        }
        // The event is marked handled whether or not the drop is accepted.
        e.Handled = true;
    }

    /// <summary>Applies the gesture: nesting into a Menu expands it, otherwise the dragged row
    /// is placed above or below the target.</summary>
    private async void OnAbilityRowDrop(object sender, DragEventArgs e)
    {
        // The event is marked handled before the guards, so even an ignored drop counts as
        // handled.
        e.Handled = true;
        if (_draggedAbilityRow is not { } dragged
            || sender is not FrameworkElement { } element
            || AbilityRowOf(element) is not { } target)
        {
            return;
        }
        // The zone is recomputed from the drop position, and both legality checks run again. A
        // drop that fails them changes nothing.
        var (nests, below) = ResolveAbilityDrop(element, target, e.GetPosition(element));
        try
        {
            if (nests && AbilitiesViewModel.CanNestInto(dragged, target))
            {
                Abilities.NestInto(dragged, target);
                // Both the model and the existing tree node are expanded. The node may not exist
                // yet, so the map lookup guards it.
                Abilities.SetExpanded(target, true);
                if (_abilityNodes.TryGetValue(target, out var targetNode))
                    targetNode.IsExpanded = true;
            }
            else if (!nests && AbilitiesViewModel.CanPlaceBeside(dragged, target))
            {
                Abilities.PlaceBeside(dragged, target, below);
            }
        }
        catch (Exception ex)
        {
            await ShowAbilityErrorAsync(ex);
        }
        finally
        {
            // The drag state is cleared in finally, so a refused or failing drop still ends the
            // drag.
            _draggedAbilityRow = null;
            Abilities.DragActive = false;
        }
    }

    /// <summary>Top-level release zone: accepts a drop only for a row that currently sits
    /// inside a Menu.</summary>
    private void OnTopLevelDragOver(object sender, DragEventArgs e)
    {
        // A row counts as inside a Menu when its path has a non-empty parent. Rows already at the
        // top level are refused here.
        e.AcceptedOperation = _draggedAbilityRow is { } dragged
            && Core.Toggles.MenuPaths.Parent(dragged.Node.Path).Length > 0
                ? Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move
                : Windows.ApplicationModel.DataTransfer.DataPackageOperation.None;
        e.Handled = true;
    }

    private async void OnTopLevelDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        if (_draggedAbilityRow is not { } dragged)
            return;
        try
        {
            // MoveToTopLevel errors go to the ability error dialog. The finally block still clears
            // the drag state.
            Abilities.MoveToTopLevel(dragged);
        }
        catch (Exception ex)
        {
            await ShowAbilityErrorAsync(ex);
        }
        finally
        {
            _draggedAbilityRow = null;
            Abilities.DragActive = false;
        }
    }

    private async void OnShippedLoadProjectClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // The preview is started before the shipped rows are refreshed. Cancellation is
            // excluded from the catch, so it is neither shown nor caught here.
            await Vm.StartPreviewAsync();
            await Abilities.RefreshShippedAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            await ShowAbilityErrorAsync(ex);
        }
    }
}
