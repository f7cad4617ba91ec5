using System.Threading.Channels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Customization;

using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.App.Services;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;



namespace TELNELIN.App.ViewModels;

/// <summary>
/// The Transform panel: edits the selected bone, anchor or object, and reads
/// and changes where the selected object is attached.
/// </summary>
public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>The selected row of the attach picker; -1 while there is none.</summary>
    [ObservableProperty]
    public partial int AttachIndex { get; set; }

    /// <summary>The scene's record of an anchor, by its id; null without a
    /// bone list or when the scene does not hold it.</summary>
    private BridgeAnchorInfo? SceneAnchor(Guid id) =>
        _bones?.Anchors.FirstOrDefault(a => a.Id == id);

    private string AnchorScenePath(Anchor anchor) =>
        SceneAnchor(anchor.Id)?.Path ?? AnchorSpecLists.ScenePath(anchor);

    /// <summary>The project's anchor drawn at a scene path: by the scene's id
    /// first, then by its scene path, then by bone and name.</summary>
    private Anchor? AnchorAt(AvatarProject project, string path)
    {
        if (!BridgeAnchorNames.IsAnchorPath(path))
        {
            return null;
        }

        BridgeAnchorInfo? scene = _bones?.Anchors.FirstOrDefault(
            a => string.Equals(a.Path, path, StringComparison.Ordinal));
        // A scene id wins over names: when the scene row at this path carries an id the project
        // knows, that anchor is returned even if its name or bone path has since changed.
        if (scene?.Id is { } sceneId
            && project.Anchors.FirstOrDefault(a => a.Id == sceneId) is { } byId)
        {
            return byId;
        }

        int slash = path.LastIndexOf('/');
        // A path with no slash has an empty bone path; otherwise everything before the last slash
        // is the bone. For "Hips/Spine/TELNELIN Anchor: Left" the bone is "Hips/Spine".
        string bonePath = slash < 0 ? string.Empty : path.Substring(0, slash);
        // The leaf must begin with the anchor prefix, which IsAnchorPath is relied on to have
        // checked; Substring then cuts exactly that prefix's length to leave the anchor's name.
        string name = ScenePathSegments.Leaf(path).Substring("TELNELIN Anchor: ".Length);
        // Match by full scene path first, then fall back to bone plus name; both comparisons are
        // ordinal, so case differences never match.
        return project.Anchors.FirstOrDefault(a => string.Equals(AnchorScenePath(a), path, StringComparison.Ordinal))
            ?? project.Anchors.FirstOrDefault(a => string.Equals(a.BonePath, bonePath, StringComparison.Ordinal)
                && string.Equals(a.Name, name, StringComparison.Ordinal));
    }

    /// <summary>An anchor as a bone row: its authored offsets, and the scene's
    /// world placement when the scene holds it.</summary>
    private static BridgeBone AnchorRow(Anchor anchor, BridgeAnchorInfo? scene, int depth) =>
        new BridgeBone(
            scene?.Path ?? AnchorSpecLists.ScenePath(anchor), anchor.Name, anchor.BonePath, depth,
            (string?)null, false,
            ToBridge(anchor.Position), ToBridge(anchor.Rotation), ToBridge(anchor.Scale),
            null,
            scene?.WorldPosition, scene?.WorldRotation, scene?.WorldScale);

    private static BridgeVector3 ToBridge(TransformVector v) => new BridgeVector3(v.X, v.Y, v.Z);

    /// <summary>
    /// The vectors are copied, so changing the copy does not change the anchor it came from.
    /// </summary>
    private static Anchor CopyOf(Anchor anchor, string? name = null) => new Anchor
    {
        Id = anchor.Id,
        Name = name ?? anchor.Name,
        BonePath = anchor.BonePath,
        BoneDisplayName = anchor.BoneDisplayName,
        Position = anchor.Position.Copy(),
        Rotation = anchor.Rotation.Copy(),
        Scale = anchor.Scale.Copy(),
        CreatedAt = anchor.CreatedAt,
        UpdatedAt = anchor.UpdatedAt,
    };

    /// <summary>
    /// Scale counts as identity at one on every axis, position and rotation at zero; a missing
    /// vector is never identity.
    /// </summary>
    private static bool IsIdentity(Anchor anchor, TransformComponent component) => component switch
    {
        TransformComponent.Position => anchor.Position is { } p && p.X == 0 && p.Y == 0 && p.Z == 0,
        TransformComponent.Rotation => anchor.Rotation is { } r && r.X == 0 && r.Y == 0 && r.Z == 0,
        _ => anchor.Scale is { } s && s.X == 1 && s.Y == 1 && s.Z == 1,
    };

    private static TransformVector Identity(TransformComponent component) =>
        component == TransformComponent.Scale ? TransformVector.One() : TransformVector.Zero();

    /// <summary>The first numbered default name no anchor of the project uses.</summary>
    private string DefaultAnchorName(AvatarProject project)
    {
        // Names are compared ordinally, so a name differing only in case from a default does not
        // count as taken.
        HashSet<string> taken = new HashSet<string>(project.Anchors.Select(a => a.Name), StringComparer.Ordinal);
        // The loop has no upper bound; it ends because the taken set is finite, so some number is
        // always free. With names for 1 and 2 taken it returns the name for 3.
        for (int number = 1; ; number++)
        {
            string name = _strings.Format("Transform_AnchorDefaultNameFormat", number);
            if (!taken.Contains(name))
            {
                return name;
            }
        }
    }

    /// <summary>The bone an anchor hangs from, as shown: its humanoid role,
    /// else the recorded display name, else the scene's name, else its path.</summary>
    private string BoneLabel(Anchor anchor)
    {
        BridgeBone? bone = _bones?.Bones.FirstOrDefault(
            b => string.Equals(b.Path, anchor.BonePath, StringComparison.Ordinal));
        string role = RoleLabel(bone?.HumanBone);
        if (role.Length > 0)
        {
            return role;
        }

        if (anchor.BoneDisplayName.Length > 0)
        {
            return anchor.BoneDisplayName;
        }

        return bone?.Name ?? anchor.BonePath;
    }

    public BridgeAttachmentInfo? Attachment => _attachment;

    /// <summary>The Attach section's description of the selection's
    /// attachment; empty when there is none.</summary>
    [ObservableProperty]
    public partial string AttachmentText { get; set; }

    /// <summary>
    /// The Attach section shows whenever there is text, a picker or an old-format link to show,
    /// even while the attachment text is empty.
    /// </summary>
    public Visibility AttachmentVisibility => AttachmentText.Length > 0 || AttachVisibility == Visibility.Visible || AttachLegacyVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The old-format row never shows together with the picker.
    /// </summary>
    public Visibility AttachLegacyVisibility =>
        AttachVisibility == Visibility.Visible || OldFormatLinkInfo() is null
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// Edit instead is offered only when the entry is edited elsewhere and the selection does not
    /// already follow its target on its own.
    /// </summary>
    public string EditInsteadText => _attachment is { EditsElsewhere: true } info
        && AutoEditTargetOf(info) is null
        ? _strings.Format("Transform_AttachEditInsteadFormat", ObjectDisplayName(info.EditablePath))
        : string.Empty;

    public Visibility EditInsteadVisibility =>
        EditInsteadText.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The edit target label shows only for an object selection reached through an edit entry.
    /// </summary>
    public string EditTargetText =>
        _editEntryPath is not null && SelectedBone is null && _selectedObjectPath is { } path
            ? _strings.Format("Transform_EditTargetFormat", ObjectDisplayName(path))
            : string.Empty;

    public Visibility EditTargetVisibility => EditTargetText.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>The path an object selection follows to be edited, or null
    /// when it is edited where it is.</summary>
    private string? AutoEditTargetOf(BridgeAttachmentInfo info) =>
        TransformPanelSections.AutoEditTarget(
            info.Path, info.EditablePath,
            info.Reasons.Contains(BridgeAttachmentReason.VrcBodyConstraint),
            SelectedBone is null && _selectedObjectPath is not null);

    private void FollowEditTarget(BridgeAttachmentInfo info, string target)
    {
        string? mechanism = info.MechanismPath;
        // The edit entry recorded for the jump is the mechanism when the entry sits at or below it
        // (path equal, or starting with mechanism plus "/"), else the entry's own path. The "/"
        // keeps a sibling such as "A/Bx" from matching mechanism "A/B".
        _pendingEditEntry = mechanism is { Length: > 0 }
            && (string.Equals(mechanism, info.Path, StringComparison.Ordinal)
                || info.Path.StartsWith(mechanism + "/", StringComparison.Ordinal))
            ? mechanism : info.Path;
        // _pendingEditEntry is set only for the length of the jump, and the finally clears it even
        // when JumpTo throws, so no later selection picks it up.
        try
        {
            JumpTo(target);
        }
        finally
        {
            _pendingEditEntry = null;
        }

        // When the jump did not land on the target, the edit entry left from an earlier jump no
        // longer describes the selection and is dropped.
        if (_editEntryPath is not null
            && !string.Equals(_selectedObjectPath, target, StringComparison.Ordinal))
        {
            _editEntryPath = null;
            RaiseSelectionSections();
        }
    }

    /// <summary>
    /// Moves the selection to <paramref name="path"/>: a plug pick when it is
    /// one, else its bone row, else the object itself.
    /// </summary>
    private void JumpTo(string path)
    {
        BridgeBoneList? bones = _bones;
        // A plug path is selected as a plug pick before the bone list is tried.
        if (bones is not null && PlugPaths(bones).Contains(path))
        {
            SelectPlugPick(path);
            return;
        }

        if (bones is not null && bones.Bones.Any(b => string.Equals(b.Path, path, StringComparison.Ordinal)))
        {
            // A bone not among the loaded nodes switches PrimaryOnly off first, so that
            // SelectByPath can find it.
            if (!_nodesByPath.ContainsKey(path))
            {
                PrimaryOnly = false;
            }
            if (SelectByPath(path))
            {
                return;
            }
        }

        // A path that is neither a plug nor a selectable bone is selected as a plain object.
        SelectObject(path);
    }

    /// <summary>True when an outfit item of the project owns the path.</summary>
    private static bool OutfitOwns(AvatarProject project, string path) =>
        OutfitOwnership.Owner(project, path) is not null;

    private string ObjectDisplayName(string path) =>
        SelectedAvatar is { } project
            ? OutfitOwnership.ItemRootName(project, path, _assets, PieceFormat) ?? LeafOf(path)
            : LeafOf(path);
    private string PieceFormat => _strings["Common_ItemPieceNameFormat"];

    /// <summary>True when the attachment locks the selection's position.</summary>
    private bool SurfaceTargetIsLocked => _attachment?.Locked?.Position == true;

    private TELNELIN.Core.Bridge.BridgeAttachmentInfo? PickerInfo()
    {
        // An attachable that carries itself reads as itself; anything else
        // reads through its item's carrier.
        if (_attachment is { IsAttachable: true } info && IsOwnCarrier(info) && !IsOldFormatLink(info))
        {
            return _attachment;
        }
        return _itemCarrier;
    }

    /// <summary>True when the entry names no other mechanism than itself.</summary>
    private static bool IsOwnCarrier(BridgeAttachmentInfo info)
    {
        string? above = info.MechanismPath;
        // An empty mechanism path counts the same as none.
        return above is null || above.Length == 0
            || string.Equals(above, info.Path, StringComparison.Ordinal);
    }
    /// <summary>True when the info names a catalog-free fitting of an own
    /// avatar — one pick moves it to an item and brings the catalog.</summary>
    private bool IsOldFormatLink(BridgeAttachmentInfo? info)
    {
        if (info is not null
            && info.MechanismPath is { Length: > 0 } above
            && SelectedAvatar is { } project
            && OutfitOwns(project, above))
        {
            return TransformPanelSections.IsOldFormatLink(
                info.Mechanism == BridgeAttachmentMechanism.ArmatureLink, above,
                _attachablesRead, _attachables.Select(a => a.Path));
        }
        return false;
    }

    /// <summary>The old-format fitting behind the pick: the entry's own
    /// mechanism, else the project carrier of a plug-owner selection's
    /// reading.</summary>
    private BridgeAttachmentInfo? OldFormatLinkInfo() =>
        IsOldFormatLink(_attachment) ? _attachment
        : _itemCarrier is null && IsOldFormatLink(_carriedPlugAttachment)
            ? _carriedPlugAttachment
        : null;

    public Visibility AttachVisibility =>
        PickerInfo() is not { IsAttachable: true } info || AttachOptions.Count == 0
            || AttachTargetPath() is null
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>Explains why the readout reads zero once an anchor
    /// attachment locks the object's position or rotation.</summary>
    public string AttachedLockedText =>
        PickerInfo() is { TargetAnchorId: not null }
            && _attachment is { } attachment
            && (attachment.Locked.Position || attachment.Locked.Rotation)
            ? _strings["Transform_AttachedSnapsText"]
            : string.Empty;

    public Visibility AttachedLockedVisibility =>
        AttachedLockedText.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>The path Attach acts on — the entry the picker reads — or
    /// null unless an outfit item of the selected avatar owns it.</summary>
    private string? AttachTargetPath()
    {
        if (PickerInfo() is not { } info || SelectedAvatar is not { } project
            || !OutfitOwns(project, info.Path))
        {
            return null;
        }
        return info.Path;
    }

    /// <summary>True when the path is the selection, its edit entry or the
    /// entry the picker reads.</summary>
    private bool SelectionStandsOn(string path) =>
        string.Equals(path, SelectedPath, StringComparison.Ordinal)
        || string.Equals(path, _editEntryPath, StringComparison.Ordinal)
        || string.Equals(path, PickerInfo()?.Path, StringComparison.Ordinal);

    /// <summary>
    /// The row that carries the selection's item: the mechanism above an
    /// attachable that does not carry itself, or the item carrier of a
    /// selected object with no attachment of its own. Null otherwise.
    /// </summary>
    private BridgeAttachmentInfo? ItemCarrierOf(BridgeAttachmentInfo? info)
    {
        // The first branch applies only to an object selection (no bone); it returns the
        // attachable row at the mechanism path, or null when the list holds no such row.
        if (info is not null && info.IsAttachable
            && info.MechanismPath is { Length: > 0 } above
            && !IsOwnCarrier(info) && SelectedBone is null)
        {
            return _attachables.FirstOrDefault(a => string.Equals(a.Path, above, StringComparison.Ordinal));
        }

        // The second branch is only for a selected object whose own reading is not attachable and
        // gives no reasons; any reason means the object has its own attachment story.
        if (info is null || info.IsAttachable || info.Reasons.Count > 0
            || SelectedBone is not null || _selectedObjectPath is not { } selected
            || SelectedAvatar is not { } project)
        {
            return null;
        }

        // The item root is the root above the selection, else the selection itself when an outfit
        // item owns it directly; null when no item owns it.
        string? root = OutfitOwnership.ItemRootAbove(project, selected)
            ?? (OutfitOwns(project, selected) ? selected : null);
        string? path = TransformPanelSections.ItemCarrierFor(
            selected, root,
            _attachables.Select(a => (a.Path, a.IsAttachable && OutfitOwns(project, a.Path))));
        return path is null ? null : _attachables.FirstOrDefault(a => a.Path == path);
    }

    /// <summary>One place every selection-to-carrier refresh goes: the entry's
    /// carrier AND the options the Attach row mirrors — both hang off the
    /// same two inputs.</summary>
    private void RefreshItemCarrier()
    {
        // The carrier must be recomputed before the options are rebuilt, because LoadAttachOptions
        // reads PickerInfo, which may return _itemCarrier.
        _itemCarrier = ItemCarrierOf(_attachment);
        LoadAttachOptions();
    }

    /// <summary>Rebuilds the attach picker's rows for the entry the picker
    /// reads; empty when it is not attachable.</summary>
    private void LoadAttachOptions()
    {
        // The rows, the choices and the index are reset first, so a picker that is not attachable
        // ends empty with no row selected rather than keeping the last entry's rows.
        AttachOptions.Clear();
        _attachChoices = null;
        AttachIndex = -1;
        // The picker rows: the avatar's anchor and bone choices, with the
        // entry's current target selected.
        if (PickerInfo() is { IsAttachable: true } info && SelectedAvatar is { } project)
        {
            AttachChoiceList choices = AttachChoiceList.Build(_strings, project, _bones);
            // EnsureRow is relied on to give the index of the current target, adding a row for it
            // when the built list lacks one, so the picker can always show the current target.
            int current = choices.EnsureRow(AttachChoiceList.CurrentOf(info, project));
            foreach (string label in choices.Labels)
            {
                AttachOptions.Add(label);
            }
            _attachChoices = choices;
            AttachIndex = current;
        }
        // These visibilities derive from AttachOptions and PickerInfo, which no property setter
        // announces, so they are raised by hand after every rebuild.
        OnPropertyChanged(nameof(AttachVisibility));
        OnPropertyChanged(nameof(AttachedLockedText));
        OnPropertyChanged(nameof(AttachedLockedVisibility));
        OnPropertyChanged(nameof(AttachLegacyVisibility));
        OnPropertyChanged(nameof(AttachmentVisibility));
    }

    /// <summary>Attaches the picker's entry to the newly chosen row's target;
    /// picking the current target does nothing.</summary>
    public void PickAttachRow(int index)
    {
        // Every rebuild replaces _attachChoices; an index from an older row list is refused when
        // out of range, and a missing attach target path means there is nothing to attach.
        if (_attachChoices is not { } choices || index < 0 || index >= choices.Targets.Count
            || SelectedAvatar is not { } project || PickerInfo() is not { } info
            || AttachTargetPath() is not { } path)
        {
            return;
        }

        AttachmentTarget target = choices.Targets[index];
        // Choosing the row already in force neither records a journal entry nor starts an attach.
        if (target == AttachChoiceList.CurrentOf(info, project))
        {
            return;
        }

        JournalAttach("transformPicker", target);
        AttachAsync(project.Id, path, target).FireAndForget("transform attach to anchor");
    }

    /// <summary>Records one attach from any surface; <paramref name="target"/>'s
    /// kind decides the words, the origin says which surface picked.</summary>
    private void JournalAttach(string origin, AttachmentTarget target) =>
        _journal?.Record(JournalEventKind.Ui, "TransformAttach", new Dictionary<string, string>
        {
            ["origin"] = origin,
            ["target"] = target.AnchorId is not null ? "anchor"
                : target.BonePath is { Length: > 0 } ? "bone" : "ownSpot",
        });

    /// <summary>Attaches the dropped object at <paramref name="path"/> to
    /// <paramref name="target"/>, with the same rules as the picker.</summary>
    public void AttachObject(string path, AttachmentTarget target)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        if (SelectedAvatar is not { } project)
        {
            return;
        }

        JournalAttach("objectsDrop", target);
        AttachAsync(project.Id, path, target).FireAndForget("transform attach by drop");
    }

    private async Task AttachAsync(Guid projectId, string path, AttachmentTarget target)
    {
        AttachResult result;
        try
        {
            // The attach runs on the thread pool so the UI thread is free while it works; the
            // continuation after the await comes back to the captured context.
            result = await Task.Run(() =>
                _customization.AttachToAnchorAsync(
                    projectId, path,
                    target.AnchorId, target.BonePath));
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            // A path that vanished from the rig ends a selection standing on it.
            if (ex is BridgeException bridge
                && TransformReadFailures.IsPathMissing(bridge)
                && SelectionStandsOn(path))
            {
                ClearSelection();       // a dead path selects nothing
            }
            else
            {
                ShowError(ex, "attach");
            }

            // The options are rebuilt even after a failure, since the failed call may have changed
            // the catalog the picker mirrors.
            LoadAttachOptions();       // the mirrored catalog may have just moved
            return;
        }

        // The selection is refreshed from the store before the result is matched, so the
        // comparisons below see current state.
        RefreshSelectedFromStore();
        // The result is applied to whichever row it belongs to, the selection's own attachment or
        // the carrier the picker mirrors; a result for neither changes no row.
        if (_attachment is { } selected
            && string.Equals(selected.Path, result.Attachment.Path, StringComparison.Ordinal))
        {
            ApplyAttachment(result.Attachment);
        }
        else if (_itemCarrier is { } carrier
            && string.Equals(carrier.Path, result.Attachment.Path, StringComparison.Ordinal))
        {
            // The picker mirrors the carrier while the plug owns the
            // selection: the attach belongs there.
            _itemCarrier = result.Attachment;
            LoadAttachOptions();
        }

        // The follow-up refreshes run for any successful attach, whether or not the result matched
        // a row.
        AfterRecipeEdit(false);
        RefreshAttachablesAsync().FireAndForget("transform attachables read");
        await RefreshBonesAsync(false);
    }

    public void EditInstead()
    {
        if (_attachment is { EditsElsewhere: true } info)
        {
            JumpTo(info.EditablePath);
        }
    }

    private void RefreshAttachment()
    {
        // Each read takes a fresh token; RefreshAttachmentAsync applies its result only while the
        // token is still the latest, so an older, slower read finishing last is dropped.
        int token = ++_attachmentToken;
        // An inactive panel reads as having no selection, so it clears the attachment rather than
        // reading one.
        string? path = _panelActive ? SelectedPath : null;
        // Without a selection, an editor or the avatar's base instance name there is nothing to
        // ask the bridge, and the attachment and carried plug are both cleared.
        if (path is null || !_editorAvailable || SelectedAvatar?.BaseInstanceName is not { } root)
        {
            _carriedPlugAttachment = null;
            ApplyAttachment(null);
            return;
        }

        RefreshAttachmentAsync(token, root, path).FireAndForget("transform attachment read");
    }

    /// <summary>
    /// Reads the selection's attachment — and, for an object with none of its
    /// own, the project part's plug — and applies them only if no newer read
    /// was started meanwhile, so a slow read of a deselected surface can't
    /// resurrect it. A selection edited elsewhere follows its edit target.
    /// </summary>
    private async Task RefreshAttachmentAsync(
        int token, string root, string path)
    {
        BridgeAttachmentInfo? info = await DescribeOrNullAsync(root, path);
        // Both the panel ending and a newer read discard this result; applying it would show the
        // attachment of a selection that has since changed.
        if (UiEnded("transformAttachment") || token != _attachmentToken)
        {
            return;
        }

        // Following an edit target is done only while the selection is still the path that was
        // read; otherwise the read describes something no longer selected.
        if (info is not null && string.Equals(path, SelectedPath, StringComparison.Ordinal)
            && AutoEditTargetOf(info) is { } autoTarget)
        {
            FollowEditTarget(info, autoTarget);
            return;
        }

        // An object with no attachment of its own also reads the project
        // part's plug, which carries it.
        BridgeAttachmentInfo? carriedPlug = null;
        // The plug is read only for a selected object (no bone) that is not attachable and has no
        // reasons of its own.
        if (info is not null && !info.IsAttachable && info.Reasons is { Count: 0 }
            && SelectedBone is null && SectionPlugPath is { } plug)
        {
            carriedPlug = await DescribeOrNullAsync(root, plug);
            // The plug read awaits again, so the token and UI state are checked a second time
            // before anything is applied.
            if (UiEnded("transformAttachment") || token != _attachmentToken)
            {
                return;
            }
        }
        // The carried plug is stored before ApplyAttachment, which reaches it through
        // OldFormatLinkInfo when the visibilities are rebuilt.
        _carriedPlugAttachment = carriedPlug;
        ApplyAttachment(info);
    }

    /// <summary>Reads a path's attachment; a bridge failure reads as none.</summary>
    private async Task<BridgeAttachmentInfo?> DescribeOrNullAsync(
        string root, string path)
    {
        try
        {
            // Only BridgeException is caught; any other failure still reaches the caller.
            return await _bridge.DescribeAttachmentAsync(root, path);
        }
        catch (BridgeException)
        {
            return null;
        }
    }

    private void ApplyAttachment(BridgeAttachmentInfo? info)
    {
        _attachment = info;
        // The carrier is derived from the new info at once, so the groups and picker below never
        // see a carrier left from the previous attachment.
        _itemCarrier = ItemCarrierOf(info);
        BridgeAttachmentLocks locks = info?.Locked ?? BridgeAttachmentLocks.None;
        foreach (TransformGroupViewModel group in Groups)
        {
            // Position and rotation each follow their own lock; every other component, here scale,
            // follows the scale lock.
            group.IsLocked = group.Component switch
            {
                TransformComponent.Position => locks.Position,
                TransformComponent.Rotation => locks.Rotation,
                _ => locks.ScaleLocked,
            };
            // Uniform scaling is set only on the scale group; every other group is turned off, so
            // a uniform flag never stays on a group it does not belong to.
            group.IsUniform = group.Component == TransformComponent.Scale && locks.ScaleUniform;
        }

        AttachmentText = info is null ? string.Empty : Describe(info);
        LoadAttachOptions();
        OnPropertyChanged(nameof(EditInsteadText));
        OnPropertyChanged(nameof(EditInsteadVisibility));
        OnPropertyChanged(nameof(AttachmentVisibility));
        OnPropertyChanged(nameof(AttachVisibility));
        OnPropertyChanged(nameof(SurfaceStateText));
        OnPropertyChanged(nameof(SurfaceSettingsVisibility));
    }
}
