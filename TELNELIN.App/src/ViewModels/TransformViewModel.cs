/*
 * Manages the anchors of the transform panel, which are named points that each follow one bone of
 * the selected avatar. Each action reads SelectedAvatar and SelectedBone and finds the anchor
 * through the row's AnchorId. It writes the changed anchor through the customization service,
 * mostly by way of WriteAnchor, then calls AfterRecipeEdit and often SelectByPath. When building
 * the tree, AddAnchorNodes places anchor rows among the bone rows and records a signature of the
 * anchors. RefreshAnchorTreeIfChanged and RefreshAnchorSceneRows compare that signature and fresh
 * scene reads to decide whether to rebuild. A CustomizationException is shown through ShowError
 * with the "anchor" context and ends the action without further changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Detection;
using TELNELIN.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    private string _anchorStatePath;
    private BridgeAttachmentInfo _attachment;
    private int _attachmentToken;
    private string _editEntryPath;
    private string _pendingEditEntry;
    private AttachChoiceList _attachChoices;
    private BridgeAttachmentInfo _itemCarrier;
    private BridgeAttachmentInfo _carriedPlugAttachment;
    private bool _attachablesRead;
    private readonly IAvatarProjectRepository _projects;
    private readonly IUnityBridgeClient _bridge;
    private readonly ICustomizationService _customization;
    private readonly ILocalizedStrings _strings;
    private readonly ISessionJournal _journal;
    private readonly TextureThumbnailService _thumbnails;
    private readonly IAssetRepository _assets;
    private readonly PlayModeHold _playModeHold;
    private CancellationTokenSource _commitDebounce;
    private bool _editorAvailable;
    private bool _syncSuspended;
    private volatile bool _syncPending;
    private volatile bool _savePending;
    private int _syncRunning;
    private BridgeBoneList _bones;
    private Guid? _bonesProjectId;
    private string _bonesRoot;
    private int _bonesRefreshToken;
    private (string, bool)? _pendingSelectPath;
    private string _reconciledLostWrites;
    private static int s_avatarNotInSceneJournaled;
    private CancellationTokenSource _avatarNotInSceneRecheck;
    private string _avatarNotInSceneOp;
    private long? _busyReadSince;
    private string _busyReadOp;
    private bool _busyRigReadOwed;
    private bool _busyObjectReadOwed;
    private CancellationTokenSource _busyReadRecheck;
    private BridgeLollipopColors _lollipopPreviewPending;
    private bool _lollipopPreviewRunning;
    private bool _lollipopPreviewRefused;
    private bool _lollipopPreviewShown;
    private bool _loadingLollipop;
    private IReadOnlyList<LollipopColorWellViewModel> _lollipopWells;
    private BridgeTransformInfo _objectRead;
    private int _objectReadToken;
    private const int SizeDecimals = 4;
    private bool _loadingPlug;
    private bool _panelActive;
    private bool _loadingSurface;
    private bool _syncingSelectedObject;
    private int _attachablesToken;
    private string _selectedObjectPath;
    private string _liveDragPath;
    private BridgeGizmoSpace _gizmoSpace;
    private bool _loadingSocket;
    private IReadOnlyList<string> _socketNames;
    private IReadOnlyList<SocketSettingHeaderViewModel> _socketSettingHeaders;
    private AvatarProject _shownAvatar;
    private BoneNodeViewModel _shownBone;
    private bool _hasRig;
    private bool _hasSelection;
    private bool _isEditing;
    private double _pointerX;
    private double _pointerY;
    private bool _isPointerDown;
    private TransformObjectRowViewModel _hoveredObjectRow;
    private ViewportModalStatus _modalStatus;
    private int _modalStep;
    private double _modalProgress;
    private bool _isModalOpen;
    private ImageSource _thumbnail;
    private int _thumbnailToken;
    private bool _isThumbnailLoading;

    /// <summary>
    /// Backing value for AnchorName; RenameAnchor resets it to the stored name when a rename is
    /// refused.
    /// </summary>
    private string _anchorName = string.Empty;
    /// <summary>
    /// Starts empty so that AnchorStateVisibility, which reads Length, starts out Collapsed.
    /// </summary>
    private string _anchorStateText = string.Empty;
    private IReadOnlyList<PlugSettingHeaderViewModel>? _plugSettingHeaders;

    /// <summary>The avatar whose rig the panel edits; null when none is open.</summary>
    [ObservableProperty]
    public partial AvatarProject? SelectedAvatar { get; set; }

    /// <summary>The bone, anchor or socket row picked in the tree.</summary>
    [ObservableProperty]
    public partial BoneNodeViewModel? SelectedBone { get; set; }

    [ObservableProperty]
    public partial bool IsAvatarNotInScene { get; set; }

    [ObservableProperty]
    public partial bool IsErrorOpen { get; set; }

    /// <summary>
    /// Hook that the hand-written AnchorStateText setter calls between the changing and changed
    /// notifications.
    /// </summary>
    partial void OnAnchorStateTextChanged(string value);

    public string AnchorName
    {
        get => _anchorName;
        set => SetProperty(ref _anchorName, value);
    }

    public string AnchorStateText
    {
        get => _anchorStateText;
        set
        {
            // Strings are compared ordinally, so assigning an equal value raises no notifications
            // and does not call the hook.
            if (!EqualityComparer<string>.Default.Equals(_anchorStateText, value))
            {
                OnPropertyChanging(nameof(AnchorStateText));
                _anchorStateText = value;
                OnAnchorStateTextChanged(value);
                OnPropertyChanged(nameof(AnchorStateText));
            }
        }
    }

    /// <summary>
    /// Any non-empty status text, such as a kept-anchor or in-use message, makes the line visible.
    /// </summary>
    public Visibility AnchorStateVisibility => AnchorStateText.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The section shows only when TransformPanelSections says the Anchors section applies to the
    /// current SelectionKind.
    /// </summary>
    public Visibility AnchorsSectionVisibility =>
        TransformPanelSections.AppliesTo(TransformSection.Anchors, SelectionKind)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>Only a bone that is not itself an anchor can take a new anchor.</summary>
    public Visibility AddAnchorVisibility =>
        SelectedBone is { IsAnchor: false }
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>The anchor's name is editable while its row is selected.</summary>
    public Visibility AnchorEditVisibility => SelectedBone is { IsAnchor: true }
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>The bone the selected anchor follows. Empty for any other row.</summary>
    public string AnchorOnBoneText
    {
        get
        {
            // This is null when the selected row is not an anchor, or when its id is no longer
            // among the avatar's anchors.
            var anchor = SelectedAnchor();

            return anchor == null
                ? string.Empty
                : _strings.Format("Transform_AnchorOnBoneFormat", BoneLabel(anchor));
        }
    }

    /// <summary>
    /// Gives the selected bone a new anchor and selects it.
    /// </summary>
    public void AddAnchor()
    {
        var project = SelectedAvatar;
        var node = SelectedBone;

        // The pattern `is not { IsAnchor: false }` also matches a null row, so an empty selection
        // returns here as well.
        if (project == null || node is not { IsAnchor: false })
        {
            return;
        }

        Anchor anchor;
        try
        {
            // The request is built without an Id, so the code below uses the anchor the store
            // returns when it builds the scene path.
            anchor = _customization.UpsertAnchor(project.Id, new Anchor
            {
                Name = DefaultAnchorName(project),
                BonePath = node.Path,
                BoneDisplayName = node.Name
            });
        }
        catch (CustomizationException error)
        {
            ShowError(error, "anchor");

            return;
        }

        // The parent bone is expanded so that the new anchor row, which is inserted under it, can
        // be seen once it is selected.
        node.IsExpanded = true;

        AfterRecipeEdit();
        SelectByPath(AnchorScenePath(anchor));
    }

    /// <summary>
    /// Renames the selected anchor. Empty or unchanged names restore the shown name; a failure
    /// leaves the anchor under its old name.
    /// </summary>
    public void RenameAnchor(string name)
    {
        // A null name is treated as empty, and surrounding spaces are dropped before comparing.
        var trimmed = (name ?? string.Empty).Trim();
        var anchor = SelectedAnchor();
        var project = SelectedAvatar;

        // Example: " Hip " against a stored "Hip" trims to an equal string, so nothing is written;
        // "hip" differs under the ordinal comparison and is written.
        if (project == null || anchor == null || trimmed.Length == 0 || string.Equals(trimmed, anchor.Name, StringComparison.Ordinal))
        {
            // This puts the stored name back into the edit box, or empty when no anchor is
            // selected.
            AnchorName = anchor?.Name ?? string.Empty;

            return;
        }

        Anchor renamed;
        try
        {
            // The anchor goes through UpsertAnchor under its existing identity, and the result is
            // reselected by its scene path in case that path depends on the name.
            renamed = _customization.UpsertAnchor(project.Id, CopyOf(anchor, trimmed));
        }
        catch (CustomizationException error)
        {
            ShowError(error, "anchor");

            return;
        }

        AfterRecipeEdit();
        SelectByPath(AnchorScenePath(renamed));
    }

    /// <summary>
    /// The items that depend on the selected anchor, or null when nothing does: every dependent
    /// the scene reports for the anchor, and every applied outfit attachment recorded against it.
    /// </summary>
    public AnchorDeletion PlanDeleteAnchor()
    {
        var project = SelectedAvatar;
        var anchor = project == null ? null : SelectedAnchor();

        if (project == null || anchor == null)
        {
            return null;
        }

        var dependents = new List<string>();

        // This is null when the scene does not report the anchor; the list then comes only from
        // the store's applied outfits.
        var bridged = SceneAnchor(anchor.Id);

        if (bridged != null)
        {
            foreach (var dependent in bridged.Dependents)
            {
                // Names are de-duplicated ordinally across both sources. Example: a scene
                // dependent "Hat" and an outfit attachment also shown as "Hat" give one entry.
                if (!dependents.Contains(dependent.Name, StringComparer.Ordinal))
                {
                    dependents.Add(dependent.Name);
                }
            }
        }

        foreach (var applied in project.AppliedOutfits)
        {
            foreach (var attachment in applied.Attachments.Where(a => a.AnchorId == anchor.Id))
            {
                // Outfit attachments are listed by their display name, not by their raw path.
                var item = ObjectDisplayName(attachment.Path);

                if (!dependents.Contains(item, StringComparer.Ordinal))
                {
                    dependents.Add(item);
                }
            }
        }

        // With nothing found, the method returns null rather than an empty plan.
        return dependents.Count == 0 ? null : new AnchorDeletion(anchor.Name, dependents);
    }

    /// <summary>
    /// Detaches every dependent of the selected anchor, then deletes the anchor. A dependent whose
    /// detach is refused keeps the anchor in place and is named; any other failure is reported.
    /// </summary>
    public async Task DetachAndDeleteAnchorAsync()
    {
        var project = SelectedAvatar;
        var anchor = project == null ? null : SelectedAnchor();

        if (project == null || anchor == null)
        {
            return;
        }

        // This collects the names of the dependents whose detach was refused as NotAttachable; any
        // one of them stops the anchor from being removed.
        var kept = new List<string>();

        try
        {
            var bridged = SceneAnchor(anchor.Id);

            if (bridged != null)
            {
                foreach (var dependent in bridged.Dependents)
                {
                    try
                    {
                        // Attaching with a null anchor detaches the dependent. Task.Run with an
                        // async lambda waits for the inner task, so calls run one at a time off
                        // the UI thread.
                        await Task.Run(() => _customization.AttachToAnchorAsync(project.Id, dependent.Path, null));
                    }
                    catch (CustomizationException ex) when (ex.Error == CustomizationError.NotAttachable)
                    {
                        kept.Add(dependent.Name);
                    }
                }
            }

            // This runs even when some detaches were refused. It works by anchor id and does not
            // walk the scene's dependent list.
            await Task.Run(() => _customization.DetachAllAsync(project.Id, anchor.Id));

            if (kept.Count == 0)
            {
                // The anchor is removed only when every detach succeeded.
                _customization.RemoveAnchor(project.Id, anchor.Id);
            }
        }
        catch (Exception error) when (error is CustomizationException or BridgeException)
        {
            ShowError(error, "anchor");
            // After a failure the selection is reloaded from the store, because some dependents
            // may already have been detached.
            RefreshSelectedFromStore();

            return;
        }

        if (kept.Count > 0)
        {
            RefreshSelectedFromStore();
            // The bones are re-read so the tree shows which dependents are still attached.
            await RefreshBonesAsync();
            AnchorStateText = _strings.Format(
                "Transform_AnchorInUseFormat", string.Join(", ", kept));

            return;
        }

        AfterRecipeEdit();
        // The anchor was captured before removal, so its BonePath is still available for selecting
        // the bone it followed.
        SelectByPath(anchor.BonePath);
    }

    /// <summary>
    /// Deletes the selected anchor, but only when nothing depends on it: anything still following it
    /// is named and the anchor is kept.
    /// </summary>
    public void DeleteAnchor()
    {
        var project = SelectedAvatar;
        var anchor = project == null ? null : SelectedAnchor();

        if (project == null || anchor == null)
        {
            return;
        }

        var bridged = SceneAnchor(anchor.Id);

        // Only dependents reported by the scene block the delete here. Outfit attachments in the
        // store are not checked by this method.
        if (bridged is { Dependents.Count: > 0 })
        {
            AnchorStateText = _strings.Format(
                "Transform_AnchorInUseFormat",
                string.Join(", ", bridged.Dependents.Select(d => d.Name)));

            return;
        }

        try
        {
            _customization.RemoveAnchor(project.Id, anchor.Id);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "anchor");

            return;
        }

        AfterRecipeEdit();
        SelectByPath(anchor.BonePath);
    }

    /// <summary>
    /// Resolves the anchor from the row's AnchorId against the current avatar's stored anchors, not
    /// from the row's own copy.
    /// </summary>
    private Anchor SelectedAnchor()
    {
        var id = SelectedBone?.AnchorId;

        if (id == null)
        {
            return null;
        }

        var project = SelectedAvatar;

        return project?.Anchors.FirstOrDefault(a => a.Id == id.Value);
    }

    /// <summary>
    /// True when any of the position, rotation or scale differs from its identity value.
    /// </summary>
    private bool SelectedAnchorIsMoved()
    {
        var anchor = SelectedAnchor();

        return anchor != null
            && (!IsIdentity(anchor, TransformComponent.Position)
                || !IsIdentity(anchor, TransformComponent.Rotation)
                || !IsIdentity(anchor, TransformComponent.Scale));
    }

    /// <summary>
    /// Loads the selected anchor's values into the rows: world rows show the scene's pose, the
    /// others the anchor's stored offset.
    /// </summary>
    private void LoadAnchorRows(BoneNodeViewModel node)
    {
        var anchor = SelectedAnchor();

        if (anchor == null)
        {
            return;
        }

        var bone = node.Bone;

        foreach (var group in Groups)
        {
            // World-space groups show the pose read from the scene; the other groups show the
            // anchor's stored offset.
            var world = group.Space == BridgeGizmoSpace.World;
            var value = group.Component switch
            {
                TransformComponent.Position => world ? Vector(bone.WorldPosition ?? bone.Position) : anchor.Position.Copy(),
                TransformComponent.Rotation => world ? Vector(bone.WorldRotation ?? bone.Rotation) : anchor.Rotation.Copy(),
                _ => anchor.Scale.Copy()
            };

            // The override flag marks a component that differs from its identity, which the reset
            // controls depend on.
            group.Load(value, !IsIdentity(anchor, group.Component));
        }

        OnPropertyChanged(nameof(ResetAllVisibility));
    }

    private void ApplyAnchorValue(TransformGroupViewModel group, TransformVector value)
    {
        var node = SelectedBone;
        var anchor = node == null ? null : SelectedAnchor();

        if (anchor == null)
        {
            return;
        }

        // Only the edited component is replaced. Any component other than Position or Rotation
        // falls to the scale branch.
        var updated = CopyOf(anchor, null);

        switch (group.Component)
        {
            case TransformComponent.Position:
                updated.Position = value;
                break;
            case TransformComponent.Rotation:
                updated.Rotation = value;
                break;
            default:
                updated.Scale = value;
                break;
        }

        // If the write fails, the override flag stays as it was and AfterRecipeEdit is skipped.
        if (!WriteAnchor(updated, node))
        {
            return;
        }

        group.HasOverride = !IsIdentity(updated, group.Component);
        AfterRecipeEdit();
    }

    private void ResetAnchorComponent(TransformGroupViewModel group)
    {
        var node = SelectedBone;
        var anchor = node == null ? null : SelectedAnchor();

        if (anchor == null)
        {
            return;
        }

        var updated = CopyOf(anchor, null);

        switch (group.Component)
        {
            case TransformComponent.Position:
                updated.Position = TransformVector.Zero();
                break;
            case TransformComponent.Rotation:
                updated.Rotation = TransformVector.Zero();
                break;
            default:
                updated.Scale = TransformVector.One();
                break;
        }

        if (!WriteAnchor(updated, node))
        {
            return;
        }

        // Identity means zero position, zero rotation and a scale of one, matching the values
        // written above.
        LoadResetTarget(group, Identity(group.Component));
        AfterRecipeEdit();
    }

    private void ResetAnchor()
    {
        var node = SelectedBone;
        var anchor = node == null ? null : SelectedAnchor();

        if (anchor == null)
        {
            return;
        }

        var updated = CopyOf(anchor, null);
        updated.Position = TransformVector.Zero();
        updated.Rotation = TransformVector.Zero();
        updated.Scale = TransformVector.One();

        // All three components are reset in a single UpsertAnchor call, so a failure leaves every
        // component unchanged.
        if (!WriteAnchor(updated, node))
        {
            return;
        }

        foreach (var group in Groups)
        {
            LoadResetTarget(group, Identity(group.Component));
        }

        AfterRecipeEdit();
    }

    /// <summary>
    /// Records a gizmo drag on an anchor's row. False when the path is not an anchor of the
    /// selected avatar; true otherwise, even when the write failed.
    /// </summary>
    private bool TryApplyAnchorDrag(string path, TransformVector position, TransformVector rotation, TransformVector scale)
    {
        var project = SelectedAvatar;
        var anchor = project == null ? null : AnchorAt(project, path);

        if (anchor == null)
        {
            return false;
        }

        var updated = CopyOf(anchor, null);
        // A null component from the drag keeps the anchor's current value.
        updated.Position = position ?? updated.Position;
        updated.Rotation = rotation ?? updated.Rotation;
        updated.Scale = scale ?? updated.Scale;

        // The row may be missing from the tree; WriteAnchor then writes the anchor but updates no
        // row.
        _nodesByPath.TryGetValue(path, out var node);

        if (!WriteAnchor(updated, node))
        {
            // True here only means the path was an anchor; the failure has already been shown by
            // WriteAnchor.
            return true;
        }

        AfterRecipeEdit();

        var selected = SelectedBone;

        if (selected != null && string.Equals(selected.Path, path, StringComparison.Ordinal))
        {
            foreach (var group in Groups)
            {
                var value = group.Component switch
                {
                    TransformComponent.Position => position,
                    TransformComponent.Rotation => rotation,
                    _ => scale
                };

                // World rows take the dragged value directly and mark it as overridden, then read
                // the pose back from the scene in the background.
                if (group.Space == BridgeGizmoSpace.World && value != null)
                {
                    group.HasOverride = true;
                    ShowInWorldAsync(group, value).FireAndForget("transform world readback", null);
                }
            }

            // Local rows cannot take the dragged value as is, so every row is reloaded from the
            // stored anchor.
            if (Groups.Any(g => g.Space == BridgeGizmoSpace.Local))
            {
                LoadAnchorRows(selected);
            }
        }

        return true;
    }

    private bool WriteAnchor(Anchor updated, BoneNodeViewModel node)
    {
        var project = SelectedAvatar;

        if (project == null)
        {
            return false;
        }

        try
        {
            _customization.UpsertAnchor(project.Id, updated);
        }
        catch (CustomizationException error)
        {
            ShowError(error, "anchor");

            return false;
        }

        // The row is rebuilt at its old depth from the written anchor and whatever the scene
        // currently reports for it, which may be null.
        if (node != null)
        {
            node.Bone = AnchorRow(updated, SceneAnchor(updated.Id), node.Bone.Depth);
        }

        return true;
    }

    /// <summary>
    /// Inserts a row for each of the selected avatar's anchors under the nearest ancestor of its
    /// bone that is in the tree, ahead of that parent's other children. Returns the row matching
    /// the selected path or anchor, if any.
    /// </summary>
    private BoneNodeViewModel AddAnchorNodes(
        BridgeBoneList list,
        Dictionary<string, BridgeBone> byPath,
        Dictionary<string, BoneNodeViewModel> nodes,
        Dictionary<BoneNodeViewModel, int> inserted,
        string selectedPath,
        Guid? selectedAnchorId)
    {
        BoneNodeViewModel selected = null;
        // The signature is taken before the null check, so with no avatar it is recorded as empty.
        _anchorSignature = AnchorSignature(SelectedAvatar);

        var project = SelectedAvatar;

        if (project == null)
        {
            return null;
        }

        var role = _strings["Transform_AnchorRole"];

        foreach (var anchor in project.Anchors)
        {
            // An anchor whose bone is not in the scene's bone list gets no row.
            if (!byPath.TryGetValue(anchor.BonePath, out var bone))
            {
                continue;
            }

            var path = anchor.BonePath;
            BoneNodeViewModel parent = null;

            // This walks up ParentPath until it reaches a bone that has a row. Example: an anchor
            // on "Root/Hips/Spine" with no Spine row lands under "Root/Hips". A path missing from
            // byPath ends the walk with no parent.
            while (path.Length > 0 && !nodes.TryGetValue(path, out parent))
            {
                path = byPath.TryGetValue(path, out var step) ? step.ParentPath : string.Empty;
            }

            if (parent == null)
            {
                continue;
            }

            var info = list.Anchors.FirstOrDefault(a => a.Id == anchor.Id);
            // The depth is one below the anchor's own bone, even when the row is placed under a
            // higher ancestor.
            var node = new BoneNodeViewModel(AnchorRow(anchor, info, bone.Depth + 1), role, false, false, anchor.Id, false, null, false);

            nodes[node.Path] = node;
            // This counts the anchors already placed under each parent. The first goes to index 0
            // and the next to index 1, so anchors keep project order ahead of the bone children.
            inserted.TryGetValue(parent, out var index);
            parent.Children.Insert(index, node);
            inserted[parent] = index + 1;

            // A match on path or id selects the row; if several match, the last one wins.
            if (string.Equals(node.Path, selectedPath, StringComparison.Ordinal) || anchor.Id == selectedAnchorId)
            {
                selected = node;
            }
        }

        return selected;
    }

    private void RefreshAnchorTreeIfChanged()
    {
        // The tree is rebuilt only when the anchors' ids, names or bone paths changed and the
        // loaded bones belong to this avatar. Changes to position, rotation or scale alone do not
        // rebuild it.
        if (string.Equals(AnchorSignature(SelectedAvatar), _anchorSignature, StringComparison.Ordinal)
            || _bones == null
            || !BonesBelongTo(SelectedAvatar))
        {
            return;
        }

        RebuildTree();
    }

    /// <summary>
    /// Refreshes the anchor rows from a fresh scene read. An anchor the scene reports under
    /// another path rebuilds the tree; otherwise a selected anchor the scene now reports is
    /// confirmed to the viewport.
    /// </summary>
    private void RefreshAnchorSceneRows(BridgeBoneList bones)
    {
        var project = SelectedAvatar;

        if (project == null)
        {
            return;
        }

        var moved = false;

        foreach (var node in _nodesByPath.Values)
        {
            if (node.AnchorId is not { } id)
            {
                continue;
            }

            var anchor = project.Anchors.FirstOrDefault(a => a.Id == id);

            if (anchor == null)
            {
                continue;
            }

            var info = bones.Anchors.FirstOrDefault(a => a.Id == id);
            node.Bone = AnchorRow(anchor, info, node.Bone.Depth);
            // The `|=` lets every row be refreshed before deciding to rebuild. A row counts as
            // moved when the scene reports its anchor under a different path.
            moved |= info != null && !string.Equals(info.Path, node.Path, StringComparison.Ordinal);
        }

        if (moved)
        {
            RebuildTree();

            return;
        }

        // The viewport is told once, the first time a fresh read reports the selected anchor, and
        // not again until the flag is cleared.
        if (!_anchorSelectionConfirmed
            && SelectedBone?.AnchorId is { } selectedId
            && bones.Anchors.Any(a => a.Id == selectedId))
        {
            _anchorSelectionConfirmed = true;
            RaiseViewportSelection();
        }
    }

    private void ReportBlockedAnchors(IReadOnlyList<BlockedAnchor> blocked)
    {
        // An empty list clears the text, which collapses the status line through
        // AnchorStateVisibility.
        AnchorStateText = blocked.Count == 0
            ? string.Empty
            : _strings.Format("Transform_AnchorsKeptFormat", string.Join(", ", blocked.Select(b => b.Name)));
    }

    /// <summary>
    /// Builds entries of the form id:name:bonePath joined with "|". The "N" format writes the id as
    /// 32 hex digits without hyphens, and an avatar with no anchors gives an empty string.
    /// </summary>
    private static string AnchorSignature(AvatarProject project) =>
        project == null
            ? string.Empty
            : string.Join("|", project.Anchors.Select(a => a.Id.ToString("N") + ":" + a.Name + ":" + a.BonePath));
}
