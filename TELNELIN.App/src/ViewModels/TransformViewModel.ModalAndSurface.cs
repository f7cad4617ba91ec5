/*
 * Handles the viewport-facing side of the transform panel: modal transform readouts, drag results
 * coming back from the viewport, local/world conversions through the bridge, surface-placement
 * settings and the attachables list. Modal calls and conversions go through `_bridge` and turn
 * `BridgeException` into a null or empty result instead of throwing. A drag result is offered to
 * the anchor handler, then the socket handler, and otherwise becomes a transform override, after
 * which the panel's groups are reloaded. World-space conversions run asynchronously, and each
 * group's `ConversionToken` lets only the newest reply land. Surface settings come from the saved
 * override, then a per-path session cache, then defaults, and `_loadingSurface` keeps loaded
 * values from being written back as edits.
 */
using System.ComponentModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// A null amount is passed to the bridge unchanged; an unavailable editor or a bridge failure
    /// yields null instead of an exception.
    /// </summary>
    public Task<BridgeViewportModalState?> SetModalValueAsync(double? amount)
        => ModalCallAsync(() => _bridge.SetViewportModalValueAsync(amount));

    /// <summary>
    /// A null result means either no editor or a `BridgeException`, and callers cannot tell which;
    /// other exception types still propagate.
    /// </summary>
    private async Task<BridgeViewportModalState?> ModalCallAsync(
        Func<Task<BridgeViewportModalState?>> call)
    {
        if (!_editorAvailable)
        {
            return null;
        }

        try
        {
            return await call();
        }
        catch (BridgeException)
        {
            return null;
        }
    }

    public void ModalChanged(ViewportModalStatus? status)
    {
        ModalStatus = status;
    }

    [ObservableProperty]
    public partial ViewportModalStatus? ModalStatus { get; set; }

    public Visibility ModalVisibility
        => ModalStatus is not null ? Visibility.Visible : Visibility.Collapsed;

    public string ModalReadoutText
    {
        get
        {
            if (ModalStatus is not { } status)
            {
                return string.Empty;
            }

            // Any kind other than Move or Rotate, scale included, falls to the scale text.
            var verb = _strings[status.Kind switch
            {
                BridgeModalKind.Move => "Transform_ModalMoveText",
                BridgeModalKind.Rotate => "Transform_ModalRotateText",
                _ => "Transform_ModalScaleText",
            }];

            var readout = verb;
            if (status.Axis is { } axis)
            {
                // A plane constraint names the axes that remain free: the locked axis is filtered
                // out and the other letters are joined in ascending enum value order. For example,
                // with X, Y and Z, a plane locked on Z reads as the X and Y letters.
                var names = status.Plane
                    ? string.Concat(
                        Enum.GetValues<BridgeModalAxis>().Where(a => a != axis).Select(AxisLetter))
                    : AxisLetter(axis);
                // A plane uses the plane format whatever the kind; a single axis reads as "around"
                // for rotate and "along" for move and scale.
                readout = _strings.Format(
                    status.Plane
                        ? "Transform_ModalPlaneFormat"
                        : status.Kind == BridgeModalKind.Rotate
                            ? "Transform_ModalAroundFormat"
                            : "Transform_ModalAlongFormat",
                    verb,
                    names);
                // The world/own-axes suffix is added only when an axis constraint exists.
                readout = _strings.Format(
                    "Transform_ModalSpaceFormat",
                    readout,
                    _strings[status.Space == BridgeGizmoSpace.World
                        ? "Transform_ModalWorldAxesText"
                        : "Transform_ModalOwnAxesText"]);
            }
            else if (status.Amount is not null && status.Kind == BridgeModalKind.Move)
            {
                // An unconstrained move with a numeric amount is shown as along X.
                readout = _strings.Format(
                    "Transform_ModalAlongFormat", verb, AxisLetter(BridgeModalAxis.X));
            }

            // An empty typed string leaves the readout as it is; otherwise the typed characters
            // are appended.
            return status.Typed.Length > 0
                ? _strings.Format("Transform_ModalTypedFormat", readout, status.Typed)
                : readout;
        }
    }

    /// <summary>
    /// Every value other than X and Y maps to the Z letter.
    /// </summary>
    private string AxisLetter(BridgeModalAxis axis) => _strings[axis switch
    {
        BridgeModalAxis.X => "Transform_ModalAxisXLetter",
        BridgeModalAxis.Y => "Transform_ModalAxisYLetter",
        _ => "Transform_ModalAxisZLetter",
    }];

    public void ApplyDragResult(BridgeDragTransform result)
    {
        // A missing position, rotation or scale stays null, so that component is left untouched by
        // the overload.
        ArgumentNullException.ThrowIfNull(result);
        ApplyDragResult(
            result.Path,
            result.Position is { } p ? Vector(p) : null,
            result.Rotation is { } r ? Vector(r) : null,
            result.Scale is { } s ? Vector(s) : null);
    }

    public void ClearSelection()
    {
        // The object path is cleared first, so either branch below reports a selection with no
        // object.
        SetSelectedObjectPath(null);

        if (SelectedBone is not null)
        {
            SelectedBone = null;
        }
        else
        {
            // With no bone selected, the viewport selection is raised directly so the viewport
            // still learns the selection is empty.
            RaiseViewportSelection();
        }
    }

    /// <summary>
    /// Nothing happens if there is no avatar, the path is empty, or all three components are null.
    /// </summary>
    public void ApplyDragResult(string path,
        TransformVector? position, TransformVector? rotation, TransformVector? scale)
    {
        var project = SelectedAvatar;
        if (project is null || string.IsNullOrEmpty(path)
            || (position is null && rotation is null && scale is null))
        {
            return;
        }

        // The order is anchors, then sockets, then owned paths. Only a path none of these claims
        // becomes a regular override.
        if (TryApplyAnchorDrag(path, position, rotation, scale))
        {
            return;
        }

        if (TryApplySocketDrag(path, position, rotation))
        {
            return;
        }

        // Owned paths that neither the anchor handler nor the socket handler took are never
        // recorded as overrides.
        if (OwnedObjectNames.IsOwnedPath(path))
        {
            return;
        }

        // A rig bone with an exactly matching path wins. The selected tree row is used only when
        // the dragged path is the current selection.
        var dragged = _bones?.Bones.FirstOrDefault(b => string.Equals(b.Path, path, StringComparison.Ordinal));
        var fromTreeRow = string.Equals(path, SelectedPath, StringComparison.Ordinal)
            ? SelectedRow()
            : null;
        var row = dragged ?? fromTreeRow;
        // If no override was stored, the node is not marked edited and the recipe refresh is
        // skipped.
        if (!UpsertOverride(project, path, row,
            dragged?.Name ?? ObjectDisplayName(path), position, rotation, scale))
        {
            return;
        }

        if (_nodesByPath.TryGetValue(path, out var node))
        {
            node.IsEdited = true;
        }
        AfterRecipeEdit();

        // The panel groups show only the selection, so a drag on any other path needs no reload.
        if (fromTreeRow is null)
        {
            return;
        }

        var dragRow = SelectedOverride();
        foreach (var group in Groups)
        {
            // Each group picks the dragged vector for its own component, and the scale group takes
            // the default arm.
            var value = group.Component switch
            {
                TransformComponent.Position => position,
                TransformComponent.Rotation => rotation,
                _ => scale,
            };
            if (group.Space == BridgeGizmoSpace.Local)
            {
                // Local groups can show the stored row and override directly, so they are reloaded
                // even if their component was not dragged.
                LoadGroup(group, fromTreeRow, dragRow);
                continue;
            }

            if (value is not null)
            {
                group.HasOverride = true;
                // World groups need a bridge conversion for display. The group's token discards
                // this reply if a newer conversion starts first.
                ShowInWorldAsync(group, value).FireAndForget("transform world readback");
            }
        }

        // Overrides may have been added, so the reset-all control has to re-evaluate its
        // visibility.
        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    private async Task ApplyWorldEditAsync(TransformGroupViewModel group,
        TransformVector world)
    {
        // The token and the selection are captured before the await, so a reply can be matched to
        // the state that requested it.
        var token = ++group.ConversionToken;
        var node = SelectedBone;
        var objectPath = _selectedObjectPath;

        if (SelectedAvatar is not { BaseInstanceName: { } root } project
            || SelectedPath is not { } path)
        {
            return;
        }

        var local = await ConvertAsync(group.Component, path, root, BridgeGizmoSpace.World, world,
            showErrors: true);
        // The converted value is dropped if conversion failed, a newer conversion started, the
        // bone or object selection changed, or the avatar switched.
        if (local is null || token != group.ConversionToken
            || !IsStillSelected(node, objectPath)
            || SelectedAvatar?.Id != project.Id)
        {
            return;
        }

        ApplyGroupValue(group, local);
        // If the group was switched to Local while the conversion was running, the converted local
        // value is shown directly.
        if (group.Space == BridgeGizmoSpace.Local)
        {
            group.Load(local, group.HasOverride);
        }
    }

    /// <summary>
    /// This is the reverse of the world edit. Conversion errors are not shown, and the result is
    /// discarded if the group is no longer in World space.
    /// </summary>
    private async Task ShowInWorldAsync(TransformGroupViewModel group, TransformVector local)
    {
        var token = ++group.ConversionToken;
        var node = SelectedBone;
        var objectPath = _selectedObjectPath;

        if (SelectedAvatar is not { BaseInstanceName: { } root }
            || SelectedPath is not { } path)
        {
            return;
        }

        var world = await ConvertAsync(group.Component, path, root, BridgeGizmoSpace.Local, local,
            showErrors: false);
        if (world is null || token != group.ConversionToken || !IsStillSelected(node, objectPath)
            || group.Space != BridgeGizmoSpace.World)
        {
            return;
        }

        group.Load(world, group.HasOverride);
    }

    private async Task<TransformVector?> ConvertAsync(TransformComponent component,
        string? path, string? root, BridgeGizmoSpace from, TransformVector? value,
        bool showErrors)
    {
        // Callers must pass non-null value, path and root; the null-forgiving operators here and
        // below rely on that.
        var vector = new BridgeVector3(value!.X, value.Y, value.Z);
        BridgeConvertedTransform converted;

        try
        {
            // Only the vector matching the component is sent, as position or rotation; any other
            // component sends neither.
            converted = await _bridge.ConvertTransformAsync(
                root!,
                path!,
                from,
                component == TransformComponent.Position ? vector : null,
                component == TransformComponent.Rotation ? vector : null);
        }
        catch (BridgeException ex)
        {
            // The failure handler is told whether the path is still selected and whether errors
            // should be surfaced to the user.
            HandleReadFailure(
                ex, "convert", string.Equals(path, SelectedPath, StringComparison.Ordinal), showErrors);
            return null;
        }

        var result = component == TransformComponent.Position ? converted.Position : converted.Rotation;
        return result is not null ? Vector(result) : null;
    }

    private void RevealInTree(BoneNodeViewModel node)
    {
        if (_bones is null)
        {
            return;
        }

        // Parent paths are looked up so the walk can climb the chain from the node to its root.
        var byPath = _bones.Bones.ToDictionary(b => b.Path, StringComparer.Ordinal);
        // The walk ends at an empty parent path, or when a parent is not a known bone, because the
        // lookup then yields an empty string.
        for (var parent = node.Bone.ParentPath;
            parent.Length > 0;
            parent = byPath.TryGetValue(parent, out var parentBone) ? parentBone.ParentPath : string.Empty)
        {
            // Ancestors without a tree node are skipped, but the climb continues above them.
            if (_nodesByPath.TryGetValue(parent, out var parentNode))
            {
                parentNode.IsExpanded = true;
            }
        }
    }

    private void RaiseViewportSelection()
    {
        // While the panel is inactive, the viewport gets a null path and no markers, so it shows
        // no selection.
        var path = _panelActive ? SelectedPath : null;
        var markers = _panelActive
            ? new BridgeViewportMarkerSet(
                PrimaryOnly ? BridgeViewportMarkers.Primary : BridgeViewportMarkers.All,
                ShowItemBones)
            : BridgeViewportMarkerSet.None;
        ViewportSelectionChanged?.Invoke(this, new ViewportSelectionChangedEventArgs(path, markers));
        // After the event, surface settings, attachment state and the object row are refreshed in
        // that order to match the new selection.
        LoadSurfaceSettings();
        RefreshAttachment();
        SyncSelectedObjectRow();
    }

    [ObservableProperty]
    public partial int SurfaceUpIndex { get; set; }

    [ObservableProperty]
    public partial double SurfaceOffsetCm { get; set; }

    [ObservableProperty]
    public partial bool SurfaceKeepRotation { get; set; }

    public string? SurfaceTargetPath => SelectedPath;

    public Visibility SurfaceVisibility
        => GizmoMode == BridgeGizmoMode.Surface ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SurfaceSettingsVisibility
        => SurfaceReady ? Visibility.Visible : Visibility.Collapsed;

    public string SurfaceStateText => _strings[SurfaceTargetPath is null
        ? "Transform_SurfaceNoTargetText"
        : SurfaceTargetIsHumanoid
            ? "Transform_SurfaceHumanoidText"
            : SurfaceTargetIsLocked
                ? "Transform_SurfaceLockedText"
                : "Transform_SurfaceIntroText"];

    public string SurfaceTargetText => _strings.Format("Transform_SurfaceTargetFormat", SelectedBoneName);

    public string SurfaceOffsetText => _strings.Format("Transform_SurfaceOffsetFormat", SurfaceOffsetCm);

    /// <summary>
    /// The offset is converted from centimetres to metres, so 25 cm is sent as 0.25.
    /// </summary>
    public BridgeSurfaceOptions SurfaceOptions => new(
        SurfaceOffsetCm / 100,
        ToBridge(SurfaceUpAxisOf(SurfaceUpIndex)),
        SurfaceKeepRotation);

    private bool SurfaceTargetIsHumanoid => SelectedBone?.Bone.HumanBone is not null;

    private bool SurfaceReady
        => SurfaceTargetPath is not null && !SurfaceTargetIsHumanoid && !SurfaceTargetIsLocked;

    /// <summary>
    /// Index 1 maps to +Z and index 2 to −Y; index 0 and any out-of-range index map to +Y.
    /// </summary>
    private static SurfaceUpAxis SurfaceUpAxisOf(int index) => index switch
    {
        1 => SurfaceUpAxis.PlusZ,
        2 => SurfaceUpAxis.MinusY,
        _ => SurfaceUpAxis.PlusY,
    };

    private static BridgeSurfaceUp ToBridge(SurfaceUpAxis up) => up switch
    {
        SurfaceUpAxis.PlusZ => BridgeSurfaceUp.PlusZ,
        SurfaceUpAxis.MinusY => BridgeSurfaceUp.MinusY,
        _ => BridgeSurfaceUp.PlusY,
    };

    private void LoadSurfaceSettings()
    {
        // A socket selection starts from socket-specific defaults rather than the general ones.
        var defaults = SelectedBone is { IsSocket: true }
            ? SurfaceSettings.Socket
            : SurfaceSettings.Default;
        var settings = defaults;
        if (SurfaceTargetPath is { } path)
        {
            var recipe = SelectedAvatar?.TransformOverrides
                .FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));
            // A saved override for the path wins over the session cache, and the cache wins over
            // the defaults.
            settings = recipe is not null
                ? SurfaceSettings.Of(recipe)
                : _surfaceSettingsByPath.TryGetValue(path, out var session) ? session : defaults;
        }

        // `SurfaceEdited` returns early while this flag is set, so assigning loaded values is not
        // stored back as an edit. The `finally` block resets the flag even if an assignment
        // throws.
        _loadingSurface = true;
        try
        {
            SurfaceUpIndex = (int)settings.Up;
            // Stored offsets are in metres and shown in centimetres, so 0.25 is shown as 25.
            SurfaceOffsetCm = settings.Offset * 100;
            SurfaceKeepRotation = settings.KeepRotation;
        }
        finally
        {
            _loadingSurface = false;
        }

        OnPropertyChanged(nameof(SurfaceTargetText));
        OnPropertyChanged(nameof(SurfaceStateText));
        OnPropertyChanged(nameof(SurfaceSettingsVisibility));
        OnPropertyChanged(nameof(SurfaceOptions));
    }

    private void SurfaceEdited()
    {
        if (_loadingSurface || SurfaceTargetPath is not { } path)
        {
            return;
        }

        var settings = new SurfaceSettings(
            SurfaceUpAxisOf(SurfaceUpIndex),
            SurfaceOffsetCm / 100,
            SurfaceKeepRotation);
        // The session cache is updated even when no override exists yet, so the choice survives
        // moving away from this target and back.
        _surfaceSettingsByPath[path] = settings;

        if (SelectedAvatar is { } project
            && project.TransformOverrides.FirstOrDefault(
                o => string.Equals(o.Path, path, StringComparison.Ordinal)) is { } recipe)
        {
            recipe.SurfaceUp = settings.Up;
            recipe.SurfaceOffset = settings.Offset;
            recipe.SurfaceKeepRotation = settings.KeepRotation;
            try
            {
                // The stored recipe has already been changed at this point; if persisting fails,
                // the error is shown, and neither the cache nor the recipe is rolled back.
                _customization.UpsertTransformOverride(project.Id, recipe);
                RefreshSelectedFromStore();
            }
            catch (CustomizationException ex)
            {
                ShowError(ex, "edit");
            }
        }

        OnPropertyChanged(nameof(SurfaceOptions));
    }

    private async Task RefreshAttachablesAsync()
    {
        // Each refresh takes a new token, so a slower earlier reply cannot overwrite a newer one.
        var token = ++_attachablesToken;
        if (!_editorAvailable || SelectedAvatar is not { BaseInstanceName.Length: > 0 } project)
        {
            // With no editor or no base instance, the list is emptied and marked unread, and
            // object rows are rebuilt from that empty list.
            _attachables = Array.Empty<BridgeAttachmentInfo>();
            _attachablesRead = false;
            RefreshObjects();
            return;
        }

        IReadOnlyList<BridgeAttachmentInfo> attachables;
        try
        {
            attachables = await _bridge.ListAttachablesAsync(project.BaseInstanceName, string.Empty);
        }
        catch (BridgeException)
        {
            // A bridge failure keeps the previous list and its read flag unchanged.
            return;
        }

        if (UiEnded("transformAttachables") || token != _attachablesToken)
        {
            return;
        }

        // Carriers are captured before the list is replaced, so a selected object whose carrier
        // disappeared can be dropped.
        var previousCarriers = CarrierPaths();
        _attachables = attachables;
        _attachablesRead = true;
        if (HasObjectSelection)
        {
            DropGoneSelection(previousCarriers, CarrierPaths(),
                TransformReadFailures.RigPaths(_bones));
        }

        RefreshObjects();
        RefreshItemCarrier();
    }
}
