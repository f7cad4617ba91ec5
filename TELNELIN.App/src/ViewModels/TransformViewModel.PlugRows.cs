using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

// The Transform workspace: the selected avatar's bones, plugs and objects, and
// the viewport's pointer and gizmo interaction.
public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    private BoneNodeViewModel? AddPlugNodes(
        BridgeBoneList list,
        Dictionary<string, BridgeBone> byPath,
        Dictionary<string, BoneNodeViewModel> nodes,
        List<BoneNodeViewModel> roots,
        Dictionary<BoneNodeViewModel, int> inserted,
        string? selectedPath)
    {
        BoneNodeViewModel? selected = null;
        // The signature is recorded before the null check, so with no avatar it is the empty
        // string, and RefreshPlugTreeIfChanged compares against that.
        _plugSignature = PlugSignature(SelectedAvatar);
        AvatarProject? project = SelectedAvatar;
        if (project is null)
        {
            return null;
        }

        // Every plug the scene says is present.
        foreach (BridgePlugInfo plug in list.Plugs)
        {
            // This merges into the remembered reads and never clears them, so a plug that has left
            // the scene keeps its last read for captions and rows.
            _scenePlugsByPath[plug.Path] = plug;
        }

        // A removed plug is a row the scene no longer supplies — the plug and
        // everything it owns are absent — so its row is kept, struck.
        HashSet<string> removedPlugs = new(
            project.PlugOverrides.Where(o => o.Removed == true).Select(o => o.Path),
            StringComparer.Ordinal);

        string roleLabel = _strings["Transform_PlugRole"];
        // Present plugs come first, in scene order, then removed plugs the scene no longer lists.
        // Distinct keeps a path from getting two rows.
        foreach (string path in list.Plugs.Select(p => p.Path)
            .Concat(removedPlugs.Where(r =>
                !list.Plugs.Any(p => string.Equals(p.Path, r, StringComparison.Ordinal))))
            .Distinct(StringComparer.Ordinal))
        {
            _scenePlugsByPath.TryGetValue(path, out BridgePlugInfo? scene);
            // A removed plug has no scene read, so its host comes from the path's parent. With no
            // shown ancestor, the row becomes a root at depth 1.
            BoneNodeViewModel? host = NearestShown(scene?.BonePath ?? ParentOfPath(path), byPath, nodes);
            BoneNodeViewModel node = new(
                PlugRow(path, scene, host?.Path ?? string.Empty, (host?.Bone.Depth ?? 0) + 1),
                roleLabel,
                false,
                false,
                null,
                false,
                null,
                true)
            {
                // A path can be both present in the scene and marked removed; the row is then
                // struck while still carrying its scene values.
                IsRemoved = removedPlugs.Contains(path),
            };
            nodes[node.Path] = node;
            if (host is null)
            {
                roots.Add(node);
            }
            else
            {
                // Each host keeps its own running insert position, so its plug rows come first
                // among its children in the order visited, ahead of children already present.
                // Example: the first plug on a host goes in at 0, the next at 1.
                int position = inserted.GetValueOrDefault(host);
                host.Children.Insert(position, node);
                inserted[host] = position + 1;
            }

            if (string.Equals(node.Path, selectedPath, StringComparison.Ordinal))
            {
                selected = node;
            }
        }

        return selected;
    }

    private void RefreshPlugTreeIfChanged()
    {
        // The section page's own rows watch their own set.
        RefreshCarriedPlugSection(sceneRead: false);
        // The tree is rebuilt only when the set of removed plugs changed, and only when the bone
        // list loaded belongs to the selected avatar. Other override edits leave the tree alone.
        if (string.Equals(PlugSignature(SelectedAvatar), _plugSignature, StringComparison.Ordinal)
            || _bones is null || !BonesBelongTo(SelectedAvatar))
        {
            return;
        }

        RebuildTree();
    }

    // Each plug's newest scene value is refreshed in place — the tree's shape
    // depends on the set alone, and this read must not clear unapplied edits.
    private void RefreshPlugSceneRows(BridgeBoneList bones)
    {
        foreach (BridgePlugInfo plug in bones.Plugs)
        {
            _scenePlugsByPath[plug.Path] = plug;
        }

        foreach (BoneNodeViewModel node in _nodesByPath.Values)
        {
            if (!node.IsPlug)
            {
                continue;
            }

            _scenePlugsByPath.TryGetValue(node.Path, out BridgePlugInfo? scene);
            // Parent and depth are kept from the existing row, because a scene read never moves a
            // plug in the tree. Only its values and caption are replaced.
            node.Bone = PlugRow(node.Path, scene, node.Bone.ParentPath, node.Bone.Depth);
        }

        // The panel's own plug settings page re-reads its values; the carried
        // plugs page recomputes its rows only when the membership changed —
        // every scene read must not clear unapplied edits.
        if (SelectedBone?.IsPlug == true)
        {
            LoadPlugSettings();
            OnPropertyChanged(nameof(PlugTitle));
            OnPropertyChanged(nameof(PlugOnBoneText));
            OnPropertyChanged(nameof(BreadcrumbText));
            OnPropertyChanged(nameof(BreadcrumbVisibility));
            return;
        }

        RefreshCarriedPlugSection(sceneRead: true);
    }

    // The carried plugs' section reloads when its membership changed; a scene
    // read otherwise only refreshes its values and captions.
    private void RefreshCarriedPlugSection(bool sceneRead)
    {
        // The carried section belongs to the object page, so a selected row means there is nothing
        // to refresh.
        if (SelectedBone is not null)
        {
            return;
        }

        OnPropertyChanged(nameof(PlugPoseEditedVisibility));
        if (!string.Equals(CarriedPlugSignature(), _carriedPlugSignature, StringComparison.Ordinal))
        {
            LoadPlugSection();
            return;
        }

        // A read with unchanged membership reloads values only when a section plug exists. A call
        // that is not a scene read leaves the fields as they are, keeping any unapplied edits.
        if (sceneRead && SectionPlugPath is not null)
        {
            LoadPlugSettings();
            OnPropertyChanged(nameof(PlugTitle));
            OnPropertyChanged(nameof(PlugOnBoneText));
        }
    }

    private void PruneShippedPlugEdits(
        AvatarProject project,
        BridgeBoneList bones)
    {
        // These early returns skip the customization call when there is nothing to compare on
        // either side.
        if (project.PlugOverrides.Count == 0)
        {
            return;
        }

        Dictionary<string, PlugShippedValues> shipped = new(StringComparer.Ordinal);
        foreach (BridgePlugInfo scene in bones.Plugs)
        {
            if (scene.Shipped is not null)
            {
                // Only plugs that report shipped values take part, so an override on a plug
                // without them is never pruned here.
                shipped[scene.Path] = PlugShippedValues.From(scene, null);
            }
        }

        if (shipped.Count == 0)
        {
            return;
        }

        try
        {
            // A positive count means overrides were dropped. Only then do the recipe, list and
            // tree refresh.
            if (_customization.PrunePlugOverrides(project.Id, shipped) > 0)
            {
                // The recipe, the list and the tree follow.
                AfterRecipeEdit(false);
            }
        }
        catch (CustomizationException ex)
        {
            ShowError(ex, "plugs");
        }
    }

    /// <summary>
    /// Only removals go into the signature, in override order. Example: "removed:a|removed:b". Pose
    /// or setting edits leave it unchanged.
    /// </summary>
    private static string PlugSignature(AvatarProject? project)
        => project is null
            ? string.Empty
            : string.Join("|", project.PlugOverrides
                .Where(o => o.Removed == true)
                .Select(o => "removed:" + o.Path));

    // The override under the selected plug row — null when the selected row is
    // not a plug.
    private PlugOverride? SelectedPlugOverride()
    {
        BoneNodeViewModel? bone = SelectedBone;
        return bone is not { IsPlug: true } ? null : PlugOverrideAt(bone.Path);
    }

    private PlugOverride? PlugOverrideAt(string path)
        => SelectedAvatar?.PlugOverrides
            .FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));

    private bool IsPlugRemoved(string path)
        => PlugOverrideAt(path)?.Removed == true;

    // The plugs the selected object carries — none while a bone page is open.
    private IReadOnlyList<string> CarriedPlugPaths()
    {
        if (SelectedBone is not null
            || _selectedObjectPath is not { } objectPath
            || _bones is not { } bones
            || SelectedAvatar is not { } project)
        {
            return [];
        }

        // The item root comes from the scene when it is known, else it is inferred from the
        // recipe's outfit ownership. The owner is null without a scene read.
        return TransformPanelSections.PlugsCarriedBy(
            objectPath,
            PlugPaths(bones).Select(path => (
                path,
                ScenePlugAt(path)?.ItemRoot ?? OutfitOwnership.ItemRootAbove(project, path),
                ScenePlugAt(path)?.Owner)));
    }

    // The transform override the recipe holds on the section's carried plug.
    private TransformOverride? CarriedPlugPoseOverride()
    {
        if (SelectedBone is not null || SectionPlugPath is not { } path)
        {
            return null;
        }

        return SelectedAvatar?.TransformOverrides
            .FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));
    }

    // The one destination for a plug row clicked in the tree or in the
    // viewport: the plug itself, or the object it belongs to.
    private TransformPlugPick PlugPickAt(string plugPath, string? hoverOwner = null)
    {
        BridgePlugInfo? scene = ScenePlugAt(plugPath);
        // A hover owner counts only when the scene has no read for the plug. A scene read with a
        // null owner still overrides the hover.
        return TransformPanelSections.PickFor(
            plugPath,
            scene is not null ? scene.Owner : hoverOwner,
            scene?.ItemRoot ?? (SelectedAvatar is { } project ? OutfitOwnership.ItemRootAbove(project, plugPath) : null),
            sceneKnown: scene is not null,
            _bones is { } bones ? PlugPaths(bones) : new HashSet<string>());
    }

    // Lands a picked plug row or viewport hit for the panel.
    private void SelectPlugPick(string plugPath, string? hoverOwner = null)
    {
        TransformPlugPick pick = PlugPickAt(plugPath, hoverOwner);
        if (pick.Kind == TransformPlugPickKind.SceneObject)
        {
            SelectObject(pick.Path);
            return;
        }

        // The selection is not broadcast here. An object pick goes through SelectObject, which
        // decides that itself.
        SelectByPath(pick.Path, redirectPlugs: false);
    }

    // Marks each plug row the section carries — the hierarchy's and the
    // carried-plugs list's, one answer for both.
    private void RefreshCarriedPlugRows()
    {
        HashSet<string> carried = new(CarriedPlugPaths(), StringComparer.Ordinal);
        foreach (BoneNodeViewModel node in _nodesByPath.Values)
        {
            if (node.IsPlug)
            {
                node.IsCarried = carried.Contains(node.Path);
            }
        }
    }

    // The carried section's list membership — gates its row rebuilds, so a
    // scene read cannot clear unapplied edits while the membership is
    // unchanged.
    private string CarriedPlugSignature()
        => string.Join("|", CarriedPlugPaths().Select(path => IsPlugRemoved(path) ? "removed:" + path : path));

    // The row's caption: from the plug's scene read, else the path's display
    // name.
    private string PlugRowNameAt(string path)
        => ScenePlugAt(path) is { } scene ? PlugRowName(scene) : ObjectDisplayName(path);

    // One plug's scene read, by path: the latest bone list first, else the
    // remembered read.
    private BridgePlugInfo? ScenePlugAt(string path)
        => _bones?.Plugs.FirstOrDefault(p => string.Equals(p.Path, path, StringComparison.Ordinal))
           ?? (_scenePlugsByPath.TryGetValue(path, out BridgePlugInfo? remembered) ? remembered : null);

    // One plug's shipped facts for the panel's readouts, from its scene read
    // and the recipe's override. Null before the first read.
    private PlugShippedValues? ShippedPlugValuesOf(string path)
    {
        BridgePlugInfo? scene = ScenePlugAt(path);
        return scene is null ? null : PlugShippedValues.From(
            scene,
            SelectedAvatar?.PlugOverrides.FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal)));
    }

    // The tree's row for a plug, from the scene's facts — or a zero pose at unit
    // scale when the scene's read has not landed.
    private BridgeBone PlugRow(string path, BridgePlugInfo? scene, string parentPath, int depth)
        => scene is null
            ? new BridgeBone(
                path,
                ObjectDisplayName(path),
                parentPath,
                depth,
                null,
                false,
                new BridgeVector3(0.0, 0.0, 0.0),
                new BridgeVector3(0.0, 0.0, 0.0),
                UnitScale,
                null,
                null,
                null,
                null)
            : new BridgeBone(
                path,
                PlugRowName(scene),
                parentPath,
                depth,
                null,
                false,
                scene.Position,
                scene.Rotation,
                scene.Scale,
                scene.Authored,
                scene.WorldPosition,
                scene.WorldRotation,
                scene.WorldScale);

    // The plug's item root's name; when another plug's item shares that name,
    // the item and plug names are formatted together.
    private string PlugRowName(BridgePlugInfo scene)
    {
        if (scene.ItemRoot is not { Length: > 0 } itemRoot)
        {
            return scene.Name;
        }

        string itemName = PlugItemName(itemRoot);
        // Names are disambiguated only against other plugs, never against this plug itself.
        // Example: two plugs under items both shown as "Hat" each read as the item and plug names
        // together, while a lone one reads "Hat".
        return _scenePlugsByPath.Values.Any(p =>
            p.ItemRoot is { Length: > 0 } other
            && !string.Equals(p.Path, scene.Path, StringComparison.Ordinal)
            && string.Equals(PlugItemName(other), itemName, StringComparison.Ordinal))
            ? _strings.Format("Transform_PlugRowNameFormat", itemName, scene.Name)
            : itemName;
    }

    // A plug's item root named for display.
    private string PlugItemName(string itemRoot) => ObjectDisplayName(itemRoot);

    // The role name the plug sits on: its humanoid role, else its skeleton
    // bone's name, else the bone path's leaf.
    private string PlugBoneLabel(string path)
    {
        string? boneLabel = ScenePlugAt(path)?.BonePath;
        if (string.IsNullOrEmpty(boneLabel))
        {
            return string.Empty;
        }

        BridgeBone? bone = _bones?.Bones.FirstOrDefault(b => string.Equals(b.Path, boneLabel, StringComparison.Ordinal));
        string caption = RoleLabel(bone?.HumanBone);
        // An empty path gives an empty label rather than a leaf name. A missing bone falls back to
        // the path's leaf.
        return caption.Length > 0 ? caption : bone?.Name ?? LeafOf(boneLabel);
    }

    private PlugSettingHeaderViewModel PlugHeader(PlugSetting setting, string labelKey)
    {
        string caption = _strings[labelKey];
        return new PlugSettingHeaderViewModel(
            setting,
            caption,
            _strings.Format("Transform_PlugResetSettingNameFormat", caption));
    }

    private double? ToUnits(string path, double metres)
    {
        // With no read, the units are metres (1.0). A zero or odd scale giving infinity, NaN or a
        // non-positive value yields null.
        double value = metres / (ScenePlugAt(path)?.MetresPerUnit ?? 1.0);
        return double.IsFinite(value) && value > 0.0 ? value : null;
    }

    // The committed field in metres, straight from the shipped value — the one
    // display form, rounded off the unit scale's float round-trip.
    private static double SizeField(BridgePlugInfo? scene, double? units, double measuredMetres)
        => Math.Round(units is > 0 ? units.Value * (scene?.MetresPerUnit ?? 1.0) : measuredMetres, SizeDecimals);

    private static string Metres(double value)
        => value.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);

    public event EventHandler? ObjectsRebuilt;

    public void SetObjectExpanded(TransformObjectRowViewModel row, bool expanded)
    {
        ArgumentNullException.ThrowIfNull(row);
        row.IsExpanded = expanded;
        // The expansion state is remembered by path, so rebuilt object rows can restore it.
        _objectExpansion[row.Path] = expanded;
    }

    public Microsoft.UI.Xaml.Visibility ObjectsVisibility
        => Objects.Count > 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    [ObservableProperty]
    public partial bool ShowItemBones { get; set; }

    [ObservableProperty]
    public partial TransformObjectRowViewModel? SelectedObject { get; set; }

    // Points the object list's selection at the selected path's row, else the
    // edited entry's, else the first carried plug's.
    private void SyncSelectedObjectRow()
    {
        // The flag marks this assignment as a sync, not a user pick. The finally clears it even if
        // a lookup throws.
        _syncingSelectedObject = true;
        try
        {
            SelectedObject = FindObject(SelectedPath)
                ?? (SelectedBone is null ? FindObject(_editEntryPath) : null) // an item opened from the object list extends that item's own row
                ?? (CarriedPlugPaths() is { Count: > 0 } carried // the first carried plug stands in for the row
                    ? FindObject(carried[0])
                    : null);
        }
        finally
        {
            _syncingSelectedObject = false;
        }
    }

    [ObservableProperty]
    public partial BridgeGizmoMode GizmoMode { get; set; }

    [ObservableProperty]
    public partial BridgeGizmoSpace GizmoSpace { get; set; }

    [ObservableProperty]
    public partial BridgeGizmoPivot GizmoPivot { get; set; }

    // The space the fields show: local until the editor is available.
    public BridgeGizmoSpace FieldSpace => _editorAvailable ? GizmoSpace : BridgeGizmoSpace.Local;

    public string IntroText
        => _strings[FieldSpace == BridgeGizmoSpace.World ? "Transform_IntroWorldText" : "Transform_IntroLocalText"];

    private void ApplyFieldSpace()
    {
        BridgeGizmoSpace space = FieldSpace;
        foreach (TransformGroupViewModel group in Groups)
        {
            group.SetSpace(space);
        }

        OnPropertyChanged(nameof(IntroText));
        // The rows reload after the groups switch space, so they read values in the new space.
        LoadRows();
    }

    public bool IsPanelActive => _panelActive;

    public event EventHandler<ViewportSelectionChangedEventArgs>? ViewportSelectionChanged;

    /// <summary>
    /// Pointer editing needs an active panel, unsuspended sync, an available editor and a selected
    /// avatar, all at once.
    /// </summary>
    public bool IsPointerEditing => _panelActive && !_syncSuspended && _editorAvailable && SelectedAvatar is not null;

    public bool IsInteracting => _liveDragPath is not null || ModalStatus is not null;

    public async Task<BridgeViewportPointerResult?> SendPointerAsync(
        BridgePointerKind kind,
        ViewportFramePoint point,
        int button,
        BridgePointerModifiers modifiers)
    {
        BridgeViewportPointerResult? result = null;
        if (_editorAvailable)
        {
            try
            {
                // With no editor, the result stays null, so a press below clears the drag state.
                result = await _bridge.SendViewportPointerAsync(kind, point.X, point.Y, button, modifiers);
            }
            catch (BridgeException)
            {
                // Interaction failures are ephemeral: no error surface and no
                // mutation; the next pointer event starts a fresh attempt.
            }
        }

        switch (kind)
        {
            case BridgePointerKind.Down:
                // A live drag exists only while a consumed press held a hovered path. Move events
                // leave it as set.
                _liveDragPath = result is { Consumed: true } ? result.Hover.Path : null;
                break;
            case BridgePointerKind.Up:
            case BridgePointerKind.Cancel:
                _liveDragPath = null;
                break;
        }

        return result;
    }

    // Pick jumps: a plug hit lands its pick, a bone hit selects that skeleton
    // row, an object hit selects its owner, else its bone or raw path.
    public void SelectFromHover(BridgeViewportHover hover)
    {
        ArgumentNullException.ThrowIfNull(hover);
        switch (hover.Kind)
        {
            case BridgeViewportHitKind.Plug:
                if (hover.Path is not null)
                {
                    SelectPlugPick(hover.Path, hover.Owner);
                }
                else if (hover.Owner is not null)
                {
                    SelectOwner(hover.Owner, hover.OwnerKind);
                }

                return;
            case BridgeViewportHitKind.Bone:
                SelectByPath(hover.Bone);
                return;
            case BridgeViewportHitKind.Footprint:
            case BridgeViewportHitKind.Part:
                if (hover.Path is not null)
                {
                    SelectByPath(hover.Path);
                }
                return;
            case BridgeViewportHitKind.Boundary:
                if (hover.Path is not null)
                {
                    SelectObject(hover.Path);
                }
                return;
            case BridgeViewportHitKind.Mesh:
                if (hover.Owner is not null)
                {
                    SelectOwner(hover.Owner, hover.OwnerKind);
                    return;
                }
                break;
            default:
                return;
        }

        // This is reached only by an Object hit without an owner. The bone is tried first, then
        // the raw path.
        if (hover.Bone is not null)
        {
            if (!SelectByPath(hover.Bone) && hover.Path is not null)
            {
                // The bone has no row to select: the raw path carries the
                // selection.
                SelectObject(hover.Path);
            }
        }
        else if (hover.Path is not null)
        {
            SelectObject(hover.Path);
        }
    }

    // An owner that is an object opens its object page; any other owner
    // selects its skeleton row.
    private void SelectOwner(string owner, BridgeViewportOwnerKind? kind)
    {
        if (kind == BridgeViewportOwnerKind.SceneObject)
        {
            SelectObject(owner);
        }
        else
        {
            SelectByPath(owner);
        }
    }

    // Selects an object by path: an open bone page dismisses to the object's
    // page, otherwise the selection is broadcast to the viewport.
    public void SelectObject(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        SetSelectedObjectPath(path);
        // With a bone page open, no broadcast happens. Closing the page takes the selection to the
        // object's page instead.
        if (SelectedBone is not null)
        {
            SelectedBone = null; // the transforms page dismisses to the object's page
            return;
        }

        RaiseViewportSelection();
    }

    // The panel's gizmo-mode buttons set the mode.
    public void SelectGizmoMode(BridgeGizmoMode mode)
        => GizmoMode = mode;

    // Modal operations run through the panel's modal call.
    public Task<BridgeViewportModalState> StartModalAsync(BridgeModalKind kind, ViewportFramePoint point)
        => ModalCallAsync(() => _bridge.StartViewportModalAsync(kind, point.X, point.Y));

    public Task<BridgeViewportModalState> ConstrainModalAsync(BridgeModalAxis? axis, bool plane, BridgeGizmoSpace? space)
        => ModalCallAsync(() => _bridge.ConstrainViewportModalAsync(axis, plane, space));
}
