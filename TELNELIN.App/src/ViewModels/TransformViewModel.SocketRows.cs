/*
 * Keeps the transform panel's socket rows in step with the selected avatar project and the latest
 * bone list read from the scene, and reacts to changes in the view model's generated observable
 * properties. Owned sockets (nodes with a SocketId) are matched to project sockets by id and to
 * scene sockets by id. Shipped sockets are matched by path, through the live read or the
 * _sceneSocketsByPath snapshot. RefreshSocketSceneRows rewrites each socket node's BridgeBone row
 * in place, and rebuilds the whole tree only when an owned socket now sits at a different scene
 * path than its node. RefreshSocketTreeIfChanged rebuilds when the project's socket signature
 * changes. The partial On…Changed handlers mostly raise dependent visibility properties or write
 * plug and surface settings back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Detection;
using Microsoft.UI.Dispatching;

namespace TELNELIN.App.ViewModels
{
    public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
    {
        private void RefreshSocketTreeIfChanged()
        {
            // Nothing is rebuilt when the signature matches the cached _socketSignature, when no
            // read is on hand, or when the read belongs to another avatar, so the tree is only
            // rebuilt from a read of the selected avatar.
            if (string.Equals(SocketSignature(SelectedAvatar), _socketSignature, StringComparison.Ordinal)
                || _bones is null || !BonesBelongTo(SelectedAvatar))
            {
                return;
            }
            RebuildTree();
        }

        private void RefreshSocketSceneRows(BridgeBoneList bones)
        {
            AvatarProject? project = SelectedAvatar;
            if (project is null)
            {
                return;
            }
            // Scene sockets are recorded by path before the nodes are visited, so shipped rows
            // below and SceneSocketAt later can find them. Entries are overwritten, not cleared,
            // so paths from earlier reads stay until OnSelectedAvatarChanged clears the map.
            foreach (BridgeSocketInfo scene in bones.Sockets)
            {
                _sceneSocketsByPath[scene.Path] = scene;
            }
            bool moved = false;
            foreach (BoneNodeViewModel node in _nodesByPath.Values)
            {
                if (!node.IsSocket)
                {
                    continue;
                }
                // For an owned socket, the row keeps its depth. Name, bone path and local
                // transform come from the project socket, and world values come from the scene
                // socket with the same id. A node whose id has no project socket keeps its old
                // row.
                if (node.SocketId is Guid id)
                {
                    Socket? owned = project.Sockets.FirstOrDefault(s => s.Id == id);
                    if (owned is null)
                    {
                        continue;
                    }
                    BridgeSocketInfo? sceneSocket = SceneSocketOf(bones, id);
                    node.Bone = OwnedSocketRow(owned, sceneSocket, node.Bone.Depth);
                    // The flag is set when the scene reports the socket at a path other than the
                    // node's. Node paths would then no longer match the scene, so the tree is
                    // rebuilt below.
                    moved |= sceneSocket is not null
                        && !string.Equals(sceneSocket.Path, node.Path, StringComparison.Ordinal);
                }
                else
                {
                    // A shipped socket is found by path only. With no scene entry, the node still
                    // gets a placeholder row from ShippedSocketRow instead of being dropped.
                    _sceneSocketsByPath.TryGetValue(node.Path, out BridgeSocketInfo? sceneSocket);
                    node.Bone = ShippedSocketRow(node.Path, sceneSocket,
                        node.Bone.ParentPath, node.Bone.Depth);
                }
            }
            // After a rebuild the method returns at once, skipping the selection and settings
            // steps below for this read.
            if (moved)
            {
                RebuildTree();
                return;
            }
            // The viewport selection is raised once, when the selected owned socket first appears
            // in a read. _anchorSelectionConfirmed stops it repeating on later reads until
            // OnSelectedBoneChanged sets the flag again.
            if (!_anchorSelectionConfirmed
                && SelectedBone is { } selected
                && selected.SocketId is Guid selectedId
                && bones.Sockets.Any(s => s.Id == selectedId))
            {
                _anchorSelectionConfirmed = true;
                RaiseViewportSelection();
            }
            // Settings are reloaded so the selected socket's panel reflects the row just
            // rewritten.
            if (SelectedBone is { IsSocket: true })
            {
                LoadSocketSettings();
                OnPropertyChanged(nameof(SocketOnBoneText));
            }
        }

        /// <summary>
        /// Each owned socket is joined as id (32 hex digits, "N" format), name and bone path,
        /// followed by each removed override as "removed:" plus its path, all separated by "|". Any
        /// add, rename, re-parent, removal or reordering changes the string. A null project gives
        /// the empty string.
        /// </summary>
        private static string SocketSignature(AvatarProject? project)
        {
            return project is null
                ? string.Empty
                : string.Join("|", project.Sockets.Select(s => $"{s.Id:N}:{s.Name}:{s.BonePath}")
                    .Concat(project.SocketOverrides.Where(o => o.Removed == true).Select(o => "removed:" + o.Path)));
        }

        private Socket? OwnedSocket()
        {
            if (SelectedBone is not { } node || node.SocketId is not { } id)
            {
                return null;
            }
            return SelectedAvatar?.Sockets.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Overrides apply only to shipped sockets, so owned sockets and non-socket nodes give
        /// null. The override is matched by exact ordinal path.
        /// </summary>
        private SocketOverride? SelectedSocketOverride()
        {
            if (SelectedBone is not { } node || node.IsSocket is false || node.IsOwnedSocket)
            {
                return null;
            }
            return SelectedAvatar?.SocketOverrides.FirstOrDefault(o => string.Equals(o.Path, node.Path, StringComparison.Ordinal));
        }

        private BridgeSocketInfo? SceneSocket(Guid id)
        {
            BridgeBoneList? list = _bones;
            return list is null ? null : SceneSocketOf(list, id);
        }

        private static BridgeSocketInfo? SceneSocketOf(BridgeBoneList list, Guid id)
        {
            return list.Sockets.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// The live read wins, and the path snapshot covers sockets missing from it.
        /// </summary>
        private BridgeSocketInfo? SceneSocketAt(string path)
        {
            return _bones?.Sockets.FirstOrDefault(s => string.Equals(s.Path, path, StringComparison.Ordinal))
                ?? (_sceneSocketsByPath.TryGetValue(path, out BridgeSocketInfo? snapshot) ? snapshot : null);
        }

        /// <summary>
        /// Null when no scene socket is known at the path. Otherwise the scene values are combined
        /// with the project's override for that path, which may itself be null.
        /// </summary>
        private SocketShippedValues? ShippedValuesOf(string path)
        {
            BridgeSocketInfo? scene = SceneSocketAt(path);
            if (scene is null)
            {
                return null;
            }
            SocketOverride? edit = SelectedAvatar?.SocketOverrides
                .FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));
            return SocketShippedValues.From(scene, edit);
        }

        /// <summary>
        /// Collects values for scene sockets that report shipped data and passes them to
        /// PruneSocketOverrides. AfterRecipeEdit runs only when the returned count is positive. The
        /// early exits skip the call when there are no overrides or no shipped values. A
        /// CustomizationException is shown under "sockets" and not rethrown.
        /// </summary>
        private void PruneShippedSocketEdits(AvatarProject project, BridgeBoneList bones)
        {
            if (project.SocketOverrides.Count == 0)
            {
                return;
            }
            var shipped = new Dictionary<string, SocketShippedValues>(StringComparer.Ordinal);
            foreach (BridgeSocketInfo scene in bones.Sockets)
            {
                if (scene.Shipped is null)
                {
                    continue;
                }
                SocketShippedValues? values = SocketShippedValues.From(scene,
                    project.SocketOverrides.FirstOrDefault(o => string.Equals(o.Path, scene.Path, StringComparison.Ordinal)));
                if (values is not null)
                {
                    shipped[scene.Path] = values;
                }
            }
            if (shipped.Count == 0)
            {
                return;
            }
            try
            {
                if (_customization.PruneSocketOverrides(project.Id, shipped) > 0)
                {
                    AfterRecipeEdit();
                }
            }
            catch (CustomizationException ex)
            {
                ShowError(ex, "sockets");
            }
        }

        /// <summary>
        /// Prefers where the scene actually holds the socket, falling back to the path
        /// SocketSpecLists builds from the socket.
        /// </summary>
        private string OwnedSocketScenePath(Socket socket)
        {
            return SceneSocket(socket.Id)?.Path ?? SocketSpecLists.ScenePath(socket);
        }

        /// <summary>
        /// Lookup order is: the project socket whose id matches the scene socket at this path; then
        /// any project socket whose scene path equals the path; then bone path plus name. Paths
        /// that are not socket paths give null.
        /// </summary>
        private Socket? OwnedSocketAt(AvatarProject project, string path)
        {
            if (!BridgeSocketNames.IsSocketPath(path))
            {
                return null;
            }
            BridgeSocketInfo? scene = SceneSocketAt(path);
            if (scene?.Id is Guid sceneId)
            {
                Socket? byId = project.Sockets.FirstOrDefault(s => s.Id == sceneId);
                if (byId is not null)
                {
                    return byId;
                }
            }
            // For example, "Hips/Spine/TELNELIN Socket: Hat" gives the bone path "Hips/Spine".
            string bonePath = ParentOfPath(path);
            // Strips the fixed socket prefix from the leaf, e.g. "TELNELIN Socket: Hat" gives "Hat",
            // for the name-and-bone fallback.
            string name = LeafOf(path)["TELNELIN Socket: ".Length..];
            return project.Sockets.FirstOrDefault(s => string.Equals(OwnedSocketScenePath(s), path, StringComparison.Ordinal))
                ?? project.Sockets.FirstOrDefault(s => string.Equals(s.BonePath, bonePath, StringComparison.Ordinal)
                    && string.Equals(s.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Owned rows take the project's local position and rotation with unit scale and no
        /// authored values. World values and the path come from the scene when it has the socket.
        /// </summary>
        private static BridgeBone OwnedSocketRow(Socket socket, BridgeSocketInfo? scene, int depth)
        {
            return new BridgeBone(
                scene?.Path ?? SocketSpecLists.ScenePath(socket),
                socket.Name,
                socket.BonePath,
                depth,
                null,
                false,
                ToBridge(socket.Position),
                ToBridge(socket.Rotation),
                UnitScale,
                null,
                scene?.WorldPosition,
                scene?.WorldRotation,
                scene?.WorldScale);
        }

        /// <summary>
        /// Without a scene socket, the row gets zero position and rotation, unit scale, and no
        /// authored or world values.
        /// </summary>
        private BridgeBone ShippedSocketRow(string path, BridgeSocketInfo? scene, string parentPath, int depth)
        {
            return scene is not null
                ? new BridgeBone(path, ShippedSocketName(path, scene), parentPath, depth, null, false,
                    scene.Position, scene.Rotation, scene.Scale, scene.Authored,
                    scene.WorldPosition, scene.WorldRotation, scene.WorldScale)
                : new BridgeBone(path, ShippedSocketName(path, scene), parentPath, depth, null, false,
                    new BridgeVector3(0, 0, 0), new BridgeVector3(0, 0, 0), UnitScale, null,
                    null, null, null);
        }

        /// <summary>
        /// A null or empty scene name falls back to ObjectDisplayName of the path.
        /// </summary>
        private string ShippedSocketName(string path, BridgeSocketInfo? scene)
        {
            return scene?.Name is { Length: > 0 } named ? named : ObjectDisplayName(path);
        }

        /// <summary>
        /// "Hips/Spine/Chest" gives "Hips/Spine", and a path with no slash gives the empty string.
        /// </summary>
        private static string ParentOfPath(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? string.Empty : path[..slash];
        }

        private static string LeafOf(string path)
        {
            return ScenePathSegments.Leaf(path);
        }

        /// <summary>
        /// True when the component is exactly zero. Any component other than Position or Rotation
        /// always counts as identity.
        /// </summary>
        private static bool IsIdentity(Socket socket, TransformComponent component)
        {
            return component switch
            {
                TransformComponent.Position => socket.Position is { X: 0, Y: 0, Z: 0 },
                TransformComponent.Rotation => socket.Rotation is { X: 0, Y: 0, Z: 0 },
                _ => true,
            };
        }

        /// <summary>
        /// Indexes follow the mode picker order; anything outside 1 to 3, and a null bridge mode
        /// below, falls back to Auto at 0.
        /// </summary>
        private static SocketMode ModeOf(int index) => index switch
        {
            1 => SocketMode.Hole,
            2 => SocketMode.Ring,
            3 => SocketMode.RingOneWay,
            _ => SocketMode.Auto,
        };

        /// <summary>
        /// Inverse of ModeOf for the project's SocketMode, so a mode round-trips through the picker
        /// index.
        /// </summary>
        private static int IndexOf(SocketMode mode) => mode switch
        {
            SocketMode.Hole => 1,
            SocketMode.Ring => 2,
            SocketMode.RingOneWay => 3,
            _ => 0,
        };

        /// <summary>
        /// Uses the same picker indexes for a mode read from the scene. Null or unlisted modes give
        /// 0.
        /// </summary>
        private static int IndexOf(BridgeSocketMode? mode)
        {
            return mode switch
            {
                BridgeSocketMode.Hole => 1,
                BridgeSocketMode.Ring => 2,
                BridgeSocketMode.RingOneWay => 3,
                _ => 0,
            };
        }

        /// <summary>
        /// The label is looked up by string key, and the reset caption is that label formatted into
        /// Transform_SocketResetSettingNameFormat.
        /// </summary>
        private SocketSettingHeaderViewModel SocketHeader(SocketSetting setting, string labelKey)
        {
            string label = _strings[labelKey];
            return new SocketSettingHeaderViewModel(setting, label,
                _strings.Format("Transform_SocketResetSettingNameFormat", label));
        }

        /// <summary>
        /// The bone path comes from the owned socket, else from the scene socket at the node's
        /// path. The label prefers the humanoid role label, then the scene bone's name, then the
        /// owned socket's BoneDisplayName, then the leaf of the bone path.
        /// </summary>
        private string SocketBoneLabel(BoneNodeViewModel node)
        {
            string? bonePath = OwnedSocket()?.BonePath ?? SceneSocketAt(node.Path)?.BonePath;
            if (string.IsNullOrEmpty(bonePath))
            {
                return string.Empty;
            }
            BridgeBone? bone = _bones?.Bones.FirstOrDefault(b => string.Equals(b.Path, bonePath, StringComparison.Ordinal));
            string label = RoleLabel(bone?.HumanBone);
            return label.Length > 0 ? label : bone?.Name ?? OwnedSocket()?.BoneDisplayName ?? LeafOf(bonePath);
        }

        /// <summary>
        /// Uses the same order as SocketBoneLabel without the BoneDisplayName step. An empty path
        /// gives the empty string.
        /// </summary>
        private string BoneLabelOf(string bonePath)
        {
            if (string.IsNullOrEmpty(bonePath))
            {
                return string.Empty;
            }
            BridgeBone? bone = _bones?.Bones.FirstOrDefault(b => string.Equals(b.Path, bonePath, StringComparison.Ordinal));
            string label = RoleLabel(bone?.HumanBone);
            return label.Length > 0 ? label : bone?.Name ?? LeafOf(bonePath);
        }
        partial void OnAnchorStateTextChanged(string value)
        {
            OnPropertyChanged(nameof(AnchorStateVisibility));
        }

        partial void OnAttachmentTextChanged(string value)
        {
            OnPropertyChanged(nameof(AttachmentVisibility));
        }

        partial void OnSelectedAvatarChanged(AvatarProject? value)
        {
            // When the held read is for another avatar, everything derived from it is cleared and
            // a new read is started without being awaited. TreeRebuilt tells listeners that the
            // old nodes are gone.
            if (!BonesBelongTo(value))
            {
                _bones = null;
                _bonesProjectId = null;
                _bonesRoot = null;
                SelectedBone = null;
                Roots = [];
                _nodesByPath.Clear();
                _surfaceSettingsByPath.Clear();
                _sceneSocketsByPath.Clear();
                _scenePlugsByPath.Clear();
                IsAvatarNotInScene = false;
                EndBusyReadSpell();
                TreeRebuilt?.Invoke(this, EventArgs.Empty);
                RefreshBonesAsync().FireAndForget("transform rig read");
            }
            UpdateGates();
            UpdateAutoSyncStatus();
            OnPropertyChanged(nameof(ResetAllVisibility));
            OnPropertyChanged(nameof(ResetEverythingVisibility));
            RaiseSelectionSections();
        }

        /// <summary>
        /// Clears the selection when the avatar id or the base instance name differs. A project
        /// with the same id but a renamed base instance still loses its selection.
        /// </summary>
        partial void OnSelectedAvatarChanged(AvatarProject? oldValue, AvatarProject? newValue)
        {
            if (oldValue?.Id != newValue?.Id
                || !string.Equals(oldValue?.BaseInstanceName, newValue?.BaseInstanceName, StringComparison.Ordinal))
            {
                ClearSelection();
            }
        }

        partial void OnPrimaryOnlyChanged(bool value)
        {
            // Rebuild the tree from the read already on hand and
            // re-point the viewport.
            RebuildTree();
            RaiseViewportSelection();
        }

        partial void OnSelectedBoneChanged(BoneNodeViewModel? value)
        {
            if (value is not null)
            {
                SetSelectedObjectPath(null);
            }
            // The selection counts as shown for an anchor node when the scene anchor with its id
            // sits at the node's path, and for a socket node when the scene socket with its id
            // does. Any other node, or no node, counts as shown.
            bool selectionShown = value is { AnchorId: { } anchorId }
                ? SceneAnchor(anchorId) is { } sceneAnchor
                    && string.Equals(sceneAnchor.Path, value.Path, StringComparison.Ordinal)
                : value is not { SocketId: { } socketId }
                    || SceneSocket(socketId) is { } sceneSocket
                        && string.Equals(sceneSocket.Path, value.Path, StringComparison.Ordinal);
            _anchorSelectionConfirmed = selectionShown;
            // The highlight answers the click before the detail loads below.
            RaiseViewportSelection();
            LoadRows();
            OnPropertyChanged(nameof(RowsVisibility));
            OnPropertyChanged(nameof(NoBoneHintVisibility));
            RaiseSelectionSections();
            OnPropertyChanged(nameof(ResetAllVisibility));
            // Re-selecting the same bone keeps the status it found.
            AnchorName = SelectedAnchor()?.Name ?? string.Empty;
            // The anchor status text is cleared only when the selected path actually changes.
            if (!string.Equals(value?.Path, _anchorStatePath, StringComparison.Ordinal))
            {
                AnchorStateText = string.Empty;
            }
            _anchorStatePath = value?.Path;
            OnPropertyChanged(nameof(AnchorsSectionVisibility));
            OnPropertyChanged(nameof(AddAnchorVisibility));
            OnPropertyChanged(nameof(AnchorEditVisibility));
            OnPropertyChanged(nameof(AnchorOnBoneText));
            LoadSocketSection();
            LoadPlugSection();
        }

        partial void OnAutoSyncStatusTextChanged(string value)
        {
            OnPropertyChanged(nameof(AutoSyncStatusVisibility));
        }

        partial void OnIsAvatarNotInSceneChanged(bool value)
        {
            // Once the avatar is found, the recheck stops and the pending operation is dropped.
            if (!value)
            {
                StopAvatarInSceneRecheck();
                _avatarNotInSceneOp = null;
            }
        }

        partial void OnLollipopStatusTextChanged(string value)
        {
            OnPropertyChanged(nameof(LollipopStatusVisibility));
        }

        partial void OnIsLollipopBusyChanged(bool value)
        {
            OnPropertyChanged(nameof(CanMatchLollipopSkin));
            OnPropertyChanged(nameof(LollipopWhyNot));
        }

        /// <summary>
        /// Each plug handler writes one PlugSetting. The auto toggles for length and radius write
        /// the same setting as their value fields, and also show or hide those fields.
        /// </summary>
        partial void OnPlugDeformationChanged(bool value)
        {
            OnPropertyChanged(nameof(PlugDeformationSettingsVisibility));
            WritePlugSetting(PlugSetting.Deformation);
        }

        partial void OnPlugAutorigChanged(bool value) => WritePlugSetting(PlugSetting.Autorig);
        partial void OnPlugOverrunChanged(bool value) => WritePlugSetting(PlugSetting.Overrun);

        partial void OnPlugAutoLengthChanged(bool value)
        {
            OnPropertyChanged(nameof(PlugLengthFieldVisibility));
            WritePlugSetting(PlugSetting.Length);
        }

        partial void OnPlugLengthChanged(double value) => WritePlugSetting(PlugSetting.Length);

        partial void OnPlugAutoRadiusChanged(bool value)
        {
            OnPropertyChanged(nameof(PlugRadiusFieldVisibility));
            WritePlugSetting(PlugSetting.Radius);
        }

        partial void OnPlugRadiusChanged(double value) => WritePlugSetting(PlugSetting.Radius);
        partial void OnPlugHipAvoidanceChanged(bool value) => WritePlugSetting(PlugSetting.HipAvoidance);

        partial void OnShowItemBonesChanged(bool value)
        {
            RefreshObjects();
            RaiseViewportSelection();
        }

        partial void OnSelectedObjectChanged(TransformObjectRowViewModel? value)
        {
            // Skipped while _syncingSelectedObject is set, or when the row already matches
            // SelectedPath, so setting the row back does not re-run the selection.
            if (_syncingSelectedObject || value is null
                || string.Equals(value.Path, SelectedPath, StringComparison.Ordinal))
            {
                return;
            }
            TransformSelectionKind kind = value.Kind;
            if (kind == TransformSelectionKind.Plug)
            {
                SelectPlugPick(value.Path);
            }
            else if (kind == TransformSelectionKind.Plug)
            {
                SelectByPath(value.Path);
            }
            else
            {
                SelectObject(value.Path);
            }
            // A picker round trip may leave the current row valid (its
            // path is unchanged), so restore it straight away.
            SyncSelectedObjectRow();
        }

        partial void OnGizmoModeChanged(BridgeGizmoMode value)
        {
            OnPropertyChanged(nameof(SurfaceVisibility));
        }

        /// <summary>
        /// Field space is only re-applied while the editor is available.
        /// </summary>
        partial void OnGizmoSpaceChanged(BridgeGizmoSpace value)
        {
            if (_editorAvailable)
            {
                ApplyFieldSpace();
            }
        }

        partial void OnModalStatusChanged(ViewportModalStatus? value)
        {
            // _liveDragPath follows the modal status and is null when no modal is active.
            _liveDragPath = value?.Path;
            OnPropertyChanged(nameof(ModalReadoutText));
            OnPropertyChanged(nameof(ModalVisibility));
        }

        /// <summary>
        /// Each surface field change goes through SurfaceEdited.
        /// </summary>
        partial void OnSurfaceUpIndexChanged(int value)
        {
            SurfaceEdited();
        }

        partial void OnSurfaceOffsetCmChanged(double value)
        {
            OnPropertyChanged(nameof(SurfaceOffsetText));
            SurfaceEdited();
        }

        partial void OnSurfaceKeepRotationChanged(bool value)
        {
            SurfaceEdited();
        }
    }
}
