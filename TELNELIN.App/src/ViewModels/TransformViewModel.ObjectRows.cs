/*
 * Builds the transform panel's object tree and its selection header from the selected avatar
 * project and the editor's bone snapshot. RefreshObjects gathers carriers, overrides, removed
 * sockets and plugs, and known scene paths, and passes them to TransformObjectRows.Compose.
 * ObjectRowFor then turns each composed row into a view model, with WhereOf and OnBoneText
 * supplying its location line, and the flat list is nested by ParentPath. ResetObject sends a row
 * reset by kind to ResetShippedRowAt, ResetOwnedSocketById or ResetObjectAt. The header,
 * breadcrumb and fold properties are read from SelectionKind, SelectedBone and the selected or
 * edited path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// With no selected avatar or no _bones snapshot the row list stays empty, so any existing rows
    /// are cleared and ObjectRoots becomes empty.
    /// </summary>
    private void RefreshObjects()
    {
        var rows = new List<TransformObjectRowViewModel>();
        var project = SelectedAvatar;
        if (project is not null && _bones is { } editor)
        {
            // Keyed by path for ObjectRowFor's stored-name lookup; ToDictionary throws
            // ArgumentException if two overrides share a path.
            var overrides = project.TransformOverrides.ToDictionary(
                o => o.Path, StringComparer.Ordinal);
            var carriers = new Dictionary<string, BridgeAttachmentInfo>(StringComparer.Ordinal);
            foreach (var attachable in _attachables)
            {
                // First wins on a duplicate path.
                carriers.TryAdd(attachable.Path, attachable);
            }
            // Deduplicated so that each removed socket path gives at most one removed row, even
            // when several overrides mark it removed.
            var removedSockets = project.SocketOverrides
                .Where(o => o.Removed is true)
                .Select(o => o.Path)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            var removedPlugs = project.PlugOverrides
                .Where(o => o.Removed is true)
                .Select(o => o.Path)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            // These sets filter out removed entries whose path is still in the scene, so a removed
            // row appears only once the scene no longer has that path. They also join the
            // known-paths argument below.
            var sceneSockets = editor.Sockets.Select(s => s.Path).ToHashSet(StringComparer.Ordinal);
            var scenePlugs = editor.Plugs.Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
            // Flat rows; nesting comes from ParentPath below.
            foreach (var row in TransformObjectRows.Compose(
                _attachables.Select(info => new TransformCarrierInput
                {
                    Path = info.Path,
                    CanAttach = info.IsAttachable,
                }),
                project.TransformOverrides.Select(o => o.Path),
                project.Sockets.Select(socket => new TransformSocketInput
                {
                    Path = OwnedSocketScenePath(socket),
                    OwnedId = socket.Id,
                })
                .Concat(_bones.Sockets.Where(s => s.Path.Length > 0).Select(socket => new TransformSocketInput
                {
                    Path = socket.Path,
                }))
                .Concat(removedSockets.Where(p => !sceneSockets.Contains(p)).Select(p => new TransformSocketInput
                {
                    Path = p,
                    IsRemoved = true,
                })),
                _bones.Plugs.Select(plug => new TransformPlugInput
                {
                    Path = plug.Path,
                })
                .Concat(removedPlugs.Where(p => !scenePlugs.Contains(p)).Select(p => new TransformPlugInput
                {
                    Path = p,
                    IsRemoved = true,
                })),
                _bones.Bones.Select(bone => bone.Path)
                    .Concat(sceneSockets).Concat(scenePlugs)
                    .Concat(_sceneSocketsByPath.Keys)
                    .Concat(_scenePlugsByPath.Keys),
                _bones.ItemBones.Select(i => new TransformItemBoneInput
                {
                    Path = i.Path,
                    ItemPath = i.ItemPath,
                    ParentPath = i.ParentPath,
                    IsItemRoot = i.IsItemRoot,
                }),
                ShowItemBones))
            {
                // Each composed row is mapped with the same carriers and overrides lookups, so the
                // carrier for a duplicated path is the first attachable with that path.
                rows.Add(ObjectRowFor(row, project, carriers, overrides));
            }
            // A changed outfit or anchor set rereads the attachables.
            var attachSignature = string.Join(
                "|",
                project.AppliedOutfits.Select(o => o.InstanceName)
                    .Append(AnchorSignature(project)));
            // For example, outfits "A" and "B" plus an anchor signature S give "A|B|S". The
            // attachables are read again only when this ordinal comparison finds a change.
            if (!string.Equals(attachSignature, _objectsSignature, StringComparison.Ordinal))
            {
                // The signature is stored before the availability check, so when the editor is
                // unavailable the read is skipped without being retried here until the signature
                // changes again.
                _objectsSignature = attachSignature;
                if (_editorAvailable)
                {
                    // This call is not awaited, so the rest of this refresh uses the _attachables
                    // already loaded.
                    RefreshAttachablesAsync().FireAndForget("transform attachables read", null);
                }
            }
        }

        // An unchanged row list keeps the tree as it is.
        if (rows.Count == Objects.Count
            && rows.Zip(Objects).All(p => p.First == p.Second))
        {
            // Every new row matched its old counterpart pairwise under ==, so Objects, ObjectRoots
            // and their children stay in place and only the selection highlight is synced.
            SyncSelectedObjectRow();
            return;
        }

        // Objects is cleared and refilled in place rather than replaced, so anything bound to this
        // collection sees the change.
        Objects.Clear();
        foreach (var row in rows)
        {
            Objects.Add(row);
        }
        // Nest rows under their declared parent; undeclared rows stay
        // top-level.
        var byPath = new Dictionary<string, TransformObjectRowViewModel>(StringComparer.Ordinal);
        foreach (var row in rows)
        {
            // A later row with the same path overwrites an earlier one, so children attach to the
            // last row for that path.
            byPath[row.Path] = row;
        }
        var roots = new List<TransformObjectRowViewModel>();
        foreach (var row in rows)
        {
            // Parents are found in the map filled by the pass above, so a parent listed after its
            // child still adopts it. A row whose parent path is unknown becomes a root.
            if (row.ParentPath.Length > 0 && byPath.TryGetValue(row.ParentPath, out var parent))
            {
                parent.Children.Add(row);
            }
            else
            {
                roots.Add(row);
            }
        }
        // Expansion follows a row's path across rebuilds.
        foreach (var row in rows)
        {
            // Paths never recorded in _objectExpansion, or recorded as false, start collapsed.
            row.IsExpanded = _objectExpansion.TryGetValue(row.Path, out var expanded) && expanded;
        }

        // Roots are assigned before the visibility notification, the rebuild event and the
        // selection sync, so all three see the new tree.
        ObjectRoots = roots;
        OnPropertyChanged(nameof(ObjectsVisibility));
        ObjectsRebuilt?.Invoke(this, EventArgs.Empty);
        SyncSelectedObjectRow();
    }

    /// The catalog's carrier line for the object's strip target, named
    /// by its anchor or nearest avatar bone (shipped anchor keys too).
    /// Empty when there is no bridge — the catalog's plain reset then
    /// covers the target.
    private string WhereOf(BridgeAttachmentInfo info, AvatarProject project)
    {
        // The current attach target chooses the wording: an anchor name first, then a bone label,
        // then the carrier's own target name.
        var target = AttachChoiceList.CurrentOf(info, project);
        string? name = null;
        if (target.AnchorId is { } anchorId)
        {
            // An anchor id with no matching anchor in the project leaves name null, so the method
            // returns empty.
            name = project.Anchors.FirstOrDefault(a => a.Id == anchorId)?.Name;
        }
        else if (target.BonePath is { Length: > 0 } path && _bones is { } editor)
        {
            var bone = editor.Bones.FirstOrDefault(
                b => string.Equals(b.Path, path, StringComparison.Ordinal));
            // The human-bone role label wins, then the editor bone's name, then LeafOf of the path
            // when no editor bone matches it.
            name = BoneRoleLabels.For(_strings, bone?.HumanBone) ?? bone?.Name ?? LeafOf(path);
        }
        else if (info.TargetName is { Length: > 0 } targetName)
        {
            // A target named "Mesh" or "MeshTop" with no role label yields an empty name, so no
            // location line is shown.
            name = BoneRoleLabels.For(_strings, info.TargetHumanBone)
                ?? (targetName is "Mesh" or "MeshTop" ? string.Empty : targetName);
        }
        // Only a non-empty name is formatted into the "on" line. Otherwise the result is empty,
        // which lets ObjectRowFor substitute the merged wording.
        return name is { Length: > 0 } text
            ? _strings.Format("Transform_ObjectOnFormat", text)
            : string.Empty;
    }

    /// <summary>
    /// Maps one composed row to its view model. Plug and socket rows take their name and role from
    /// scene or project sockets and plugs, and other rows use the naming chain in the default
    /// branch.
    /// </summary>
    private TransformObjectRowViewModel ObjectRowFor(
        TransformObjectRow row,
        AvatarProject project,
        Dictionary<string, BridgeAttachmentInfo> carriers,
        Dictionary<string, TransformOverride> overrides)
    {
        // The composed name, else the remembered one, else the path's
        // last component.
        var info = row.IsCarrier && carriers.TryGetValue(row.Path, out var carrier) ? carrier : null;
        string name;
        // Scene objects and bones keep an empty role. Only plug and socket rows set one.
        var role = string.Empty;
        // Only a carrier row has a location from WhereOf. Plug and socket rows without a carrier
        // fall back to the bone they sit on.
        var where = info is { } known ? WhereOf(known, project) : string.Empty;
        var hasOverride = row.HasOverride;
        // The row's item bone, for the merged wording below.
        var mergedItem = _itemBonesByPath.GetValueOrDefault(row.Path);
        switch (row.Kind)
        {
            case TransformSelectionKind.Plug:
                name = PlugRowNameAt(row.Path);
                role = _strings["Transform_PlugRole"];
                where = info is null ? OnBoneText(BoneLabelOf(ScenePlugAt(row.Path)?.BonePath)) : where;
                // A shipped plug override adds to the composed HasOverride flag instead of
                // replacing it.
                hasOverride |= project.PlugOverrides.Any(
                    o => string.Equals(o.Path, row.Path, StringComparison.Ordinal));
                break;
            case TransformSelectionKind.Socket:
                // An owned socket is one the project defines, found through the row's SocketId
                // rather than its path.
                if (row.SocketId is { } socketId
                    && project.Sockets.FirstOrDefault(s => s.Id == socketId) is { } socket)
                {
                    name = socket.Name;
                    role = _strings["Transform_SocketRole"];
                    where = info is null ? OnBoneText(BoneLabelOf(socket.BonePath)) : where;
                    // For an owned socket the flag is replaced outright by whether the socket was
                    // moved, so the composed HasOverride value is ignored.
                    hasOverride = IsOwnedSocketMoved(socket);
                }
                else
                {
                    // Without a matching project socket the row counts as a shipped socket,
                    // including an owned id whose socket is no longer in the project.
                    name = ShippedSocketName(row.Path, SceneSocketAt(row.Path));
                    role = _strings["Transform_SocketRole"];
                    where = info is null ? OnBoneText(BoneLabelOf(SceneSocketAt(row.Path)?.BonePath)) : where;
                    hasOverride |= project.SocketOverrides.Any(
                        o => string.Equals(o.Path, row.Path, StringComparison.Ordinal));
                }
                break;
            default:
                // The order is carrier name, then the leaf for nested rows, then the stored
                // override name, then the display name of the full path.
                if (info is not null)
                {
                    name = ObjectDisplayName(info.Path);
                }
                else if (row.ParentPath.Length > 0)
                {
                    // The joint's own component — the ancestors label it.
                    name = LeafOf(row.Path);
                }
                else if (overrides.TryGetValue(row.Path, out var stored))
                {
                    name = OutfitOwnership.StoredObjectName(
                        project, stored.Path, stored.DisplayName, _assets, PieceFormat);
                }
                else
                {
                    name = ObjectDisplayName(row.Path);
                }
                break;
        }
        // The merged wording is used only when nothing else filled the location line and the row's
        // item bone is a merge-reorganized item root.
        if (mergedItem is not null && where.Length == 0 && IsMergedItemRoot(mergedItem))
        {
            where = _strings["Transform_ObjectRowMergedText"];
        }

        // CanAttach is kept only for SceneObject rows. The locked flag holds only for nested rows
        // whose item bone is fully locked, and removed rows get the removed text.
        return new TransformObjectRowViewModel(
            row.Path,
            row.Kind,
            name,
            role,
            where,
            row.IsRemoved ? _strings["Transform_ObjectRowRemovedText"] : string.Empty,
            hasOverride,
            canAttach: row.Kind == TransformSelectionKind.SceneObject && row.CanAttach,
            row.IsRemoved,
            row.SocketId,
            row.ParentPath.Length > 0 && mergedItem?.FullyLocked == true,
            false)
        {
            ParentPath = row.ParentPath,
        };
    }

    /// True when the item root's attachment records a merge
    /// reorganization.
    internal static bool IsMergedItemRoot(BridgeItemBone? item)
    {
        // A null item, or one that is not an item root, is never treated as merged.
        return item is { IsItemRoot: true } && item.Attachment.Reasons.Contains(
            BridgeAttachmentReason.MergeReorganized);
    }

    /// With no bone selected, the selected object row is a merged item
    /// root.
    internal bool SelectedIsMergedItemRoot => SelectedBone is null
        && SelectedPath is { } path
        && IsMergedItemRoot(_itemBonesByPath.GetValueOrDefault(path));

    /// <summary>
    /// An empty bone label gives an empty line, so rows on unknown bones show no location.
    /// </summary>
    private string OnBoneText(string boneLabel)
    {
        return boneLabel.Length > 0
            ? _strings.Format("Transform_ObjectOnFormat", boneLabel)
            : string.Empty;
    }

    /// <summary>
    /// Resetting the currently selected row goes through ResetAll instead of the per-kind paths
    /// below. Scene objects and bones fall through to ResetObjectAt.
    /// </summary>
    public void ResetObject(TransformObjectRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (string.Equals(row.Path, SelectedPath, StringComparison.Ordinal))
        {
            ResetAll();
            return;
        }
        switch (row.Kind)
        {
            case TransformSelectionKind.Plug:
                ResetShippedRowAt(row.Path, socket: false);
                return;
            case TransformSelectionKind.Socket:
                if (row.SocketId is { } socketId)
                {
                    ResetOwnedSocketById(socketId);
                }
                else
                {
                    ResetShippedRowAt(row.Path, socket: true);
                }
                return;
        }
        ResetObjectAt(row.Path);
    }

    /// <summary>
    /// Clears both the generic transform override and the shipped socket or plug override at the
    /// path. It does nothing when neither exists.
    /// </summary>
    private void ResetShippedRowAt(string path, bool socket)
    {
        var project = SelectedAvatar;
        if (project is null)
        {
            return;
        }
        var entry = project.TransformOverrides.FirstOrDefault(
            o => string.Equals(o.Path, path, StringComparison.Ordinal));
        var hasShipped = socket
            ? project.SocketOverrides.Any(o => string.Equals(o.Path, path, StringComparison.Ordinal))
            : project.PlugOverrides.Any(o => string.Equals(o.Path, path, StringComparison.Ordinal));
        // With no override of either kind, nothing is edited and AfterRecipeEdit is not called.
        if (entry is null && !hasShipped)
        {
            return;
        }
        try
        {
            if (entry is not null)
            {
                _customization.RemoveTransformOverride(project.Id, entry.Id);
            }
            if (hasShipped && socket)
            {
                _customization.ResetSocketOverride(project.Id, path);
            }
            else if (hasShipped)
            {
                _customization.ResetPlugOverride(project.Id, path);
            }
        }
        catch (CustomizationException ex)
        {
            // The error is shown but execution continues, so AfterRecipeEdit still refreshes after
            // a partial reset, for example when the transform override was removed before the
            // shipped reset failed.
            ShowError(ex, "reset");
        }
        AfterRecipeEdit(false);
    }

    /// <summary>
    /// Removes the transform override at the path. If that object was selected, the editor groups
    /// are reloaded with reset values computed from the removed entry.
    /// </summary>
    private void ResetObjectAt(string path)
    {
        var project = SelectedAvatar;
        var entry = project?.TransformOverrides.FirstOrDefault(
            o => string.Equals(o.Path, path, StringComparison.Ordinal));
        if (project is null || entry is null)
        {
            return;
        }
        try
        {
            _customization.RemoveTransformOverride(project.Id, entry.Id);
        }
        catch (CustomizationException ex)
        {
            ShowError(ex, "reset");
            // A failed removal returns before AfterRecipeEdit, leaving the panel untouched.
            return;
        }
        // Selection is captured before AfterRecipeEdit, and the captured value decides whether
        // surface settings are reloaded afterwards.
        var wasSelected = string.Equals(_selectedObjectPath, path, StringComparison.Ordinal);
        if (wasSelected && SelectedRow() is { } selectedRow)
        {
            foreach (var group in Groups)
            {
                // The entry captured before removal still supplies its values, which
                // TransformRowValues.ResetTarget uses to work out each group's reset target.
                LoadResetTarget(group, TransformRowValues.ResetTarget(selectedRow, entry, group.Component));
            }
        }
        AfterRecipeEdit(false);
        if (wasSelected)
        {
            LoadSurfaceSettings();
        }
    }

    /// <summary>
    /// Settings remembered for this path win, then those of the existing override, then the
    /// defaults. All three surface fields are copied together so they stay consistent.
    /// </summary>
    private void StampSurfaceSettings(TransformOverride entry, TransformOverride? existing)
    {
        var settings = _surfaceSettingsByPath.TryGetValue(entry.Path, out var remembered)
            ? remembered
            : existing is not null ? SurfaceSettings.Of(existing) : SurfaceSettings.Default;
        entry.SurfaceUp = settings.Up;
        entry.SurfaceOffset = settings.Offset;
        entry.SurfaceKeepRotation = settings.KeepRotation;
    }

    /// <summary>
    /// A selected bone's flags decide its kind, and a selected object path with no bone gives the
    /// object kind through TransformPanelSections.KindOf.
    /// </summary>
    public TransformSelectionKind SelectionKind => TransformPanelSections.KindOf(
        SelectedBone is not null,
        SelectedBone?.IsAnchor ?? false,
        SelectedBone?.IsSocket ?? false,
        SelectedBone?.IsPlug ?? false,
        _selectedObjectPath is not null);

    public Visibility HeaderVisibility => SelectionKind != TransformSelectionKind.None
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// A selected bone's name comes first. Otherwise the entry being edited takes precedence over
    /// the selected object path.
    /// </summary>
    public string SelectedBoneName => SelectedBone?.Name
        ?? ((_editEntryPath ?? _selectedObjectPath) is { } path
            ? SelectedObjectName(path)
            : string.Empty);

    public string SelectedBoneRole => SelectedBone?.RoleLabel ?? string.Empty;

    public Visibility SelectedBoneRoleVisibility => SelectedBoneRole.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    public string SelectionKindText => SelectionKind switch
    {
        TransformSelectionKind.Bone => _strings["Transform_KindBone"],
        TransformSelectionKind.SceneObject => _strings["Transform_KindObject"],
        TransformSelectionKind.Plug => _strings["Transform_KindPlug"],
        TransformSelectionKind.Socket => _strings["Transform_KindSocket"],
        TransformSelectionKind.Anchor => _strings["Transform_KindAnchor"],
        _ => string.Empty,
    };

    /// <summary>
    /// The target comes from BreadcrumbTarget and is shown by its stored object name. With no
    /// target the text is empty, and BreadcrumbVisibility collapses.
    /// </summary>
    public string BreadcrumbText => BreadcrumbTarget() is { } target
        ? _strings.Format("Transform_PartOfFormat", SelectedObjectName(target))
        : string.Empty;

    public Visibility BreadcrumbVisibility => BreadcrumbText.Length > 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    public void SelectBreadcrumb()
    {
        if (BreadcrumbTarget() is { } target)
        {
            JumpTo(target);
        }
    }

    /// <summary>
    /// Each fold property reads its section's expansion state and writes it through RememberFold,
    /// which receives the property name for the change notification.
    /// </summary>
    public bool IsSkeletonExpanded
    {
        get => IsSectionExpanded(TransformSection.Skeleton);
        set => RememberFold(TransformSection.Skeleton, value, nameof(IsSkeletonExpanded));
    }

    public bool IsObjectsExpanded
    {
        get => IsSectionExpanded(TransformSection.Objects);
        set => RememberFold(TransformSection.Objects, value, nameof(IsObjectsExpanded));
    }

    public bool IsTransformExpanded
    {
        get => IsSectionExpanded(TransformSection.Transform);
        set => RememberFold(TransformSection.Transform, value, nameof(IsTransformExpanded));
    }

    public bool IsAttachmentExpanded
    {
        get => IsSectionExpanded(TransformSection.Attachment);
        set => RememberFold(TransformSection.Attachment, value, nameof(IsAttachmentExpanded));
    }

    public bool IsPlugExpanded
    {
        get => IsSectionExpanded(TransformSection.Plug);
        set => RememberFold(TransformSection.Plug, value, nameof(IsPlugExpanded));
    }

    public bool IsSocketExpanded
    {
        get => IsSectionExpanded(TransformSection.Socket);
        set => RememberFold(TransformSection.Socket, value, nameof(IsSocketExpanded));
    }

    public bool IsAnchorsExpanded
    {
        get => IsSectionExpanded(TransformSection.Anchors);
        set => RememberFold(TransformSection.Anchors, value, nameof(IsAnchorsExpanded));
    }

    public bool IsSurfaceExpanded
    {
        get => IsSectionExpanded(TransformSection.Surface);
        set => RememberFold(TransformSection.Surface, value, nameof(IsSurfaceExpanded));
    }

    /// <summary>
    /// A plug pick is computed only when the selected bone is a plug. Otherwise the breadcrumb is
    /// based only on the path and the outfit item root above it.
    /// </summary>
    private string? BreadcrumbTarget()
    {
        var project = SelectedAvatar;
        if (project is null || SelectedPath is not { } path)
        {
            return null;
        }
        TransformPlugPick? plugPick = SelectedBone is { IsPlug: true }
            ? PlugPickAt(path, null)
            : null;
        return TransformPanelSections.BreadcrumbFor(
            path, plugPick, OutfitOwnership.ItemRootAbove(project, path));
    }

    /// <summary>
    /// With no avatar only LeafOf(path) is available. Otherwise a stored override's display name,
    /// or an empty string, is passed to OutfitOwnership.StoredObjectName.
    /// </summary>
    private string SelectedObjectName(string path)
    {
        var project = SelectedAvatar;
        if (project is null)
        {
            return LeafOf(path);
        }
        return OutfitOwnership.StoredObjectName(
            project,
            path,
            project.TransformOverrides.FirstOrDefault(
                o => string.Equals(o.Path, path, StringComparison.Ordinal))?.DisplayName ?? string.Empty,
            _assets,
            PieceFormat);
    }
}
