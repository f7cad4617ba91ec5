/*
 * Handles the studio page's Customize ▸ Transform panel: it turns clicks, key presses, drags and
 * tree events into calls on the Transform view model and reflects its state back into two
 * TreeViews and a gizmo toolbar. The bone tree and object tree are rebuilt from the view model's
 * root rows, and each row's TreeViewNode is recorded in _boneNodes or _objectNodes so the
 * selection can be mirrored onto the matching node later. Dragging an attachable scene object onto
 * a bone row is tracked through _draggedObjectRow from drag start to drop or completion. Async
 * handlers run confirmation or picker dialogs before calling the view model, and some report
 * failures through its ErrorText and IsErrorOpen.
 */
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Bridge;
using Windows.System;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources;
using Windows.Graphics.Imaging;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;

using Colors = Microsoft.UI.Colors;
using Window = Microsoft.UI.Xaml.Window;
using VirtualKey = Windows.System.VirtualKey;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// Rebuilds the bone tree of Customize ▸ Transform and selects the row of the
    /// currently selected bone.
    private void RebuildBoneTreeNodes()
    {
        // Local recursive builder: each row gets a node that copies the row's expanded state and
        // is recorded in _boneNodes before its children are built, so every row at any depth can
        // be looked up by MirrorBoneSelection.
        TreeViewNode Build(BoneNodeViewModel bone)
        {
            var node = new TreeViewNode { Content = bone, IsExpanded = bone.IsExpanded };
            _boneNodes[bone] = node;
            foreach (var child in bone.Children) node.Children.Add(Build(child));
            return node;
        }

        // Returns before touching the tree when UiLifetime.App.Ended reports true for this key.
        if (UiLifetime.App.Ended("studioBoneTree")) return;
        // The map is emptied before rebuilding so that rows from the previous build no longer
        // resolve to nodes that have left the tree.
        _boneNodes.Clear();
        TransformBoneTree.RootNodes.Clear();
        foreach (var root in Transform.Roots) TransformBoneTree.RootNodes.Add(Build(root));
        // The freshly built nodes carry no selection, so the view model's selected bone is applied
        // again here.
        MirrorBoneSelection();
    }

    private void MirrorBoneSelection()
    {
        var bone = Transform.SelectedBone;
        // The node is null when no bone is selected or the bone has no node in the current tree;
        // the selection is then cleared below.
        var node = bone != null && _boneNodes.TryGetValue(bone, out var found) ? found : null;
        // Open every ancestor so the selected row is visible.
        for (var parent = node?.Parent; parent != null && parent.Depth >= 0; parent = parent.Parent)
            parent.IsExpanded = true;
        // Assigns SelectedNode only when it differs from the node found, so an unchanged selection
        // is left as it is.
        if (!ReferenceEquals(TransformBoneTree.SelectedNode, node))
            TransformBoneTree.SelectedNode = node;
        // Scrolling waits for a low-priority dispatcher pass so the ancestors expanded above can
        // produce the row's container; the selection is checked again because a different node may
        // have been selected by then.
        if (node != null) DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (ReferenceEquals(TransformBoneTree.SelectedNode, node) &&
                TransformBoneTree.ContainerFromNode(node) is UIElement container)
                container.StartBringIntoView();
        });
    }

    private void OnTransformBoneInvoked(TreeView sender, TreeViewItemInvokedEventArgs args)
    {
        if (args.InvokedItem is TreeViewNode { Content: BoneNodeViewModel bone })
        {
            // The view model is updated first and the tree is mirrored on a later low-priority
            // pass, after the current invoke has finished its own handling.
            Transform.SelectBone(bone);
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, MirrorBoneSelection);
        }
    }

    private void OnTransformBoneExpanding(TreeView sender, TreeViewExpandingEventArgs args)
    {
        // Stores the expanded state on the view model so the next rebuild restores it through the
        // IsExpanded copy in Build.
        if (args.Node.Content is BoneNodeViewModel bone) Transform.SetExpanded(bone, true);
    }

    private void OnTransformBoneCollapsed(TreeView sender, TreeViewCollapsedEventArgs args)
    {
        if (args.Node.Content is BoneNodeViewModel bone) Transform.SetExpanded(bone, false);
    }

    private void OnTransformGroupResetClicked(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the group it resets; senders without a group Tag are ignored.
        if (sender is FrameworkElement { Tag: TransformGroupViewModel group })
            Transform.ResetGroup(group);
    }

    private void OnTransformObjectResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: TransformObjectRowViewModel row })
            Transform.ResetObject(row);
    }

    #region Customize ▸ Transform — object list

    /// <summary>
    /// Same rebuild as the bone tree, applied to the object rows and _objectNodes, and followed by
    /// re-selecting the view model's selected object.
    /// </summary>
    private void RebuildObjectTreeNodes()
    {
        TreeViewNode Build(TransformObjectRowViewModel row)
        {
            var node = new TreeViewNode { Content = row, IsExpanded = row.IsExpanded };
            _objectNodes[row] = node;
            foreach (var child in row.Children) node.Children.Add(Build(child));
            return node;
        }

        if (UiLifetime.App.Ended("studioObjectTree")) return;
        _objectNodes.Clear();
        TransformObjectList.RootNodes.Clear();
        foreach (var root in Transform.ObjectRoots) TransformObjectList.RootNodes.Add(Build(root));
        MirrorObjectSelection();
    }

    /// <summary>
    /// Only sets the selected object; unlike the bone tree, no mirror pass is queued here.
    /// </summary>
    private void OnTransformObjectInvoked(TreeView sender, TreeViewItemInvokedEventArgs args)
    {
        if (args.InvokedItem is TreeViewNode { Content: TransformObjectRowViewModel row })
            Transform.SelectedObject = row;
    }

    private void OnTransformObjectExpanding(TreeView sender, TreeViewExpandingEventArgs args)
    {
        if (args.Node.Content is TransformObjectRowViewModel row)
            Transform.SetObjectExpanded(row, true);
    }

    private void OnTransformObjectCollapsed(TreeView sender, TreeViewCollapsedEventArgs args)
    {
        if (args.Node.Content is TransformObjectRowViewModel row)
            Transform.SetObjectExpanded(row, false);
    }

    private void MirrorObjectSelection()
    {
        var row = Transform.SelectedObject;
        var node = row != null && _objectNodes.TryGetValue(row, out var found) ? found : null;
        // Depth >= 0 stops the walk at the TreeView's hidden root, whose depth is -1, after every
        // visible ancestor has been expanded.
        for (var parent = node?.Parent; parent != null && parent.Depth >= 0; parent = parent.Parent)
            parent.IsExpanded = true;
        if (!ReferenceEquals(TransformObjectList.SelectedNode, node))
            TransformObjectList.SelectedNode = node;
        if (node != null) DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (ReferenceEquals(TransformObjectList.SelectedNode, node) &&
                TransformObjectList.ContainerFromNode(node) is UIElement container)
                container.StartBringIntoView();
        });
    }

    // ── Dragging an object onto a bone of the bone tree ───────────────────

    private void OnTransformObjectDragItemsStarting(TreeView sender, TreeViewDragItemsStartingEventArgs e)
    {
        // A drag starts only for exactly one node whose row can attach and is a scene object; a
        // multi-item drag or any other row cancels it.
        if (e.Items is { Count: 1 } &&
            e.Items[0] is TreeViewNode { Content: TransformObjectRowViewModel row } &&
            row.CanAttach && row.Kind == TransformSelectionKind.SceneObject)
        {
            // The row is kept in a field, and the bone drop handlers read it from there rather
            // than from the data package.
            _draggedObjectRow = row;
            e.Data.RequestedOperation = DataPackageOperation.Link;
        }
        else e.Cancel = true;
    }

    /// <summary>
    /// Cleared when the drag ends, whether or not a drop happened, so a later drag over a bone is
    /// not accepted for a stale row.
    /// </summary>
    private void OnTransformObjectDragItemsCompleted(TreeView sender, TreeViewDragItemsCompletedEventArgs args) =>
        _draggedObjectRow = null;

    /// <summary>
    /// The bone tree's item containers have a TreeViewNode as DataContext; the bone is taken from
    /// its Content, or null for anything else.
    /// </summary>
    private static BoneNodeViewModel? BoneRowOf(object sender) =>
        (sender as FrameworkElement)?.DataContext is TreeViewNode { Content: BoneNodeViewModel bone } ? bone : null;

    private void OnTransformBoneDragOver(object sender, DragEventArgs e)
    {
        // Refuses by default, so drags not started from the object list or not over a bone row
        // show no drop; the event is marked handled in every case.
        e.AcceptedOperation = DataPackageOperation.None;
        if (_draggedObjectRow != null && BoneRowOf(sender) is { } bone)
        {
            e.AcceptedOperation = DataPackageOperation.Link;
            // Caption text comes from the "Transform_DropAttachFormat" resource with the target
            // bone's name as its argument.
            e.DragUIOverride.Caption = string.Format(
                CultureInfo.CurrentCulture, _strings["Transform_DropAttachFormat"], bone.Name);
            e.DragUIOverride.IsGlyphVisible = false;
        }
        e.Handled = true;
    }

    private void OnTransformBoneDrop(object sender, DragEventArgs e)
    {
        e.Handled = true;
        if (_draggedObjectRow is { } dragged && BoneRowOf(sender) is { } bone)
        {
            // The field is cleared before attaching, so the completed handler finds nothing left
            // to clear.
            _draggedObjectRow = null;
            // The target combines the bone's anchor id and its path; the dragged row is identified
            // by its path.
            Transform.AttachObject(dragged.Path, new AttachmentTarget(bone.AnchorId, bone.Path));
        }
    }

    private void OnTransformResetAllClicked(object sender, RoutedEventArgs e) => Transform.ResetAll();

    private async void OnTransformResetEverythingClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // A null plan means nothing to reset and no dialog is shown; otherwise the plan is a
            // count, e.g. 1 selects the singular body, while 3 is formatted into the "many" body.
            if (Transform.PlanResetEverything() is not { } dirty) return;
            if (await ConfirmAsync(
                _strings["Transform_ResetEverythingDialogTitle"],
                dirty == 1
                    ? _strings["Transform_ResetEverythingDialogBodyOne"]
                    : _strings.Format("Transform_ResetEverythingDialogBodyManyFormat", dirty),
                _strings["Transform_ResetEverythingDialogPrimary"],
                _strings["Transform_ResetEverythingDialogKeep"]))
                Transform.ResetEverything();
        }
        catch (Exception) { }
    }

    private void OnTransformEditInsteadClicked(object sender, RoutedEventArgs e) => Transform.EditInstead();

    private void OnTransformBreadcrumbClicked(object sender, RoutedEventArgs e) =>
        Transform.SelectBreadcrumb();

    private void OnTransformAttachPicked(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox box) Transform.PickAttachRow(box.SelectedIndex);
    }

    private void OnEquippedAttachPicked(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox { DataContext: CustomizeAttachmentViewModel row } box)
            row.Pick(box.SelectedIndex);
    }

    private void OnTransformAddAnchorClicked(object sender, RoutedEventArgs e) => Transform.AddAnchor();

    private async void OnTransformDeleteAnchorClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // A null plan means the anchor has no dependents, so it is deleted at once without
            // asking.
            if (Transform.PlanDeleteAnchor() is not { } deletion)
            {
                Transform.DeleteAnchor();
                return;
            }
            // The body lists the dependents joined by ", ", e.g. two dependents A and B give "A,
            // B"; detach-and-delete runs only when the dialog returns true.
            if (await ConfirmAsync(
                _strings.Format("Transform_DeleteAnchorDialogTitleFormat", deletion.AnchorName),
                _strings.Format("Transform_DeleteAnchorDialogBodyFormat", string.Join(", ", deletion.Dependents)),
                _strings["Transform_DeleteAnchorDialogPrimary"]))
                await Transform.DetachAndDeleteAnchorAsync();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// The anchor name is committed three ways: on losing focus, on Enter, and on text changes made
    /// while the box is unfocused.
    /// </summary>
    private void OnTransformAnchorNameLostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox box) Transform.RenameAnchor(box.Text);
    }

    private void OnTransformAnchorNameTextChanged(object sender, TextChangedEventArgs e)
    {
        // Text changes while the box has focus come from typing and are skipped, so a rename is
        // not sent for every keystroke.
        if (sender is not TextBox { FocusState: FocusState.Unfocused }) return;
        if (sender is TextBox box) Transform.RenameAnchor(box.Text);
    }

    private void OnTransformAnchorNameKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter && sender is TextBox box)
        {
            Transform.RenameAnchor(box.Text);
            // Marking Enter handled stops it from travelling further once the name has been
            // committed.
            e.Handled = true;
        }
    }

    private void OnTransformAddSocketClicked(object sender, RoutedEventArgs e) => Transform.AddSocket();
    private void OnTransformDeleteSocketClicked(object sender, RoutedEventArgs e) => Transform.DeleteSocket();
    private void OnTransformRemoveSocketClicked(object sender, RoutedEventArgs e) => Transform.RemoveShippedSocket();
    private void OnTransformRestoreSocketClicked(object sender, RoutedEventArgs e) =>
        Transform.RestoreShippedSocket();

    private async void OnTransformAddStandardSocketsClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Needs a selected avatar and a non-null plan; without either, no dialog is shown.
            if (Transform.SelectedAvatar is not { } project) return;
            if (await Transform.PlanStandardSocketsAsync() is not { } plan) return;
            // The dialog is seeded with the plan and the project's StandardSocketSet; XamlRoot
            // must be set for a ContentDialog to be shown in WinUI 3.
            var dialog = new StandardSocketsDialog(_strings, plan, project.StandardSocketSet)
                { XamlRoot = XamlRoot };
            // Only a Primary result adds sockets, using whatever the dialog holds in Result.
            if (await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary) return;
            await Transform.AddStandardSocketsAsync(dialog.Result);
        }
        catch (Exception ex)
        {
            // Failures are surfaced through the view model's error text and open flag instead of
            // propagating out of the async void handler.
            Transform.ErrorText = Transform.DescribeError(ex);
            Transform.IsErrorOpen = true;
        }
    }

    private async void OnTransformRemoveStandardSocketsClicked(object sender, RoutedEventArgs e)
    {
        try { await Transform.RemoveStandardSocketsAsync(); }
        catch (Exception ex)
        {
            Transform.ErrorText = Transform.DescribeError(ex);
            Transform.IsErrorOpen = true;
        }
    }

    private void OnTransformRemovePlugClicked(object sender, RoutedEventArgs e) => Transform.RemoveShippedPlug();
    private void OnTransformRestorePlugClicked(object sender, RoutedEventArgs e) =>
        Transform.RestoreShippedPlug();
    private void OnTransformPlugAxisClicked(object sender, RoutedEventArgs e) => Transform.AdjustPlugAxis();
    private void OnTransformPlugPoseResetClicked(object sender, RoutedEventArgs e) => Transform.ResetPlugPose();

    private void OnTransformPlugSettingResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: PlugSettingHeaderViewModel header })
            Transform.ResetPlugSetting(header.Setting);
    }

    private async void OnTransformMatchLollipopSkinClicked(object sender, RoutedEventArgs e)
    {
        try { await Transform.MatchLollipopSkinAsync(); }
        catch (Exception ex)
        {
            Transform.ErrorText = Transform.DescribeError(ex);
            Transform.IsErrorOpen = true;
        }
    }

    private void OnLollipopColorFlyoutOpening(object sender, object e)
    {
        // The picker is seeded with the well's current color every time the flyout opens, so
        // earlier unsaved edits are not shown.
        if (sender is Flyout { Content: WheelColorPicker { Tag: LollipopColorWellViewModel well } picker })
            picker.Seed(well.Color);
    }

    private async void OnLollipopColorFlyoutClosed(object sender, object e)
    {
        // Edits made while the flyout is open go through EditLollipopColor; they are committed
        // together only when it closes.
        try { await Transform.CommitLollipopColorsAsync(); }
        catch (Exception ex)
        {
            Transform.ErrorText = Transform.DescribeError(ex);
            Transform.IsErrorOpen = true;
        }
    }

    private void OnLollipopColorEdited(WheelColorPicker sender, Color color)
    {
        if (sender.Tag is LollipopColorWellViewModel well) Transform.EditLollipopColor(well, color);
    }

    private void OnTransformSocketNameLostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox box) Transform.RenameSocket(box.Text);
    }

    private void OnTransformSocketNameTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox { FocusState: FocusState.Unfocused }) return;
        if (sender is TextBox box) Transform.RenameSocket(box.Text);
    }

    private void OnTransformSocketNameKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter && sender is TextBox box)
        {
            Transform.RenameSocket(box.Text);
            e.Handled = true;
        }
    }

    private void OnTransformSocketMenuNameLostFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBox box) Transform.CommitSocketMenuName(box.Text);
    }

    private void OnTransformSocketMenuNameTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox { FocusState: FocusState.Unfocused }) return;
        if (sender is TextBox box) Transform.CommitSocketMenuName(box.Text);
    }

    private void OnTransformSocketMenuNameKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter && sender is TextBox box)
        {
            Transform.CommitSocketMenuName(box.Text);
            e.Handled = true;
        }
    }

    private void OnTransformSocketSettingResetClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: SocketSettingHeaderViewModel header })
            Transform.ResetSocketSetting(header.Setting);
    }

    private async void OnTransformSocketIconClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Project textures and thumbnails, the texture library and thumbnails come from
            // Abilities; the third argument is an empty array.
            var sources = new TexturePickerSources(
                Abilities.GetProjectTexturesAsync,
                Abilities.GetProjectThumbnailAsync,
                Array.Empty<string>(),
                Abilities.TextureLibrary,
                Abilities.Thumbnails,
                null!);
            var pick = await TexturePickerDialog.PickAsync(XamlRoot, _strings, sources, string.Empty);
            // Each pick kind is turned into a file path; any other result gives null and leaves
            // the socket icon unchanged.
            var path = pick switch
            {
                TexturePick.ProjectAsset project => Abilities.ResolveProjectTexturePath(project.AssetPath),
                TexturePick.FromLibrary lib => Abilities.TextureLibrary.FilePath(lib.Texture),
                TexturePick.FromDisk disk => disk.Path,
                _ => null,
            };
            if (path is not null)
                Transform.SetSocketIcon(path);
        }
        catch (Exception) { }
    }

    private void OnTransformSocketIconClearClicked(object sender, RoutedEventArgs e)
    {
        Transform.ClearSocketIcon();
    }

    private void RefreshTransformToolbar()
    {
        // The toolbar is visible only while the Transform panel is active and the view model
        // reports streaming.
        TransformToolbar.Visibility = Transform.IsPanelActive && Vm.IsStreaming
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Every Control in the toolbar panel gets the general modify reason first.
        var transformWhyNot = Vm.ModifyWhyNot;
        foreach (var item in TransformToolbarPanel.Children.OfType<Control>())
            DisabledReason.SetText(item, transformWhyNot);
        // The scale button's reason is then overwritten with one that also accounts for
        // ScaleModeAvailable, so this must run after the loop.
        DisabledReason.SetText(TransformModeScaleButton,
            ReasonText.Of(StudioWhyNot.SizeMode(Vm.ModifyBlock, Transform.ScaleModeAvailable), _strings));
    }

    private void OnTransformModeClick(object sender, RoutedEventArgs e)
    {
        // Maps the button's Tag string, e.g. "Scale" to BridgeGizmoMode.Scale; a missing or
        // unknown Tag falls back to Move.
        Transform.GizmoMode = (string?)((FrameworkElement)sender).Tag switch
        {
            "Rotate" => BridgeGizmoMode.Rotate,
            "Scale" => BridgeGizmoMode.Scale,
            "All" => BridgeGizmoMode.All,
            "Surface" => BridgeGizmoMode.Surface,
            _ => BridgeGizmoMode.Move,
        };
        // Called after the view model changes so the toolbar reflects the new mode.
        MirrorGizmoChoice();
    }

    private void OnTransformSpaceClick(object sender, RoutedEventArgs e)
    {
        // Any Tag other than "World", including none, selects Local space.
        Transform.GizmoSpace = (string?)((FrameworkElement)sender).Tag == "World"
            ? BridgeGizmoSpace.World
            : BridgeGizmoSpace.Local;
        MirrorGizmoChoice();
    }

    private void OnTransformPivotClick(object sender, RoutedEventArgs e)
    {
        // Any Tag other than "Origin", including none, selects the Center pivot.
        Transform.GizmoPivot = (string?)((FrameworkElement)sender).Tag == "Origin"
            ? BridgeGizmoPivot.Origin
            : BridgeGizmoPivot.Center;
        MirrorGizmoChoice();
    }
    #endregion
}
