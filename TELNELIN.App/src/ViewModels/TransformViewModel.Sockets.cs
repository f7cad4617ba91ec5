/*
 * Edits sockets on the selected avatar for the transform editor. A selected socket is one of two
 * kinds. An owned socket is edited by cloning its Socket and passing the clone to UpdateSocket. A
 * shipped scene socket is edited through SocketOverride upserts and resets. Every write goes
 * through _customization: a CustomizationException is shown and stops the method, and otherwise
 * AfterRecipeEdit runs before chips, icon and editor properties refresh. LoadSocketSection and
 * LoadSocketSettings fill the editor, using _loadingSocket, _socketMenuNameLoaded and
 * _socketIconKey as shared guards, while AddSocketNodes and NearestShown place socket rows into
 * the bone tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel
{
    /// <summary>
    /// Deletes the selected owned socket, then selects the bone it hung on.
    /// </summary>
    public void DeleteSocket()
    {
        var project = SelectedAvatar;
        // The socket is captured before the delete so its BonePath is still known for the reselect
        // afterwards.
        var owned = OwnedSocket();
        if (project is null || owned is null) return;
        try { _customization.DeleteSocket(project.Id, owned.Id); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        AfterRecipeEdit();
        SelectByPath(owned.BonePath);
    }

    public void RemoveShippedSocket()
    {
        var project = SelectedAvatar;
        var node = SelectedBone;
        // Applies only to shipped sockets; owned ones are deleted instead. The row is not
        // reselected because a removed shipped socket keeps its badged row in the tree.
        if (project is null || node?.IsSocket != true || node.IsOwnedSocket) return;
        try { _customization.RemoveShippedSocket(project.Id, node.Path); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        AfterRecipeEdit();
    }

    public void RestoreShippedSocket()
    {
        var project = SelectedAvatar;
        var node = SelectedBone;
        // Restore needs a shipped socket that is currently marked removed.
        if (project is null || node?.IsSocket != true || node.IsOwnedSocket || !node.IsRemoved) return;
        try { _customization.RestoreShippedSocket(project.Id, node.Path); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        AfterRecipeEdit();
        // node was read before AfterRecipeEdit, so its Path stays usable here even if the tree is
        // rebuilt.
        SelectByPathWhenRead(node.Path);
    }

    public void CommitSocketMenuName(string? text)
    {
        // Trim('/') strips every leading and trailing slash, so "  /Hats// " becomes "Hats", and a
        // text of only slashes becomes empty.
        var name = (text ?? string.Empty).Trim().Trim('/').Trim();
        var project = SelectedAvatar;
        var node = SelectedBone;
        if (project is null || node?.IsSocket != true) return;
        try
        {
            if (OwnedSocket() is { } owned)
            {
                // An unchanged name writes nothing and only resets the box to the stored text.
                if (string.Equals(name, owned.MenuName, StringComparison.Ordinal))
                { SocketMenuName = owned.MenuName; return; }
                var updated = owned.Clone();
                updated.MenuName = name;
                _customization.UpdateSocket(project.Id, updated);
            }
            else
            {
                // The current effective name of a shipped socket comes from its override first,
                // then the scene name, then empty.
                var existing = SelectedSocketOverride()?.MenuName ?? SceneSocketAt(node.Path)?.Name ?? string.Empty;
                if (string.Equals(name, existing, StringComparison.Ordinal))
                { SocketMenuName = existing; return; }
                // The override carries only MenuName; ShippedValuesOf passes along the shipped
                // values for the upsert.
                _customization.UpsertSocketOverride(project.Id,
                    new SocketOverride { Path = node.Path, MenuName = name },
                    ShippedValuesOf(node.Path));
            }
        }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        // Setting the loaded marker and the box to the same value makes a later LoadSocketSettings
        // treat the box as unedited.
        _socketMenuNameLoaded = name;
        SocketMenuName = name;
        AfterRecipeEdit();
        RefreshSocketChips();
    }

    public void SetSocketIcon(string path)
    {
        // An empty string is not a valid icon here because WriteSocketIcon stores it for a shipped
        // socket to mean "no icon".
        ArgumentException.ThrowIfNullOrEmpty(path);
        WriteSocketIcon(path);
    }

    public void ClearSocketIcon()
    {
        // An owned socket clears to null. A shipped socket with an icon override drops that
        // override and falls back to the shipped icon. Otherwise an empty override hides the
        // shipped icon, as RefreshSocketIconImage loads nothing for an empty edited path.
        if (OwnedSocket() is not null) WriteSocketIcon(null);
        else if (SelectedSocketOverride()?.IconSourcePath is { Length: > 0 })
            ResetSocketSetting(SocketSetting.Icon);
        else WriteSocketIcon(string.Empty);
    }

    public void ResetSocketSetting(SocketSetting setting)
    {
        var project = SelectedAvatar;
        var node = SelectedBone;
        // Resetting one setting only makes sense for shipped sockets, since owned sockets have no
        // override.
        if (project is null || node?.IsSocket != true || node.IsOwnedSocket) return;
        try { _customization.ResetSocketSetting(project.Id, node.Path, setting); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        AfterRecipeEdit();
        // The editor is reloaded so the reset field shows the shipped value again.
        LoadSocketSettings();
    }

    private void WriteSocketSetting(SocketSetting setting)
    {
        // _loadingSocket is true only while LoadSocketSettings assigns the editor properties, so
        // those assignments are never written back as edits.
        if (_loadingSocket) return;
        var project = SelectedAvatar;
        var node = SelectedBone;
        if (project is null || node?.IsSocket != true) return;
        try
        {
            if (OwnedSocket() is { } owned)
            {
                var updated = owned.Clone();
                switch (setting)
                {
                    case SocketSetting.Deformation: updated.Deformation = SocketDeformation; break;
                    case SocketSetting.Mode: updated.Mode = ModeOf(SocketModeIndex); break;
                    case SocketSetting.LegacyCompatible: updated.LegacyCompatible = SocketLegacyCompatible; break;
                    case SocketSetting.MenuToggle: updated.MenuToggle = SocketMenuToggle; break;
                    case SocketSetting.IncludeInAuto: updated.IncludeInAuto = SocketIncludeInAuto; break;
                    // Settings outside these five, such as the icon or menu name, have their own
                    // write paths and are ignored here.
                    default: return;
                }
                _customization.UpdateSocket(project.Id, updated);
            }
            else
            {
                // A fresh override holding only the changed field is upserted, so fields edited
                // earlier are not overwritten by this write.
                var edit = new SocketOverride { Path = node.Path };
                switch (setting)
                {
                    case SocketSetting.Deformation: edit.Deformation = SocketDeformation; break;
                    case SocketSetting.Mode: edit.Mode = ModeOf(SocketModeIndex); break;
                    case SocketSetting.LegacyCompatible: edit.LegacyCompatible = SocketLegacyCompatible; break;
                    case SocketSetting.MenuToggle: edit.MenuToggle = SocketMenuToggle; break;
                    case SocketSetting.IncludeInAuto: edit.IncludeInAuto = SocketIncludeInAuto; break;
                    default: return;
                }
                _customization.UpsertSocketOverride(project.Id, edit, ShippedValuesOf(node.Path));
            }
        }
        catch (CustomizationException exception)
        {
            ShowError(exception, "sockets");
            // After a failed write the editor is reloaded, putting the control back to the stored
            // value.
            LoadSocketSettings();
            return;
        }
        AfterRecipeEdit();
        RefreshSocketChips();
    }

    private void WriteSocketIcon(string? path)
    {
        var project = SelectedAvatar;
        var node = SelectedBone;
        if (project is null || node?.IsSocket != true) return;
        try
        {
            if (OwnedSocket() is { } owned)
            {
                var updated = owned.Clone();
                // null clears an owned socket's icon. The override branch stores null as empty,
                // which RefreshSocketIconImage treats as an explicit blank icon.
                updated.IconSourcePath = path;
                _customization.UpdateSocket(project.Id, updated);
            }
            else
                _customization.UpsertSocketOverride(project.Id,
                    new SocketOverride { Path = node.Path, IconSourcePath = path ?? string.Empty }, null);
        }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return; }
        AfterRecipeEdit();
        RefreshSocketChips();
        RefreshSocketIconImage();
        OnPropertyChanged(nameof(SocketIconText));
        OnPropertyChanged(nameof(SocketIconClearVisibility));
    }

    // selected bone's settings into the editor, plus the effective MenuName pair
    // (keep a value typed-but-uncommitted across a recipe edit).
    private void LoadSocketSettings()
    {
        var node = SelectedBone;
        var isSocket = node?.IsSocket ?? false;
        var owned = OwnedSocket();
        // An override is only consulted for shipped sockets; an owned socket's own fields win
        // outright.
        var edit = isSocket && owned is null ? SelectedSocketOverride() : null;
        // isSocket being true implies node is not null.
        var shipped = isSocket ? SceneSocketAt(node!.Path) : null;
        var name = owned?.MenuName ?? edit?.MenuName ?? shipped?.Name ?? string.Empty;
        // keepMenuName is computed before anything changes. If the box still holds the last loaded
        // name, it is replaced with the new effective name. If the user typed "Hat" over a loaded
        // "Hats" without committing, "Hat" survives the reload.
        var keepMenuName = string.Equals(SocketMenuName, _socketMenuNameLoaded, StringComparison.Ordinal);
        _loadingSocket = true;
        try
        {
            // Each field is resolved as owned value, then override, then shipped, then true.
            SocketDeformation = owned?.Deformation ?? edit?.Deformation ?? shipped?.Deformation ?? true;
            // Mode falls back to IndexOf with the shipped mode, which may be null.
            SocketModeIndex = (owned?.Mode ?? edit?.Mode) is { } mode ? IndexOf(mode) : IndexOf(shipped?.Mode);
            SocketLegacyCompatible = owned?.LegacyCompatible ?? edit?.LegacyCompatible ?? shipped?.LegacyCompatible ?? true;
            SocketMenuToggle = owned?.MenuToggle ?? edit?.MenuToggle ?? shipped?.MenuToggle ?? true;
            SocketIncludeInAuto = owned?.IncludeInAuto ?? edit?.IncludeInAuto ?? shipped?.IncludeInAuto ?? true;
            if (keepMenuName) SocketMenuName = name;
            // The loaded marker is updated even when typed text is kept, so the box stays marked
            // as edited.
            _socketMenuNameLoaded = name;
        }
        finally { _loadingSocket = false; }
        RefreshSocketChips();
        RefreshSocketIconImage();
        OnPropertyChanged(nameof(SocketModeVisibility));
        OnPropertyChanged(nameof(SocketMenuNameVisibility));
        OnPropertyChanged(nameof(SocketModeHintText));
        OnPropertyChanged(nameof(SocketModeHintVisibility));
        OnPropertyChanged(nameof(SocketIconText));
        OnPropertyChanged(nameof(SocketIconClearVisibility));
        OnPropertyChanged(nameof(SocketPassthroughText));
        OnPropertyChanged(nameof(SocketPassthroughVisibility));
    }

    private void RefreshSocketIconImage()
    {
        // The key pairs the icon source kind with its path. An override with an empty path gets
        // the key "edit:" and no file, so no image.
        var key = string.Empty;
        string? file = null, asset = null;
        if (SelectedBone is { IsSocket: true } node)
        {
            if (OwnedSocket() is { } owned)
            {
                key = "owned:" + owned.IconSourcePath;
                file = owned.IconSourcePath;
            }
            else if (SelectedSocketOverride()?.IconSourcePath is { } edited)
            {
                key = "edit:" + edited;
                if (edited.Length > 0) file = edited;
            }
            else if (SceneSocketAt(node.Path)?.IconPath is { Length: > 0 } shipped)
            {
                key = "shipped:" + shipped;
                asset = shipped;
            }
        }
        // An unchanged key skips the reload, so repeated refreshes do not restart thumbnail loads.
        if (string.Equals(key, _socketIconKey, StringComparison.Ordinal)) return;
        _socketIconKey = key;
        // The old image is cleared at once, so nothing stale shows while the new thumbnail loads
        // or if none exists.
        SocketIconImage = null;
        if (_thumbnails is not null && (file is not null || asset is not null))
            LoadSocketIconImageAsync(key, file, asset).FireAndForget("socket icon thumbnail");
    }

    private async System.Threading.Tasks.Task LoadSocketIconImageAsync(string key, string? file, string? assetPath)
    {
        try
        {
            // A shipped asset path is thumbnailed through the avatar. A local file path is used
            // only if the file exists on disk. Both use a size of 48.
            string? path = assetPath is not null && SelectedAvatar is { } avatar
                ? await _thumbnails!.GetThumbnailAsync(avatar.Id, assetPath, 48)
                : file is not null && System.IO.File.Exists(file)
                    ? await _thumbnails!.GetFileThumbnailAsync(file, 48)
                    : null;
            // The result is applied only if the UI is still running and _socketIconKey still
            // equals this load's key, so a slow load for a previous selection is dropped.
            if (path is not null && !UiEnded("socketIcon") &&
                string.Equals(key, _socketIconKey, StringComparison.Ordinal))
                SocketIconImage = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path));
        }
        catch (Exception e) when (e is System.IO.IOException or UriFormatException) { }
    }

    private void RefreshSocketChips()
    {
        var node = SelectedBone;
        // Only shipped sockets with an override can show edited chips; owned sockets and plain
        // bones show none.
        var edit = node is { IsSocket: true, IsOwnedSocket: false } ? SelectedSocketOverride() : null;
        foreach (var header in SocketSettingHeaders)
            header.IsEdited = edit?.Has(header.Setting) ?? false;
        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    private void LoadSocketSection()
    {
        SocketName = OwnedSocket()?.Name ?? string.Empty;
        // Marking the current box text as loaded makes keepMenuName true, so selecting a socket
        // always replaces the menu name box with that socket's name.
        _socketMenuNameLoaded = SocketMenuName;
        LoadSocketSettings();
        OnPropertyChanged(nameof(SocketsSectionVisibility));
        OnPropertyChanged(nameof(AddSocketVisibility));
        OnPropertyChanged(nameof(RemoveStandardSocketsVisibility));
        OnPropertyChanged(nameof(SocketEditVisibility));
        OnPropertyChanged(nameof(OwnedSocketVisibility));
        OnPropertyChanged(nameof(ShippedSocketVisibility));
        OnPropertyChanged(nameof(RemoveSocketVisibility));
        OnPropertyChanged(nameof(RestoreSocketVisibility));
        OnPropertyChanged(nameof(SocketSettingsVisibility));
        OnPropertyChanged(nameof(SocketTitle));
        OnPropertyChanged(nameof(SocketOnBoneText));
        OnPropertyChanged(nameof(SocketStateText));
        OnPropertyChanged(nameof(SocketStateVisibility));
        OnPropertyChanged(nameof(ScaleModeAvailable));
        // When scale is not available, the gizmo leaves Scale mode rather than stay in a mode it
        // cannot use.
        if (!ScaleModeAvailable && GizmoMode == BridgeGizmoMode.Scale)
            GizmoMode = BridgeGizmoMode.Rotate;
    }

    private bool SelectedOwnedSocketIsMoved()
        => OwnedSocket() is { } socket &&
           (!IsIdentity(socket, TransformComponent.Position) || !IsIdentity(socket, TransformComponent.Rotation));

    /// <summary>
    /// Fills the transform rows for an owned socket. World rows show the bone's world pose, or its
    /// local values when the world pose is missing. Local rows show a copy of the socket's stored
    /// offset. Scale rows show One and are never marked overridden.
    /// </summary>
    private void LoadSocketRows(BoneNodeViewModel node)
    {
        if (OwnedSocket() is not { } socket) return;
        var bone = node.Bone;
        foreach (var group in Groups)
        {
            var world = group.Space == BridgeGizmoSpace.World;
            var value = group.Component switch
            {
                TransformComponent.Position => world ? Vector(bone.WorldPosition ?? bone.Position) : socket.Position.Copy(),
                TransformComponent.Rotation => world ? Vector(bone.WorldRotation ?? bone.Rotation) : socket.Rotation.Copy(),
                _ => TransformVector.One(),
            };
            group.Load(value, group.Component != TransformComponent.Scale && !IsIdentity(socket, group.Component));
        }
        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    private void ApplySocketValue(TransformGroupViewModel group, TransformVector value)
    {
        // Scale has no meaning for sockets, so scale edits are ignored.
        if (SelectedBone is not { } node || OwnedSocket() is not { } owned ||
            group.Component == TransformComponent.Scale) return;
        var updated = owned.Clone();
        if (group.Component == TransformComponent.Position) updated.Position = value;
        else updated.Rotation = value;
        if (!WriteSocket(updated, node)) return;
        // HasOverride changes only after a successful write.
        group.HasOverride = !IsIdentity(updated, group.Component);
        AfterRecipeEdit();
    }

    private void ResetSocketComponent(TransformGroupViewModel group)
    {
        if (SelectedBone is not { } node || OwnedSocket() is not { } owned || group.Component == TransformComponent.Scale)
            return;
        var updated = owned.Clone();
        // Only the chosen component is zeroed; the other keeps its current value.
        if (group.Component == TransformComponent.Position) updated.Position = TransformVector.Zero();
        else updated.Rotation = TransformVector.Zero();
        if (!WriteSocket(updated, node)) return;
        LoadResetTarget(group, TransformVector.Zero());
        AfterRecipeEdit();
    }

    private void ResetOwnedSocket()
    {
        if (SelectedBone is not { } node || OwnedSocket() is not { } socket) return;
        // Zeroes both position and rotation in one write, then resets every non-scale row.
        if (!WriteOwnedSocketHome(socket, node)) return;
        foreach (var group in Groups.Where(group => group.Component != TransformComponent.Scale))
            LoadResetTarget(group, TransformVector.Zero());
        AfterRecipeEdit();
    }

    private void ResetOwnedSocketById(Guid id)
    {
        var project = SelectedAvatar;
        if (project?.Sockets.FirstOrDefault(s => s.Id == id) is not { } socket) return;
        // The socket may have no tree row; node is then null and WriteSocket skips the row
        // refresh.
        _nodesByPath.TryGetValue(OwnedSocketScenePath(socket), out var node);
        if (WriteOwnedSocketHome(socket, node)) AfterRecipeEdit();
    }

    // back to the socket's home on its parent bone.
    private bool WriteOwnedSocketHome(Socket socket, BoneNodeViewModel? node)
    {
        // The clone keeps all other fields and changes only position and rotation.
        var updated = socket.Clone();
        updated.Position = TransformVector.Zero();
        updated.Rotation = TransformVector.Zero();
        return WriteSocket(updated, node);
    }

    /// <summary>
    /// Same test as SelectedOwnedSocketIsMoved, but for any socket rather than the selected one.
    /// </summary>
    private static bool IsOwnedSocketMoved(Socket socket)
        => !IsIdentity(socket, TransformComponent.Position) ||
           !IsIdentity(socket, TransformComponent.Rotation);

    private bool ResetShippedSocketEdits()
    {
        var project = SelectedAvatar;
        var node = SelectedBone;
        // Returns false when nothing is there to reset. This method does not call AfterRecipeEdit
        // itself; the bool tells the caller whether the override was removed.
        if (project is null || node?.IsSocket != true || node.IsOwnedSocket || SelectedSocketOverride() is null) return false;
        try { _customization.ResetSocketOverride(project.Id, node.Path); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return false; }
        return true;
    }

    private bool TryApplySocketDrag(string path, TransformVector? position, TransformVector? rotation)
    {
        var project = SelectedAvatar;
        // false means the path is not an owned socket. true means the drag was taken here, even if
        // the write then failed.
        if (project is null || OwnedSocketAt(project, path) is not { } socket) return false;
        var updated = socket.Clone();
        // A null position or rotation keeps the stored value, so a drag can move either part
        // alone.
        updated.Position = position ?? updated.Position;
        updated.Rotation = rotation ?? updated.Rotation;
        _nodesByPath.TryGetValue(path, out var node);
        if (!WriteSocket(updated, node)) return true;
        AfterRecipeEdit();
        if (SelectedBone is { } selected && string.Equals(selected.Path, path, StringComparison.Ordinal))
        {
            foreach (var group in Groups)
            {
                var raw = group.Component switch
                {
                    TransformComponent.Position => position,
                    TransformComponent.Rotation => rotation,
                    _ => null,
                };
                // Only world-space rows need the async world readback; scale rows get a null raw
                // value and are skipped.
                if (group.Space != BridgeGizmoSpace.World || raw is null) continue;
                group.HasOverride = true;
                ShowInWorldAsync(group, raw).FireAndForget("transform world readback");
            }
            // Local rows are reloaded from the stored socket in one pass.
            if (Groups.Any(g => g.Space == BridgeGizmoSpace.Local)) LoadSocketRows(selected);
        }
        return true;
    }

    private bool WriteSocket(Socket updated, BoneNodeViewModel? node)
    {
        var project = SelectedAvatar;
        if (project is null) return false;
        try { _customization.UpdateSocket(project.Id, updated); }
        catch (CustomizationException exception) { ShowError(exception, "sockets"); return false; }
        if (node is not null)
            node.Bone = OwnedSocketRow(updated, SceneSocket(updated.Id), node.Bone.Depth);
        return true;
    }

    // every socket path in this avatar: scene sockets, owned ones and removed shipped ones.
    private System.Collections.Generic.HashSet<string> SocketPaths(BridgeBoneList list)
    {
        var result = new System.Collections.Generic.HashSet<string>(
            list.Sockets.Select(s => s.Path), StringComparer.Ordinal);
        if (SelectedAvatar is { } avatar)
        {
            result.UnionWith(avatar.Sockets.Select(OwnedSocketScenePath));
            result.UnionWith(avatar.SocketOverrides
                .Where(o => o.Removed == true).Select(o => o.Path));
        }
        return result;
    }

    private BoneNodeViewModel? AddSocketNodes(BridgeBoneList list,
        Dictionary<string, BridgeBone> byPath, Dictionary<string, BoneNodeViewModel> nodes,
        List<BoneNodeViewModel> roots, Dictionary<BoneNodeViewModel, int> inserted,
        string? selectedPath, Guid? selectedSocketId)
    {
        BoneNodeViewModel? selected = null;
        // The signature is recorded before the avatar check, so it is updated even when no avatar
        // is selected.
        _socketSignature = SocketSignature(SelectedAvatar);
        if (SelectedAvatar is not { } project) return null;
        // Entries are added or overwritten by path; existing entries are not cleared here.
        foreach (var info in list.Sockets) _sceneSocketsByPath[info.Path] = info;
        // shipped sockets this avatar removed: the row stays, badged, so Restore
        // works and the state is visible.
        var removedPaths = new System.Collections.Generic.HashSet<string>(
            project.SocketOverrides.Where(o => o.Removed == true).Select(o => o.Path),
            StringComparer.Ordinal);
        var roleLabel = _strings["Transform_SocketRole"];
        // an owned socket nests under its nearest shown parent bone.
        foreach (var owned in project.Sockets)
        {
            // info may be null when the scene has no socket for this id yet; the row is still
            // built.
            var info = SceneSocketOf(list, owned.Id);
            var parent = NearestShown(owned.BonePath, byPath, nodes);
            var node = new BoneNodeViewModel(
                OwnedSocketRow(owned, info, (parent?.Bone.Depth ?? 0) + 1),
                roleLabel, false, false, null, true, owned.Id);
            InsertNode(node, parent);
            // Matching by id as well as path lets an owned socket be reselected when its path
            // differs from selectedPath.
            if (!string.Equals(node.Path, selectedPath, StringComparison.Ordinal) && owned.Id != selectedSocketId) continue;
            selected = node;
        }
        // Shipped rows come from scene sockets not owned by the avatar, plus removed paths that
        // are not scene bones, with duplicates merged.
        foreach (var path in list.Sockets.Where(s => !s.Owned).Select(s => s.Path)
                     .Concat(removedPaths.Where(path => !list.Bones.Any(b => string.Equals(b.Path, path, StringComparison.Ordinal))))
                     .Distinct(StringComparer.Ordinal))
        {
            _sceneSocketsByPath.TryGetValue(path, out var info);
            // A removed socket absent from the scene has no info, so its parent is derived from
            // the path string.
            var parent = NearestShown(info?.BonePath ?? ParentOfPath(path), byPath, nodes);
            var node = new BoneNodeViewModel(
                ShippedSocketRow(path, info, parent?.Path ?? string.Empty, (parent?.Bone.Depth ?? 0) + 1),
                roleLabel, false, false, null, true) { IsRemoved = removedPaths.Contains(path) };
            InsertNode(node, parent);
            // If several rows match, the last one wins.
            if (string.Equals(node.Path, selectedPath, StringComparison.Ordinal)) selected = node;
        }
        return selected;

        // A socket row goes in after the anchors and sockets already placed under its parent, ahead
        // of the bone children, as the anchor rows do; with no shown parent it is a root.
        void InsertNode(BoneNodeViewModel node, BoneNodeViewModel? parent)
        {
            nodes[node.Path] = node;
            if (parent is null)
            {
                roots.Add(node);
                return;
            }

            // inserted counts the socket rows already placed at the front of each parent; a
            // missing entry gives 0. Two sockets under one bone go in at index 0 and then 1, ahead
            // of that bone's children.
            inserted.TryGetValue(parent, out var index);
            parent.Children.Insert(index, node);
            inserted[parent] = index + 1;
        }
    }

    private static BoneNodeViewModel? NearestShown(
        string start, Dictionary<string, BridgeBone> byPath, Dictionary<string, BoneNodeViewModel> nodes)
    {
        // A null start is treated as empty and returns null.
        var path = start ?? string.Empty;
        while (path.Length > 0)
        {
            if (nodes.TryGetValue(path, out var node)) return node;
            // The walk climbs with a known bone's ParentPath, or by trimming the path string,
            // until it finds a shown node or the path runs out.
            path = byPath.TryGetValue(path, out var bone) ? bone.ParentPath : ParentOfPath(path);
        }
        return null;
    }
}
