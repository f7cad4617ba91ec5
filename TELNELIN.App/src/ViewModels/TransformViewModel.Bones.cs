using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Customization;
using TELNELIN.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel
{
    /// <summary>
    /// Reads the avatar's bones and humanoid mapping from the editor.
    /// </summary>
    private async Task RefreshBonesAsync(bool reloadRows = false)
    {
        // Each call takes a new token, so only the latest refresh may apply its answer; an earlier
        // one finishing later sees a higher token and drops out.
        var token = ++_bonesRefreshToken;
        var project = SelectedAvatar;
        var root = project?.BaseInstanceName;
        // With no avatar, no instance name or no editor there is nothing to read, but the gates
        // still update so the loading notice matches the new selection.
        if (project is null || root is null || !_editorAvailable)
        {
            UpdateGates();
            return;
        }
        BridgeBoneList bones;
        try
        {
            bones = await _bridge.ListBonesAsync(root, true);
        }
        catch (BridgeException e)
        {
            // A stale answer must not pin the just-switched-to avatar's list to the old rig.
            if (token == _bonesRefreshToken)
            {
                HandleReadFailure(e, "rigRead", onSelection: false,
                    showErrors: true);
                UpdateGates();
            }
            return;
        }
        // The rig answer can arrive after the view has gone; nothing below may touch UI state
        // then.
        if (UiEnded("transformRig")) return;
        NoteReadAnswered(true);
        // It must still be this avatar's rig being answered for.
        if (token != _bonesRefreshToken
            || SelectedAvatar?.Id != project.Id
            || !string.Equals(SelectedAvatar?.BaseInstanceName, root, StringComparison.Ordinal)) return;

        // An edit or reset refreshes a rig typically unchanged, which must not rebuild the tree under the
        // fields or collapse the hierarchy the user opened.
        var patch = _bones is not null && BonesBelongTo(project) && SameStructure(_bones, bones);
        // The old list counts as the previous rig only when it was read for this same avatar, so
        // selection pruning never compares paths across two avatars.
        var before = BonesBelongTo(project) ? _bones : null;
        _bones = bones;
        _bonesProjectId = project.Id;
        _bonesRoot = root;
        // Item bones can repeat a path; grouping keeps the first one per path instead of letting
        // ToDictionary throw on the duplicate key.
        _itemBonesByPath = bones.ItemBones
            .GroupBy(b => b.Path, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        IsAvatarNotInScene = false;
        if (HasObjectSelection)
            DropGoneSelection(TransformReadFailures.RigPaths(before), TransformReadFailures.RigPaths(bones),
                CarrierPaths());
        // Pruning runs before the lost-write check below, so that check reads the recipe as it
        // stands after pruning.
        PruneShippedSocketEdits(project, bones);
        PruneShippedPlugEdits(project, bones);
        // Values the editor carries that the recipe no longer does trigger one saving sync per change.
        var lost = SelectedAvatar is { } current ? WritesTheRecipeLost(current, bones, _liveDragPath) : "";
        // An empty key clears the remembered one, so the same set turning up later triggers a sync
        // again.
        if (lost.Length == 0) _reconciledLostWrites = null;
        else if (!string.Equals(lost, _reconciledLostWrites, StringComparison.Ordinal))
        {
            _reconciledLostWrites = lost;
            RequestSync(save: true);
        }
        if (patch)
        {
            // Patching swaps each node's bone in place, keeping node identity, expansion and
            // selection; paths without a node, such as hidden non-primary bones, are skipped.
            foreach (var bone in bones.Bones)
                if (_nodesByPath.TryGetValue(bone.Path, out var node)) node.Bone = bone;
            RefreshAnchorSceneRows(bones);
            RefreshSocketSceneRows(bones);
            RefreshPlugSceneRows(bones);
            if (reloadRows) LoadRows();
            RefreshObjects();
            RefreshAttachment();
            RefreshObjectRowAsync(reloadRows).FireAndForget("transform object read", null);
            return;
        }
        // A structural change rebuilds the tree, which also reloads attachables and the carried
        // plug section that a patch leaves alone.
        RebuildTree();
        RefreshCarriedPlugSection(true);
        RefreshObjects();
        RefreshAttachablesAsync().FireAndForget("transform attachables read", null);
        RefreshAttachment();
        RefreshObjectRowAsync(reloadRows).FireAndForget("transform object read", null);
    }

    /// <summary>
    /// The same humanoid asset — same bone paths, identical order, same socket and plug set — so a reloaded list can patch the
    /// existing rows in place rather than replace them.
    /// </summary>
    private static bool SameStructure(BridgeBoneList a, BridgeBoneList b)
    {
        // A change in humanoid flag or bone count fails straight away; Zip alone would stop at the
        // shorter list and could miss the extra bones.
        if (a.Humanoid != b.Humanoid || a.Bones.Count != b.Bones.Count) return false;
        // Order matters: the same bones in another order count as a different structure, as the
        // tree is built in list order.
        return a.Bones.Zip(b.Bones).All(pair =>
            string.Equals(pair.First.Path, pair.Second.Path, StringComparison.Ordinal)
            && string.Equals(pair.First.ParentPath, pair.Second.ParentPath, StringComparison.Ordinal)
            && pair.First.Primary == pair.Second.Primary
            && string.Equals(pair.First.HumanBone, pair.Second.HumanBone, StringComparison.Ordinal))
            && a.Sockets.Count == b.Sockets.Count
            && a.Sockets.Zip(b.Sockets).All(pair =>
                string.Equals(pair.First.Path, pair.Second.Path, StringComparison.Ordinal)
                && string.Equals(pair.First.BonePath, pair.Second.BonePath, StringComparison.Ordinal)
                && pair.First.Owned == pair.Second.Owned)
            && a.Plugs.Count == b.Plugs.Count
            && a.Plugs.Zip(b.Plugs).All(pair =>
                string.Equals(pair.First.Path, pair.Second.Path, StringComparison.Ordinal)
                && string.Equals(pair.First.BonePath, pair.Second.BonePath, StringComparison.Ordinal));
    }

    /// <summary>
    /// The authored bone fields, socket values and plug values the editor carries that the recipe no
    /// longer does, as a key that changes whenever that set does. The bone being dragged is skipped.
    /// </summary>
    private static string WritesTheRecipeLost(AvatarProject project, BridgeBoneList bones, string liveDragPath)
    {
        var lost = new System.Text.StringBuilder();
        foreach (var bone in bones.Bones)
        {
            // Only bones the editor reports as authored can have lost a write; a bone with no
            // authored values is never listed.
            if (bone.Authored is not { } modelAuthored) continue;
            if (string.Equals(bone.Path, liveDragPath, StringComparison.Ordinal)) continue;
            var entry = project.TransformOverrides.FirstOrDefault(
                o => string.Equals(o.Path, bone.Path, StringComparison.Ordinal));
            // A component counts as lost when the editor carries it and the recipe entry lacks it,
            // including when there is no entry at all.
            var modelLost = modelAuthored.Position is not null && entry?.Position is null
                || modelAuthored.Rotation is not null && entry?.Rotation is null
                || modelAuthored.Scale is not null && entry?.Scale is null;
            // Each letter marks one lost component, so "Hips:p-s;" differs from "Hips:p--;" and a
            // change in which fields are lost changes the key.
            if (modelLost) lost.Append(bone.Path).Append(':')
                .Append(modelAuthored.Position is not null && entry?.Position is null ? 'p' : '-')
                .Append(modelAuthored.Rotation is not null && entry?.Rotation is null ? 'r' : '-')
                .Append(modelAuthored.Scale is not null && entry?.Scale is null ? 's' : '-')
                .Append(';');
        }
        foreach (var socket in bones.Sockets)
        {
            var entry = project.SocketOverrides.FirstOrDefault(o => string.Equals(o.Path, socket.Path, StringComparison.Ordinal));
            var missing = SocketShippedValues.Unrestored(socket, entry);
            if (missing is { Length: > 0 }) lost.Append(socket.Path).Append(":socket ").Append(missing).Append(';');
        }
        foreach (var plug in bones.Plugs)
        {
            var entry = project.PlugOverrides.FirstOrDefault(o => string.Equals(o.Path, plug.Path, StringComparison.Ordinal));
            var missing = PlugShippedValues.Unrestored(plug, entry);
            if (missing is { Length: > 0 }) lost.Append(plug.Path).Append(":plug ").Append(missing).Append(';');
        }
        return lost.ToString();
    }

    /// <summary>
    /// Rebuilds the tree from the bone list and transform overrides, keeping the selection on
    /// the bone at the same path if there is one.
    /// </summary>
    private void RebuildTree()
    {
        // Path, anchor id and socket id are captured before the node map is cleared, so the
        // selection can be found again among the new nodes.
        var previousPath = SelectedBone?.Path;
        var previousAnchorId = SelectedBone?.AnchorId;
        var previousSocketId = SelectedBone?.SocketId;
        // Expansion is kept by path, so a rebuild keeps open what the user opened; new paths fall
        // back to the primary-holding default below.
        var expansion = _nodesByPath.ToDictionary(p => p.Key, p => p.Value.IsExpanded, StringComparer.Ordinal);

        var roots = new List<BoneNodeViewModel>();
        _nodesByPath.Clear();
        BoneNodeViewModel? restored = null;

        if (_bones is { Bones: { Count: > 0 } } bones)
        {
            var byPath = bones.Bones.ToDictionary(b => b.Path, StringComparer.Ordinal);
            var edited = new HashSet<string>(
                SelectedAvatar?.TransformOverrides.Select(o => o.Path) ?? [],
                StringComparer.Ordinal);
            // Paths that hold a primary bone at or below them start expanded.
            var holdsPrimary = HoldsPrimaryByPath(bones.Bones, byPath);

            // Sockets and plugs get their own nodes below, never bone nodes.
            var socketPaths = new HashSet<string>(SocketPaths(bones), StringComparer.Ordinal);
            var plugPaths = new HashSet<string>(PlugPaths(bones), StringComparer.Ordinal);
            // Bones are assumed listed parents before children: the parent walk only finds nodes
            // already built, and otherwise the bone becomes a root.
            foreach (var bone in bones.Bones)
            {
                if (PrimaryOnly && !bone.Primary) continue;
                if (socketPaths.Contains(bone.Path) || plugPaths.Contains(bone.Path)) continue;
                // The nearest ancestor on a shown path, not the parent itself: hiding a non-primary bone must
                // not strand its primary descendants as second roots.
                var parent = bone.ParentPath;
                BoneNodeViewModel? parentNode = null;
                // The walk climbs until it reaches a built node or runs out of path; a parent
                // missing from the list ends the climb with an empty path, making a root.
                while (parent.Length > 0 && !_nodesByPath.TryGetValue(parent, out parentNode))
                    parent = byPath.TryGetValue(parent, out var up) ? up.ParentPath : "";

                var node = new BoneNodeViewModel(bone, RoleLabel(bone.HumanBone),
                    expansion.GetValueOrDefault(bone.Path, holdsPrimary.Contains(bone.Path)),
                    edited.Contains(bone.Path));
                _nodesByPath[bone.Path] = node;

                if (string.Equals(bone.Path, previousPath, StringComparison.Ordinal)) restored = node;

                if (parentNode is null)
                    roots.Add(node);
                else
                    parentNode.Children.Add(node);
            }

            var order = new Dictionary<BoneNodeViewModel, int>();
            // Anchor, socket and plug nodes are added after all bone nodes exist so each can hang
            // under its bone; a node any of them restores wins over the bone match.
            restored = AddAnchorNodes(bones, byPath, _nodesByPath, order, previousPath, previousAnchorId) ?? restored;
            restored = AddSocketNodes(bones, byPath, _nodesByPath, roots, order, previousPath, previousSocketId) ?? restored;
            restored = AddPlugNodes(bones, byPath, _nodesByPath, roots, order, previousPath) ?? restored;
        }

        // Roots are published before the selection is set, so the selected node is already in the
        // shown tree.
        Roots = roots;
        SelectedBone = restored;
        RefreshCarriedPlugRows();
        UpdateGates();
        TreeRebuilt?.Invoke(this, EventArgs.Empty);
        // A pending selection is cleared before the attempt; if the path is still missing,
        // SelectByPath is called without re-queueing, so it is tried only on this build.
        if (_pendingSelectPath is { } pending)
        {
            _pendingSelectPath = null;
            SelectByPath(pending.Item1, pending.Item2);
        }
    }

    /// <summary>
    /// Selects the row at the path, or remembers the path and selects it once the next tree build holds it.
    /// </summary>
    public void SelectByPathWhenRead(string path, bool redirectPlugs = true)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // Selection is tried at once; only a miss is kept for the next rebuild, and a hit clears
        // any older pending path.
        _pendingSelectPath = SelectByPath(path, redirectPlugs) ? null : (path, redirectPlugs);
    }

    private static HashSet<string> HoldsPrimaryByPath(IReadOnlyList<BridgeBone> bones,
        Dictionary<string, BridgeBone> byPath)
    {
        var holders = new HashSet<string>(StringComparer.Ordinal);
        foreach (var bone in bones)
        {
            if (!bone.Primary) continue;
            // Walking up: the ancestors are in the set by the time the walk reaches them, so each
            // is walked once however many primary bones sit under it.
            var path = bone.Path;
            // Add returns false on an ancestor already held, ending the walk there. For a primary
            // hand under an arm already walked, only the hand-side paths are added.
            while (path.Length > 0 && holders.Add(path))
                path = byPath.TryGetValue(path, out var up) ? up.ParentPath : "";
        }
        return holders;
    }

    /// <summary>
    /// Shows the loading gate and the not-humanoid notice for the current bone list.
    /// </summary>
    private void UpdateGates()
    {
        // Don't show a previous avatar's bones while a newly selected one is loading.
        var listed = _bones is not null && BonesBelongTo(SelectedAvatar);
        // The loading gate shows only while an avatar is selected, its bones are not yet listed
        // and it is not known to be missing from the scene.
        BonesGateVisibility = !listed && SelectedAvatar is not null && !IsAvatarNotInScene
            ? Visibility.Visible : Visibility.Collapsed;
        NotHumanoidVisibility = listed && _bones is { Humanoid: false }
            ? Visibility.Visible : Visibility.Collapsed;
        OnPropertyChanged(nameof(TreeVisibility));
        OnPropertyChanged(nameof(NoBoneHintVisibility));
    }

    private string RoleLabel(string? humanBone) => BoneRoleLabels.For(_strings, humanBone);

    private TransformOverride? SelectedOverride()
    {
        // Anchor and owned socket rows carry no transform override.
        if (SelectedBone?.IsAnchor == true || SelectedBone?.IsOwnedSocket == true) return null;

        var path = SelectedPath;
        // Anchor and owned socket rows were turned away above, so a path here is matched only
        // against bone overrides.
        return path is null ? null : SelectedAvatar?.TransformOverrides.FirstOrDefault(o => o.Path == path);
    }

    /// <summary>
    /// Shows the selected bone's rest value, overridden by its recipe's entry if it has one.
    /// </summary>
    private void LoadRows()
    {
        var row = SelectedRow();
        if (row is null) return;

        // A socket shows no Scale group.
        foreach (var group in Groups)
            group.IsShown = group.Component != TELNELIN.Core.Customization.TransformComponent.Scale
                || SelectedBone?.IsSocket != true;

        // An anchor's placement reads off the anchor, not the bone behind it.
        if (SelectedBone is { IsAnchor: true } anchor)
        {
            LoadAnchorRows(anchor);
            return;
        }

        if (SelectedBone?.IsOwnedSocket == true)
        {
            LoadSocketRows(SelectedBone);
            return;
        }

        var entry = SelectedOverride();
        foreach (var group in Groups) LoadGroup(group, row, entry);
        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    /// <summary>
    /// Loads one group with the value the row shows and whether the entry overrides that component.
    /// </summary>
    private static void LoadGroup(TransformGroupViewModel group, BridgeBone row, TransformOverride? entry)
    {
        group.Load(TransformRowValues.Shown(row, entry, group.Component, group.Space),
            TransformRowValues.Overrides(entry, group.Component));
    }

    /// <summary>
    /// Writes the edited value; world-space fields go through the editor.
    /// </summary>
    internal void OnGroupEdited(TransformGroupViewModel group)
    {
        if (group.Space == BridgeGizmoSpace.World)
            ApplyWorldEditAsync(group, group.Current()).FireAndForget("transform world edit", null);
        else
            ApplyGroupValue(group, group.Current());
    }

    private void ApplyGroupValue(TransformGroupViewModel group, TransformVector value)
    {
        if (SelectedAvatar is not { } project || SelectedPath is not { } path || SelectedRow() is not { } row)
            return;

        // Anchors and owned sockets keep their edits on themselves, not in a bone override.
        if (SelectedBone is { IsAnchor: true } anchor)
        {
            ApplyAnchorValue(group, value);
            return;
        }
        if (SelectedBone is { IsOwnedSocket: true })
        {
            ApplySocketValue(group, value);
            return;
        }
        var name = SelectedBone?.Name ?? ObjectDisplayName(path);
        // A false result means nothing was stored; the override flag, edited mark and sync are
        // then left untouched.
        if (!UpsertOverride(project, path, row, name,
            position: group.Component == TELNELIN.Core.Customization.TransformComponent.Position ? value : null,
            rotation: group.Component == TELNELIN.Core.Customization.TransformComponent.Rotation ? value : null,
            scale: group.Component == TELNELIN.Core.Customization.TransformComponent.Scale ? value : null))
            return;
        group.HasOverride = true;
        if (SelectedBone is { } node) node.IsEdited = true;
        AfterRecipeEdit();
    }

    /// <summary>
    /// Removes one component from the row's override, whatever is left of it.
    /// </summary>
    public void ResetGroup(TransformGroupViewModel group)
    {
        if (SelectedBone is { IsAnchor: true } anchor)
        {
            ResetAnchorComponent(group);
            return;
        }
        if (SelectedBone is { IsOwnedSocket: true })
        {
            ResetSocketComponent(group);
            return;
        }
        if (SelectedAvatar is not { } project || SelectedOverride() is not { } entry
            || SelectedRow() is not { } row) return;
        TransformOverride? remaining;
        // The returned entry is what is left after the component is removed; null means the
        // override went away entirely, which clears the edited mark below.
        try { remaining = _customization.ResetTransformComponent(project.Id, entry.Id, group.Component); }
        catch (CustomizationException e) { ShowError(e, "reset"); return; }
        // The reset target comes from the entry read before the reset, since the stored entry may
        // no longer exist.
        LoadResetTarget(group, TransformRowValues.ResetTarget(row, entry, group.Component));
        if (SelectedBone is { } node) node.IsEdited = remaining is not null;
        AfterRecipeEdit();
    }

    /// <summary>
    /// Drops every transform override the selected bone's recipe carries.
    /// </summary>
    public void ResetAll()
    {
        if (SelectedBone is { IsAnchor: true } anchor)
        {
            ResetAnchor();
            return;
        }
        if (SelectedBone is { IsOwnedSocket: true })
        {
            ResetOwnedSocket();
            return;
        }
        // With no bone selected, the reset goes to the selected object.
        if (SelectedBone is null
            && _selectedObjectPath is { } objectPath)
        {
            ResetObjectAt(objectPath);
            return;
        }
        if (SelectedAvatar is not { } project || SelectedBone is not { } node)
            return;
        // Shipped socket and plug edits reset alongside the override.
        var socketReset = ResetShippedSocketEdits();
        var plugReset = ResetShippedPlugEdits();
        // No override: only the socket and plug edits changed.
        if (SelectedOverride() is not { } entry)
        {
            if (socketReset || plugReset)
            {
                node.IsEdited = false;
                AfterRecipeEdit();
                LoadSocketSettings();
                LoadPlugSettings();
            }
            return;
        }
        // A failed remove returns before any row reloads, so the fields keep showing the values
        // still in the recipe.
        try { _customization.RemoveTransformOverride(project.Id, entry.Id); }
        catch (CustomizationException e) { ShowError(e, "reset"); return; }
        foreach (var group in Groups)
            LoadResetTarget(group, TransformRowValues.ResetTarget(node.Bone, entry, group.Component));
        node.IsEdited = false;
        AfterRecipeEdit();
        if (socketReset) LoadSocketSettings();
        if (plugReset) LoadPlugSettings();
    }

    /// <summary>
    /// How many edited transform fields a full reset would drop, or <c>null</c> when there are none.
    /// </summary>
    public int? PlanResetEverything()
    {
        var fields = EditedTransformCount;
        return fields > 0 ? fields : null;
    }

    /// <summary>
    /// Drops every bone override the avatar's recipe carries, and with them the selected
    /// bone's own readout rows.
    /// </summary>
    public void ResetEverything()
    {
        if (SelectedAvatar is not { } project) return;
        // Read before the clear, as the rows reload after it empties the recipe.
        var entry = SelectedOverride();
        int cleared;
        try { cleared = _customization.ClearTransformOverrides(project.Id); }
        catch (CustomizationException e) { ShowError(e, "reset"); return; }
        // A nothing-to-do clear leaves the project untouched, so it must not mark it unsaved.
        if (cleared == 0) return;
        if (entry is not null && SelectedRow() is { } row)
            foreach (var group in Groups)
                LoadResetTarget(group, TransformRowValues.ResetTarget(row, entry, group.Component));
        // Every node loses its edited mark, not only the selected one, since the clear removed
        // every bone override.
        foreach (var node in _nodesByPath.Values) node.IsEdited = false;
        AfterRecipeEdit(save: true);
    }

    private void LoadResetTarget(TransformGroupViewModel group, TransformVector local)
    {
        // A world field cannot show the local rest value directly; the editor converts it, so the
        // override flag drops now and the value arrives later.
        if (group.Space == BridgeGizmoSpace.World)
        {
            group.HasOverride = false;
            ShowInWorldAsync(group, local).FireAndForget("transform world readback", null);
            return;
        }
        group.Load(local, false);
    }

    private static TransformVector Vector(BridgeVector3 v) => TransformVector.Of(v.X, v.Y, v.Z);

    /// <summary>
    /// Refreshes the working copy and queues an editor sync; <c>save</c> also saves at the end of it.
    /// </summary>
    private void AfterRecipeEdit(bool save = false)
    {
        RefreshSelectedFromStore();
        OnPropertyChanged(nameof(ResetAllVisibility));
        OnPropertyChanged(nameof(ResetEverythingVisibility));
        RequestSync(save);
        // A save runs its own sync; the queued debounced one would only sync the unsaved
        // values a second time.
        if (save) _commitDebounce?.Cancel(); else ScheduleCommit();
    }

    /// <summary>
    /// Notes that the recipe's avatar attachments changed (add or remove) so the working
    /// copy stays current, and commits them.
    /// </summary>
    public void NotifyAttachmentsChanged()
    {
        RefreshSelectedFromStore();
        Commit();
    }

    /// <summary>
    /// Notes that the recipe's lollipops changed (add or remove), so the lists stay current.
    /// </summary>
    public void NotifyLollipopsChanged()
    {
        RefreshSelectedFromStore();
    }

    /// <summary>
    /// Syncs and saves now rather than after the debounce, when anything is unsaved.
    /// </summary>
    public void Commit()
    {
        _commitDebounce?.Cancel();
        // The debounce is cancelled even when nothing is unsaved, so a pending commit cannot fire
        // after this one.
        if (SceneUnsaved || SelectedAvatar is { TransformsDirty: true })
            RequestSync(save: true);
    }

    /// <summary>
    /// Runs a queued or unsaved sync, saving after it.
    /// </summary>
    private void FlushQueued()
    {
        UpdateAutoSyncStatus();
        if (_syncPending || SceneUnsaved || SelectedAvatar is { TransformsDirty: true })
            RequestSync(save: true);
    }

    /// <summary>
    /// Queues a sync, and a save after it when asked; the pump starts once the editor is there.
    /// </summary>
    private void RequestSync(bool save)
    {
        // Pending flags are set before the checks below, so a sync requested while suspended or
        // with no editor is still there for FlushQueued or a later request to run.
        _syncPending = true;
        if (save) _savePending = true;
        UpdateAutoSyncStatus();
        // While sync is suspended, the editor is gone or no avatar is selected, the request stays
        // queued and the pump does not start.
        if (_syncSuspended || !_editorAvailable || SelectedAvatar is null) return;
        PumpSyncAsync().FireAndForget("transform sync pump", null);
    }

    private void ResumeAfterPlayMode()
    {
        if (UiEnded("playModeResume")) return;
        // The resume after play mode always asks for a saving sync, so edits held back during play
        // mode reach the editor and are saved.
        RequestSync(save: true);
    }
}
