/*
 * Holds the transform panel's per-selection state and connects avatar selection, project restores,
 * panel open and close, editor availability and sync suspension to refreshes of the bone tree and
 * its chips. Selection changes and notifications reload the selected avatar from the project
 * repository. RefreshSelectedFromStore then recomputes the edited chips and objects, and calls the
 * anchor, socket, plug and lollipop refresh steps. Panel open sets the active flag before
 * refreshing and starting an unawaited rig read. Bone selection walks up parent paths to the
 * nearest node in the tree, and a plug node can be redirected to a scene object or to its original
 * bone.
 */
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.Core;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using TELNELIN.App.Services;
namespace TELNELIN.App.ViewModels;
public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// Builds one localized sentence per attachment reason, using the format key "Transform_Attach"
    /// plus the reason filled with the target name, and joins the sentences with single spaces.
    /// </summary>
    private string Describe(BridgeAttachmentInfo info)
    {
        // A null target name becomes empty so the StartsWith check below has a string to test.
        var target = info.TargetName ?? string.Empty;
        // For an anchor target, the project's own anchor name wins; otherwise the "TELNELIN Anchor: "
        // prefix is stripped from the scene name, and a name without the prefix is used as is.
        if (info.TargetAnchorId is { } anchorId)
        {
            target = SelectedAvatar?.Anchors.FirstOrDefault(a => a.Id == anchorId)?.Name
                ?? (target.StartsWith("TELNELIN Anchor: ", StringComparison.Ordinal)
                    ? target.Substring("TELNELIN Anchor: ".Length)
                    : target);
        }
        else
        {
            // For bone targets, the humanoid role label replaces the raw name only when a
            // non-empty label comes back.
            var role = BoneRoleLabels.For(_strings, info.TargetHumanBone);
            if (!string.IsNullOrEmpty(role))
                target = role;
        }

        var text = new StringBuilder();
        foreach (var reason in info.Reasons)
        {
            // The space goes only between sentences, so there is no leading space; with no reasons
            // the result is an empty string.
            if (text.Length > 0)
                text.Append(' ');
            text.Append(_strings.Format("Transform_Attach" + reason, new object[] { target }));
        }
        return text.ToString();
    }

    /// <summary>
    /// True only when the selected avatar's unsaved scene edits include the Transforms flag; with
    /// no avatar, the comparison with true yields false.
    /// </summary>
    private bool SceneUnsaved =>
        SelectedAvatar?.UnsavedSceneEdits.HasFlag(SceneEditAreas.Transforms) == true;

    private bool BonesBelongTo(AvatarProject? project) =>
        _bonesProjectId == project?.Id
        && string.Equals(_bonesRoot, project?.BaseInstanceName, StringComparison.Ordinal);

    private string _anchorSignature = string.Empty;
    private bool _anchorSelectionConfirmed = true;
    private string _anchorNameText = string.Empty;
    private string _anchorParentText = string.Empty;
    private string _attachText = string.Empty;

    public BoundCollection<string> AttachOptions { get; } = new BoundCollection<string>();

    /// <summary>
    /// Starts at -1, before any entry of AttachOptions.
    /// </summary>
    private int _attachIndex = -1;

    /// <summary>
    /// Tree nodes keyed by bone path with ordinal comparison; chip updates, selection and
    /// SetExpanded only reach nodes found here.
    /// </summary>
    private readonly Dictionary<string, BoneNodeViewModel> _nodesByPath = new(StringComparer.Ordinal);

    public IReadOnlyList<BoneNodeViewModel> Roots { get; private set; } = Array.Empty<BoneNodeViewModel>();

    /// <summary>
    /// Defaults to the launch options' main-thread stall timeout and can be replaced by the caller.
    /// </summary>
    public TimeSpan BusyReadBudget { get; set; } = new UnityLaunchOptions().MainThreadStallTimeout;

    private string _lollipopText = string.Empty;
    private string _plugSignature = string.Empty;
    private string _carriedPlugSignature = string.Empty;
    private readonly Dictionary<string, BridgePlugInfo> _scenePlugsByPath = new(StringComparer.Ordinal);
    /// <summary>
    /// Every section fold flag starts expanded.
    /// </summary>
    private bool _bonesExpanded = true;
    private bool _anchorsExpanded = true;
    private bool _socketsExpanded = true;
    private bool _plugsExpanded = true;
    private bool _objectsExpanded = true;
    private bool _surfacesExpanded = true;
    private readonly Dictionary<string, SurfaceSettings> _surfaceSettingsByPath = new(StringComparer.Ordinal);

    public BoundCollection<TransformObjectRowViewModel> Objects { get; } = new BoundCollection<TransformObjectRowViewModel>();

    public IReadOnlyList<TransformObjectRowViewModel> ObjectRoots { get; private set; } = Array.Empty<TransformObjectRowViewModel>();

    private readonly Dictionary<string, bool> _objectExpansion = new(StringComparer.Ordinal);
    private IReadOnlyDictionary<string, BridgeItemBone> _itemBonesByPath = new Dictionary<string, BridgeItemBone>(StringComparer.Ordinal);
    private IReadOnlyList<BridgeAttachmentInfo> _attachables = Array.Empty<BridgeAttachmentInfo>();
    private string _objectsSignature = string.Empty;
    private BridgeGizmoMode _gizmoMode = BridgeGizmoMode.Move;
    private BridgeGizmoPivot _gizmoPivot = BridgeGizmoPivot.Origin;
    private readonly TransformSectionFolds _folds = new TransformSectionFolds();
    private string _socketSignature = string.Empty;
    private readonly Dictionary<string, BridgeSocketInfo> _sceneSocketsByPath = new(StringComparer.Ordinal);
    private string _socketMenuNameLoaded = string.Empty;
    private string _socketIconKey = string.Empty;
    private string _socketMenuName = string.Empty;
    private bool _socketVisible = true;
    private bool _socketAcceptsPlugs = true;
    private bool _socketShowsIcon = true;
    private string _socketIconName = string.Empty;
    private bool _socketEnabled = true;
    private string _socketStatusText = string.Empty;

    /// <summary>
    /// The journal, thumbnail, asset and play-mode services may be null; Groups always holds
    /// position, rotation and scale editors in that order.
    /// </summary>
    public TransformViewModel(
        IAvatarProjectRepository projects,
        IUnityBridgeClient bridge,
        ICustomizationService customization,
        ILocalizedStrings strings,
        ISessionJournal? journal = null,
        TextureThumbnailService? thumbnails = null,
        IAssetRepository? assets = null,
        PlayModeHold? playModeHold = null)
    {
        _projects = projects;
        _bridge = bridge;
        _customization = customization;
        _strings = strings;
        _journal = journal;
        _thumbnails = thumbnails;
        _assets = assets;
        _playModeHold = playModeHold;
        Groups = new[]
        {
            new TransformGroupViewModel(this, TransformComponent.Position, strings),
            new TransformGroupViewModel(this, TransformComponent.Rotation, strings),
            new TransformGroupViewModel(this, TransformComponent.Scale, strings),
        };
    }

    public event EventHandler? TreeRebuilt;

    public IReadOnlyList<TransformGroupViewModel> Groups { get; }

    [ObservableProperty] private bool _primaryOnly = true;

    [ObservableProperty] private string _autoSyncStatusText = string.Empty;

    /// <summary>
    /// Collapsed whenever the status text is empty, visible otherwise.
    /// </summary>
    public Visibility AutoSyncStatusVisibility =>
        string.IsNullOrEmpty(AutoSyncStatusText) ? Visibility.Collapsed : Visibility.Visible;

    [ObservableProperty] private string _errorText = string.Empty;

    [ObservableProperty] private Visibility _bonesGateVisibility = Visibility.Collapsed;
    [ObservableProperty] private Visibility _notHumanoidVisibility = Visibility.Collapsed;

    public Visibility TreeVisibility => Roots.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// The value rows show only when a row is selected and that selection is not a merged item
    /// root.
    /// </summary>
    public Visibility RowsVisibility =>
        SelectedRow() is not null && !SelectedIsMergedItemRoot ? Visibility.Visible : Visibility.Collapsed;

    public Visibility NoBoneHintVisibility => SelectedPath is null && Roots.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Reset-all appears if any one of the five checks finds an override or a moved anchor or owned
    /// socket on the current selection.
    /// </summary>
    public Visibility ResetAllVisibility =>
        SelectedOverride() is not null
        || SelectedAnchorIsMoved()
        || SelectedOwnedSocketIsMoved()
        || SelectedSocketOverride() is not null
        || SelectedPlugOverride() is not null
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Counts the transform overrides of the whole avatar, not just the selection; 0 when no avatar
    /// is selected.
    /// </summary>
    public int EditedTransformCount => SelectedAvatar?.TransformOverrides.Count ?? 0;

    public Visibility ResetEverythingVisibility =>
        EditedTransformCount > 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility DirtyVisibility =>
        SelectedAvatar?.TransformsDirty == true ? Visibility.Visible : Visibility.Collapsed;

    public void Select(Guid? projectId)
    {
        SelectedAvatar = projectId is null ? null : _projects.Find(projectId.Value);
    }

    private void RefreshSelectedFromStore()
    {
        if (SelectedAvatar is null)
            return;
        // The avatar is fetched again by id so the refresh steps below read the stored state; this
        // has to come before them.
        SelectedAvatar = _projects.Find(SelectedAvatar.Id);
        RefreshEditedChips();
        RefreshObjects();
        RefreshAnchorTreeIfChanged();
        RefreshSocketTreeIfChanged();
        RefreshPlugTreeIfChanged();
        RefreshLollipopIfChanged();
    }

    private void RefreshEditedChips()
    {
        // Override paths are gathered into ordinal lookups; a repeated socket or plug path would
        // make ToDictionary throw.
        var edited = new HashSet<string>(
            SelectedAvatar?.TransformOverrides.Select(o => o.Path) ?? Enumerable.Empty<string>(),
            StringComparer.Ordinal);
        var sockets = SelectedAvatar?.SocketOverrides.ToDictionary(o => o.Path, StringComparer.Ordinal)
            ?? new Dictionary<string, SocketOverride>();
        var plugs = SelectedAvatar?.PlugOverrides.ToDictionary(o => o.Path, StringComparer.Ordinal)
            ?? new Dictionary<string, PlugOverride>();
        foreach (var node in _nodesByPath.Values)
        {
            // Anchors and owned sockets are skipped, so their edited and removed flags are left as
            // they were.
            if (node.IsAnchor || node.IsOwnedSocket)
                continue;
            sockets.TryGetValue(node.Path, out var socket);
            plugs.TryGetValue(node.Path, out var plug);
            // A node counts as edited if any transform, socket or plug override exists for its
            // path. For example, a plug whose only override marks it Removed is both edited and
            // removed.
            node.IsEdited = edited.Contains(node.Path) || socket is not null || plug is not null;
            // Only socket and plug nodes have IsRemoved set; other nodes keep their current value.
            if (node.IsSocket)
                node.IsRemoved = socket?.Removed == true;
            else if (node.IsPlug)
                node.IsRemoved = plug?.Removed == true;
        }
    }

    public void OnProjectRestored(IReadOnlyList<RecipeDomain> changed)
    {
        ArgumentNullException.ThrowIfNull(changed);
        // Without a Transforms change, only an Attachments change reloads the avatar, with no
        // status update or rig read. With Transforms changed, the status is updated, and the rig
        // is reread only while the panel is active.
        if (SelectedAvatar is null
            || !changed.Any(d => d is RecipeDomain.Transforms))
        {
            if (SelectedAvatar is not null && changed.Contains(RecipeDomain.Attachments))
                RefreshSelectedFromStore();
            return;
        }
        RefreshSelectedFromStore();
        UpdateAutoSyncStatus();
        if (_panelActive)
            RefreshBonesAsync().FireAndForget("transform rig read");
    }

    public void NotifyBaseChanged(Guid projectId)
    {
        // Notifications for any project other than the selected one are ignored.
        if (SelectedAvatar?.Id != projectId)
            return;
        RefreshSelectedFromStore();
        UpdateAutoSyncStatus();
    }

    public void OnPanelOpened()
    {
        _panelActive = true;
        RefreshSelectedFromStore();
        RefreshBonesAsync().FireAndForget("transform rig read");
        FlushQueued();
        RaiseViewportSelection();
    }

    public void OnPanelClosed()
    {
        // The panel is marked inactive and the scene recheck and busy-read spell are stopped
        // before pending edits are committed.
        _panelActive = false;
        StopAvatarInSceneRecheck();
        EndBusyReadSpell();
        Commit();
        RaiseViewportSelection();
    }
    public void NotifyEditorAvailability(bool available)
    {
        // FieldSpace is captured before the flag changes, so ApplyFieldSpace runs only when the
        // change in availability altered it.
        var previousSpace = FieldSpace;
        _editorAvailable = available;
        if (available)
        {
            RefreshBonesAsync().FireAndForget("transform rig read");
            FlushQueued();
        }
        else
        {
            // With no editor, the not-in-scene state is cleared and the gates and status are
            // recomputed instead of reading the rig.
            IsAvatarNotInScene = false;
            EndBusyReadSpell();
            UpdateGates();
            UpdateAutoSyncStatus();
        }

        if (FieldSpace != previousSpace)
            ApplyFieldSpace();
    }

    public void StopSyncForClose()
    {
        // Read before Cancel below; afterwards the token would always report as cancelled and the
        // journal would never show a pending commit.
        var commitPending = _commitDebounce is not null && !_commitDebounce.IsCancellationRequested;
        _syncSuspended = true;
        _commitDebounce?.Cancel();
        _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Marker, "SyncStoppedForClose", new Dictionary<string, string>
        {
            ["panel"] = "transform",
            ["commitPending"] = commitPending ? "true" : "false",
            ["syncPending"] = _syncPending ? "true" : "false",
            ["syncRunning"] = Volatile.Read(ref _syncRunning) == 1 ? "true" : "false",
        });
    }

    public void SetSyncSuspended(bool suspended)
    {
        // Setting the current value does nothing, so repeated resumes do not flush twice.
        if (_syncSuspended == suspended)
            return;
        _syncSuspended = suspended;
        // Suspending cancels any pending debounced commit; resuming flushes what was queued
        // meanwhile.
        if (suspended)
            _commitDebounce?.Cancel();
        else
            FlushQueued();
    }
    public void SelectBone(BoneNodeViewModel node)
    {
        SelectBone(node, redirectPlugs: true);
    }

    private void SelectBone(BoneNodeViewModel node, bool redirectPlugs)
    {
        // A plug that resolves to a scene object switches selection to that object and selects no
        // bone. If it resolves to a path in the tree, that original bone is revealed and selected
        // instead. Otherwise the plug node itself is selected.
        if (redirectPlugs && node is { IsPlug: true })
        {
            var pick = PlugPickAt(node.Path);
            if (pick.Kind == TransformPlugPickKind.SceneObject)
            {
                SelectObject(pick.Path);
                return;
            }
            if (_nodesByPath.TryGetValue(pick.Path, out var originalBone))
            {
                RevealInTree(originalBone);
                node = originalBone;
            }
        }
        SelectedBone = node;
    }

    public bool SelectByPath(string path)
    {
        return SelectByPath(path, redirectPlugs: true);
    }

    private bool SelectByPath(string path, bool redirectPlugs)
    {
        if (string.IsNullOrEmpty(path) || _bones is null)
            return false;

        // The parent lookup is built fresh on each call from the current bone list.
        var byPath = _bones.Bones.ToDictionary(b => b.Path, StringComparer.Ordinal);
        // Walks from the given path toward the root until a tree node is found. For example, if
        // "Hips/Spine/Item" has no node but its parent "Hips/Spine" does, that parent is revealed
        // and selected. The walk ends, returning false, when a path is not among the bones.
        for (var cursor = path; cursor.Length > 0;
             cursor = byPath.TryGetValue(cursor, out var bone) ? bone.ParentPath : string.Empty)
        {
            if (!_nodesByPath.TryGetValue(cursor, out var node))
                continue;
            RevealInTree(node);
            SelectBone(node, redirectPlugs);
            return true;
        }

        return false;
    }

    public void SetExpanded(BoneNodeViewModel node, bool expanded)
    {
        // Expansion changes only if the node is the same instance stored for its path, so nodes
        // from an earlier tree build are ignored.
        if (_nodesByPath.TryGetValue(node.Path, out var mapped) && ReferenceEquals(mapped, node))
            node.IsExpanded = expanded;
    }
}
