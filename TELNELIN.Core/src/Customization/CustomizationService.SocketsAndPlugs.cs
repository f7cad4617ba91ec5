/*
 * Edits an avatar project's anchors, its own sockets, and the override layers over shipped sockets
 * and plugs, stages socket icons, and attaches outfit objects to anchors or bones through the
 * editor bridge. Each public method looks the project up through RequireProject, checks its input,
 * changes the project's collections in place, and ends by handing TouchTransforms or Touch a
 * history step. The socket and plug override methods share one pattern: find or create a layer by
 * exact path, merge the patch into it, optionally compare the named settings against shipped
 * values, then commit through CommitSocketOverride or CommitPlugOverride. Those commit helpers
 * drop a layer that has no field left. AttachToAnchorAsync validates locally, adopts the editor,
 * calls the bridge, and then re-reads the project before it writes the attachment.
 */
using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using History = TELNELIN.Core.History;

namespace TELNELIN.Core.Customization {
    public sealed partial class CustomizationService : ICustomizationService {
        /// <summary>Removes an anchor; an outfit still attached to it blocks the removal.</summary>
        public void RemoveAnchor(Guid projectId, Guid anchorId) {
            AvatarProject project = RequireProject(projectId);
            // A missing anchor raises AnchorNotFound before any outfit is inspected.
            Anchor? anchor = project.Anchors.FirstOrDefault(a => a.Id == anchorId)
                ?? throw new CustomizationException(CustomizationError.AnchorNotFound, $"anchor {anchorId} is not on this avatar");

            // Gathers the display name of every applied outfit that has an attachment on this
            // anchor, so the error can name them all. For example, two outfits give "anchor 'Hip'
            // still has A, B attached to it".
            List<string> attached = project.AppliedOutfits
                .Where(o => o.Attachments.Any(a => a.AnchorId == anchorId))
                .Select(o => OutfitDisplayName(project, o))
                .ToList();
            // This refusal means this method never leaves an outfit attachment pointing at an
            // anchor id that is gone.
            if (attached.Count > 0)
                throw new CustomizationException(CustomizationError.AnchorInUse,
                    $"anchor '{anchor.Name}' still has {string.Join(", ", attached)} attached to it");

            project.Anchors.Remove(anchor);
            // The local anchor reference still holds the name after removal, and that name becomes
            // the history subject.
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.AnchorRemove, anchor.Name, ""));
        }

        public Socket AddSocket(Guid projectId, string baseName, string bonePath, string boneDisplayName) {
            AvatarProject project = RequireProject(projectId);
            // The base name may not be blank or contain '/', and the bone path may not be empty. A
            // null bone display name is stored as empty instead of being rejected.
            if (string.IsNullOrWhiteSpace(baseName) || baseName.Contains('/') || string.IsNullOrEmpty(bonePath))
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    "a socket needs a name without '/' and the path of the bone it sits on");

            // A single clock read is used, so CreatedAt and UpdatedAt are equal on a new socket.
            DateTimeOffset now = _time.GetUtcNow();
            // The name is derived from baseName through OwnedObjectNames.Numbered against the
            // names Taken gathers from the project. The menu label starts equal to it, which lets
            // RenameSocket keep the two in step later.
            string name = OwnedObjectNames.Numbered(baseName, OwnedObjectNames.Taken(project));
            var socket = new Socket {
                Name = name,
                MenuName = name,
                BonePath = bonePath,
                BoneDisplayName = boneDisplayName ?? string.Empty,
                CreatedAt = now,
                UpdatedAt = now,
            };
            project.Sockets.Add(socket);
            // The history step takes the final, possibly numbered, name rather than baseName.
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.SocketSet, socket.Name, ""));
            return socket;
        }

        public Socket RenameSocket(Guid projectId, Guid socketId, string name) {
            AvatarProject project = RequireProject(projectId);
            Socket socket = RequireSocket(project, socketId);
            if (string.IsNullOrWhiteSpace(name) || name.Contains('/'))
                throw new CustomizationException(CustomizationError.InvalidEntry, "a socket needs a name, and '/' is reserved for the bridge's paths");

            // The socket itself is left out of the taken set, so renaming it to its current name
            // does not collide with itself.
            string unique = OwnedObjectNames.Unique(name, OwnedObjectNames.Taken(project, except: socket));
            // The menu label follows the name only while it is still the same string as the name.
            if (string.Equals(socket.MenuName, socket.Name, StringComparison.Ordinal))
                socket.MenuName = unique;
            // The name is assigned only after the comparison above, because that comparison must
            // see the old name. For example, Name "Hat" with MenuName "Hat" renamed to "Cap" makes
            // both "Cap", while a MenuName of "Top hat" is left as is.
            socket.Name = unique;
            socket.UpdatedAt = _time.GetUtcNow();
            // The history step records the new name.
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.SocketSet, socket.Name, ""));
            return socket;
        }

        public Socket UpdateSocket(Guid projectId, Socket socket) {
            // The incoming socket is checked for null before the project is looked up.
            ArgumentNullException.ThrowIfNull(socket);
            AvatarProject project = RequireProject(projectId);
            // The stored socket is found by the incoming object's Id. The incoming object is only
            // read from, and its values are copied field by field onto the stored one.
            Socket existing = RequireSocket(project, socket.Id);
            if (string.IsNullOrWhiteSpace(socket.Name) || socket.Name.Contains('/') || string.IsNullOrEmpty(socket.BonePath))
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    "a socket needs a name without '/' and the path of the bone it sits on");
            // Position and Rotation must both be present and finite. All the checks run before any
            // field is copied, so a rejected update leaves the stored socket untouched.
            if (socket.Position == null || socket.Rotation == null || !socket.Position.IsFinite() || !socket.Rotation.IsFinite())
                throw new CustomizationException(CustomizationError.InvalidEntry, $"socket '{socket.Name}' carries a non-finite component");
            // Enum.IsDefined rejects a Mode cast from an integer that is not one of the enum's
            // members.
            if (!Enum.IsDefined(socket.Mode))
                throw new CustomizationException(CustomizationError.InvalidEntry, $"socket '{socket.Name}' carries an unknown mode");

            // The name is made unique against every other owned name, with the socket itself
            // excluded.
            existing.Name = OwnedObjectNames.Unique(socket.Name, OwnedObjectNames.Taken(project, except: existing));
            existing.BonePath = socket.BonePath;
            existing.BoneDisplayName = socket.BoneDisplayName ?? string.Empty;
            existing.Position = socket.Position;
            existing.Rotation = socket.Rotation;
            existing.Deformation = socket.Deformation;
            existing.Mode = socket.Mode;
            existing.LegacyCompatible = socket.LegacyCompatible;
            existing.MenuToggle = socket.MenuToggle;
            // Unlike RenameSocket, MenuName is taken verbatim from the incoming socket, with null
            // becoming empty, rather than following the name.
            existing.MenuName = socket.MenuName ?? string.Empty;
            existing.IncludeInAuto = socket.IncludeInAuto;
            existing.IconSourcePath = socket.IconSourcePath;
            // Id and CreatedAt are not copied, so they keep their stored values.
            existing.UpdatedAt = _time.GetUtcNow();
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.SocketSet, existing.Name, ""));
            return existing;
        }

        public void DeleteSocket(Guid projectId, Guid socketId) {
            AvatarProject project = RequireProject(projectId);
            Socket socket = RequireSocket(project, socketId);
            project.Sockets.Remove(socket);
            // The history subject is the name of the socket just removed.
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.SocketRemove, socket.Name, ""));
        }

        /// <summary>Inserts or edits a socket's layer over a shipped one, keyed by the shipped path. <paramref name="shipped"/> is the
        /// shipped value when there is one; a named setting that matches it is dropped from the layer, and a new layer that then
        /// carries nothing at all is not stored.</summary>
        public SocketOverride? UpsertSocketOverride(Guid projectId, SocketOverride patch, SocketShippedValues? shipped = null) {
            ArgumentNullException.ThrowIfNull(patch);
            AvatarProject project = RequireProject(projectId);
            // The path is the only key that ties a layer to its shipped socket, so it must be
            // present.
            if (string.IsNullOrEmpty(patch.Path))
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    "a socket edit needs the path of the shipped socket it changes");
            // Mode is optional on a patch, and only a value that is present is checked.
            if (patch.Mode is { } mode && !Enum.IsDefined(mode))
                throw new CustomizationException(CustomizationError.InvalidEntry, $"socket edit for '{patch.Path}' carries an unknown mode");

            // fresh records whether this call created the layer. Below, it decides whether a layer
            // emptied by the shipped comparison is dropped silently, with no history step.
            SocketOverride? entry = FindSocketOverride(project, patch.Path);
            bool fresh = entry == null;
            if (entry == null) {
                entry = new SocketOverride { Path = patch.Path, CreatedAt = _time.GetUtcNow() };
                project.SocketOverrides.Add(entry);
            }
            // Removed on the patch is three-way: true stores true, false stores null, and null
            // leaves the layer as it is. The stored value is therefore only ever true or null.
            if (patch.Removed is { } removed)
                entry.Removed = removed ? true : null;
            // A non-null patch value replaces the stored one, and a null keeps it. A patch cannot
            // clear a field this way; clearing happens through the shipped comparison below or
            // through ResetSocketSetting.
            entry.Deformation = patch.Deformation ?? entry.Deformation;
            entry.Mode = patch.Mode ?? entry.Mode;
            entry.LegacyCompatible = patch.LegacyCompatible ?? entry.LegacyCompatible;
            entry.MenuToggle = patch.MenuToggle ?? entry.MenuToggle;
            entry.MenuName = patch.MenuName ?? entry.MenuName;
            entry.IncludeInAuto = patch.IncludeInAuto ?? entry.IncludeInAuto;
            entry.IconSourcePath = patch.IconSourcePath ?? entry.IconSourcePath;

            History.HistoryStepKind kind = History.HistoryStepKind.SocketEdit;
            if (shipped != null) {
                bool differs = false;
                // Only the settings the patch names are compared. Each one whose merged value
                // equals the shipped value is cleared. For example, a shipped Mode of X and a
                // patch setting Mode to X clears Mode and leaves differs false.
                foreach (SocketSetting setting in Enum.GetValues<SocketSetting>()) {
                    if (!patch.Has(setting))
                        continue;
                    if (shipped.Matches(entry, setting)) entry.Clear(setting);
                    else differs = true;
                }
                // If no named setting differs and Removed was not touched, the edit only restored
                // shipped values. A layer this call created that is now empty is removed, and null
                // is returned with no history step. Otherwise the step is recorded as SocketReset.
                if (!differs && patch.Removed == null) {
                    if (fresh && !entry.HasAnyField()) {
                        project.SocketOverrides.Remove(entry);
                        return null;
                    }
                    kind = History.HistoryStepKind.SocketReset;
                }
            }

            // Without shipped values no comparison runs, and the step stays SocketEdit.
            return CommitSocketOverride(project, entry, kind);
        }

        /// <summary>Drops every stored socket setting that matches what the shipped socket now carries, and every layer left
        /// empty by that.</summary>
        public int PruneSocketOverrides(Guid projectId, IReadOnlyDictionary<string, SocketShippedValues> shipped) {
            ArgumentNullException.ThrowIfNull(shipped);
            AvatarProject project = RequireProject(projectId);
            int pruned = 0;
            // The loop runs over a copy, so removing emptied layers from the project's list does
            // not disturb the enumeration.
            foreach (SocketOverride entry in project.SocketOverrides.ToList()) {
                // Layers whose path is absent from the shipped map are left untouched.
                if (!shipped.TryGetValue(entry.Path, out SocketShippedValues? known))
                    continue;
                // Prune returns how many settings it cleared, and the counts are summed across all
                // layers.
                pruned += known.Prune(entry);
                if (!entry.HasAnyField())
                    project.SocketOverrides.Remove(entry);
            }
            // The project is touched only when something was pruned. No history step is passed, so
            // pruning is not recorded as a user step.
            if (pruned > 0)
                TouchTransforms(project, null);
            return pruned;
        }

        public void ResetSocketOverride(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            // RequireSocketOverride raises SocketNotFound when the path has no layer, so resetting
            // a path without an edit fails instead of doing nothing.
            SocketOverride entry = RequireSocketOverride(project, path);
            project.SocketOverrides.Remove(entry);
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.SocketReset, SubjectFor(project, path), ""));
        }

        public SocketOverride? ResetSocketSetting(Guid projectId, string path, SocketSetting setting) {
            AvatarProject project = RequireProject(projectId);
            SocketOverride entry = RequireSocketOverride(project, path);
            // Clearing the last remaining field lets the commit drop the layer and return null.
            entry.Clear(setting);
            return CommitSocketOverride(project, entry, History.HistoryStepKind.SocketReset);
        }

        public SocketOverride? RemoveShippedSocket(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            if (string.IsNullOrEmpty(path))
                throw new CustomizationException(CustomizationError.InvalidEntry, "removing a shipped socket needs its path");

            // An existing layer keeps its other settings and only gains the removed mark.
            SocketOverride entry = FindSocketOverride(project, path) ?? new SocketOverride {
                Path = path,
                CreatedAt = _time.GetUtcNow(),
            };
            // Only a newly created layer is added, so the list never holds the same layer twice
            // through this method.
            if (!project.SocketOverrides.Contains(entry))
                project.SocketOverrides.Add(entry);
            entry.Removed = true;

            return CommitSocketOverride(project, entry, History.HistoryStepKind.ShippedSocketRemove);
        }

        public SocketOverride? RestoreShippedSocket(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            SocketOverride entry = RequireSocketOverride(project, path);
            // If Removed was the only field, the commit drops the layer and returns null.
            entry.Removed = null;
            return CommitSocketOverride(project, entry, History.HistoryStepKind.ShippedSocketRestore);
        }

        // An entry left without any field is dropped rather than stored; the step is recorded either way.
        private SocketOverride? CommitSocketOverride(AvatarProject project, SocketOverride entry, History.HistoryStepKind kind) {
            // The step is built from the path first, so it is recorded whether the layer is kept
            // or dropped.
            var step = new History.HistoryStep(kind, SubjectFor(project, entry.Path), "");
            if (!entry.HasAnyField()) {
                project.SocketOverrides.Remove(entry);
                TouchTransforms(project, step);
                return null;
            }
            // UpdatedAt is stamped only on a layer that is kept.
            entry.UpdatedAt = _time.GetUtcNow();
            TouchTransforms(project, step);
            return entry;
        }

        /// <summary>
        /// The socket is looked up by Id, and a miss raises SocketNotFound.
        /// </summary>
        private static Socket RequireSocket(AvatarProject project, Guid socketId) =>
            project.Sockets.FirstOrDefault(s => s.Id == socketId)
            ?? throw new CustomizationException(CustomizationError.SocketNotFound, $"socket {socketId} is not on this avatar");

        private static SocketOverride RequireSocketOverride(AvatarProject project, string path) =>
            FindSocketOverride(project, path)
            ?? throw new CustomizationException(CustomizationError.SocketNotFound, $"the shipped socket at '{path}' carries no edit");

        private static SocketOverride? FindSocketOverride(AvatarProject project, string path) =>
            project.SocketOverrides.FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));

        // Plug adjustments and removals. Same shape as the socket edits above: a patch names the shipped plug it changes by path,
        // an empty layer is never stored, and each named setting's edit is compared against the shipped value.

        public PlugOverride? UpsertPlugOverride(Guid projectId, PlugOverride patch, PlugShippedValues? shipped = null) {
            ArgumentNullException.ThrowIfNull(patch);
            AvatarProject project = RequireProject(projectId);
            if (string.IsNullOrEmpty(patch.Path))
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    "a plug edit needs the path of the shipped plug it changes");
            // Length and Radius may be absent, but a value that is present must be finite and
            // above zero, and this is checked before any layer is created.
            RequirePositive(patch.Length, patch.Path, "length");
            RequirePositive(patch.Radius, patch.Path, "radius");

            PlugOverride? entry = FindPlugOverride(project, patch.Path);
            bool fresh = entry == null;
            if (entry == null) {
                entry = new PlugOverride { Path = patch.Path, CreatedAt = _time.GetUtcNow() };
                project.PlugOverrides.Add(entry);
            }
            if (patch.Removed is { } removed)
                entry.Removed = removed ? true : null;
            // These fields merge the same way as the socket fields: a null in the patch keeps the
            // stored value.
            entry.Deformation = patch.Deformation ?? entry.Deformation;
            entry.Autorig = patch.Autorig ?? entry.Autorig;
            entry.Overrun = patch.Overrun ?? entry.Overrun;
            entry.HipAvoidance = patch.HipAvoidance ?? entry.HipAvoidance;
            // Length and Radius are copied together with their Auto flags only when the patch
            // names that setting. They are copied verbatim, including null, so a patch naming
            // Length can clear a stored Length, unlike the merges above.
            if (patch.Has(PlugSetting.Length)) {
                entry.AutoLength = patch.AutoLength;
                entry.Length = patch.Length;
            }
            if (patch.Has(PlugSetting.Radius)) {
                entry.AutoRadius = patch.AutoRadius;
                entry.Radius = patch.Radius;
            }

            History.HistoryStepKind kind = History.HistoryStepKind.PlugEdit;
            if (shipped != null) {
                bool differs = false;
                // Each named setting is compared against the shipped value, and a match is
                // cleared, just as for sockets.
                foreach (PlugSetting setting in Enum.GetValues<PlugSetting>()) {
                    if (!patch.Has(setting))
                        continue;
                    if (shipped.Matches(entry, setting)) entry.Clear(setting);
                    else differs = true;
                }
                // A layer this call created that ends up empty is dropped with no history step.
                // Otherwise an edit that only restored shipped values is recorded as PlugReset.
                if (!differs && patch.Removed == null) {
                    if (fresh && !entry.HasAnyField()) {
                        project.PlugOverrides.Remove(entry);
                        return null;
                    }
                    kind = History.HistoryStepKind.PlugReset;
                }
            }

            return CommitPlugOverride(project, entry, kind);
        }

        public int PrunePlugOverrides(Guid projectId, IReadOnlyDictionary<string, PlugShippedValues> shipped) {
            ArgumentNullException.ThrowIfNull(shipped);
            AvatarProject project = RequireProject(projectId);
            int pruned = 0;
            // Iterating a copy allows emptied layers to be removed during the loop. Paths unknown
            // to the shipped map are skipped.
            foreach (PlugOverride entry in project.PlugOverrides.ToList()) {
                if (!shipped.TryGetValue(entry.Path, out PlugShippedValues? known))
                    continue;
                pruned += known.Prune(entry);
                if (!entry.HasAnyField())
                    project.PlugOverrides.Remove(entry);
            }
            // No history step is passed, and the project is touched only when at least one setting
            // was pruned.
            if (pruned > 0)
                TouchTransforms(project, null);
            return pruned;
        }

        public void ResetPlugOverride(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            // A path with no layer raises PlugNotFound.
            PlugOverride entry = RequirePlugOverride(project, path);
            project.PlugOverrides.Remove(entry);
            TouchTransforms(project, new History.HistoryStep(History.HistoryStepKind.PlugReset, SubjectFor(project, path), ""));
        }

        public PlugOverride? ResetPlugSetting(Guid projectId, string path, PlugSetting setting) {
            AvatarProject project = RequireProject(projectId);
            PlugOverride entry = RequirePlugOverride(project, path);
            // If the cleared setting was the last field, the commit drops the layer and returns
            // null.
            entry.Clear(setting);
            return CommitPlugOverride(project, entry, History.HistoryStepKind.PlugReset);
        }

        public PlugOverride? RemoveShippedPlug(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            if (string.IsNullOrEmpty(path))
                throw new CustomizationException(CustomizationError.InvalidEntry, "removing a shipped plug needs its path");

            PlugOverride entry = FindPlugOverride(project, path) ?? new PlugOverride {
                Path = path,
                CreatedAt = _time.GetUtcNow(),
            };
            // Only a newly created layer is added, so an existing one is not listed twice.
            if (!project.PlugOverrides.Contains(entry))
                project.PlugOverrides.Add(entry);
            entry.Removed = true;

            return CommitPlugOverride(project, entry, History.HistoryStepKind.PlugRemove);
        }

        public PlugOverride? RestoreShippedPlug(Guid projectId, string path) {
            AvatarProject project = RequireProject(projectId);
            PlugOverride entry = RequirePlugOverride(project, path);
            // A layer whose only field was Removed is dropped by the commit.
            entry.Removed = null;
            return CommitPlugOverride(project, entry, History.HistoryStepKind.PlugRestore);
        }

        private PlugOverride? CommitPlugOverride(AvatarProject project, PlugOverride entry, History.HistoryStepKind kind) {
            // The step is recorded whether the emptied layer is dropped or kept, and only a kept
            // layer gets a new UpdatedAt.
            var step = new History.HistoryStep(kind, SubjectFor(project, entry.Path), "");
            if (!entry.HasAnyField()) {
                project.PlugOverrides.Remove(entry);
                TouchTransforms(project, step);
                return null;
            }
            entry.UpdatedAt = _time.GetUtcNow();
            TouchTransforms(project, step);
            return entry;
        }

        private static PlugOverride RequirePlugOverride(AvatarProject project, string path) =>
            FindPlugOverride(project, path)
            ?? throw new CustomizationException(CustomizationError.PlugNotFound, $"the shipped plug at '{path}' carries no edit");

        private static PlugOverride? FindPlugOverride(AvatarProject project, string path) =>
            project.PlugOverrides.FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));

        private static void RequirePositive(double? value, string path, string field) {
            // Null passes, while NaN, infinities, zero and negatives are rejected. For example, a
            // radius of 0 yields "carries a radius of 0; it must be above zero". The invariant
            // culture keeps '.' as the decimal point whatever the locale.
            if (value is { } v && (!double.IsFinite(v) || v <= 0))
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    $"the plug edit for '{path}' carries a {field} of {v.ToString(CultureInfo.InvariantCulture)}; it must be above zero");
        }

        // Socket icons are staged under the project's assets before anything is sent; the AssetDatabase is only asked to import
        // them when staging says it is needed.
        private async Task<Dictionary<Guid, string>> StageSocketIconsAsync(AvatarProject project, CancellationToken cancellationToken) {
            // One tuple is sent per user socket and per override layer, and a layer supplies its
            // path in the name slot. The returned map is keyed by those Ids.
            var (iconPaths, staged, needsImport) = IconStaging.Prepare(project.UnityProjectPath,
                project.Sockets.Select(s => (s.Id, s.IconSourcePath, s.Name))
                    .Concat(project.SocketOverrides.Select(o => (o.Id, o.IconSourcePath, Name: o.Path))));

            if (needsImport) {
                // The deadline is the current time plus SceneCommandTimeout, and it is shared by
                // the whole import wait.
                DateTimeOffset deadline = _time.GetUtcNow() + _options.SceneCommandTimeout;
                var missing = await IconStaging.ImportAsync(_bridge, _time, deadline, iconPaths.Values, cancellationToken).ConfigureAwait(false);
                // A non-null result names an icon the AssetDatabase still lacks at the deadline,
                // and it is reported as TextureImportTimedOut.
                if (missing != null)
                    throw new CustomizationException(CustomizationError.TextureImportTimedOut,
                        $"icon '{missing}' never appeared in the AssetDatabase after a refresh");
            }
            return iconPaths;
        }

        public async Task<AttachResult> AttachToAnchorAsync(Guid projectId, string path, Guid? anchorId,
            string? bonePath = null, CancellationToken cancellationToken = default) {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            // An anchor and a bone are mutually exclusive. Passing neither makes the call a
            // detach, because attaching then stays false.
            if (anchorId.HasValue && !string.IsNullOrEmpty(bonePath))
                throw new ArgumentException("An attachment points at an anchor or at a bone, never both.", nameof(bonePath));
            // Validate before adopting the editor; the re-read after the bridge call below is the authoritative state.
            AvatarProject project = RequireProject(projectId);
            // RequireBase yields the avatar root that the bridge call addresses.
            string avatarRoot = RequireBase(project);
            RequireProvisioned(project);
            // For a detach the owning outfit may be null and the call still proceeds, whereas an
            // attach requires one.
            AppliedOutfit? outfit = OutfitOwning(project, path);
            bool attaching = anchorId.HasValue || !string.IsNullOrEmpty(bonePath);
            // The anchor's presence is checked locally, so a stale id fails before the editor is
            // adopted.
            if (anchorId is { } checkedAnchor && project.Anchors.All(a => a.Id != checkedAnchor))
                throw new CustomizationException(CustomizationError.AnchorNotFound, $"anchor {checkedAnchor} is not on this avatar");
            if (attaching && outfit == null)
                throw new CustomizationException(CustomizationError.NotAttachable, $"'{path}' is not part of an applied outfit");

            if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
                throw new CustomizationException(CustomizationError.EditorNotRunning, "the avatar's editor is not running");

            BridgeAttachResult result;
            try {
                // Each filter maps one specific bridge code and reason to a customization error.
                // Any other BridgeException propagates unchanged.
                result = await _bridge.AttachToAnchorAsync(avatarRoot, path, anchorId, bonePath, cancellationToken).ConfigureAwait(false);
            } catch (BridgeException ex) when (ex.Code == BridgeErrorCode.CommandFailed && ex.Reason == "notAttachable") {
                throw new CustomizationException(CustomizationError.NotAttachable, ex.Message, ex);
            } catch (BridgeException ex) when (ex.Code == BridgeErrorCode.CommandFailed && ex.Reason == "targetInsideObject") {
                throw new CustomizationException(CustomizationError.NotAttachable, ex.Message, ex);
            } catch (BridgeException ex) when (ex.Code == BridgeErrorCode.NotFound && ex.Reason == "anchorNotFound") {
                throw new CustomizationException(CustomizationError.AnchorNotFound, ex.Message, ex);
            } catch (BridgeException ex) when (ex.Code == BridgeErrorCode.NotFound && ex.Reason == "boneNotFound") {
                throw new CustomizationException(CustomizationError.BoneNotFound, ex.Message, ex);
            }

            // Re-read after the asynchronous bridge call: a concurrent edit may have replaced the outfit instance meanwhile.
            AvatarProject reread = RequireProject(projectId);
            // The outfit is looked up by the path the bridge returned. It falls back to the
            // instance name of the outfit found before the call, in case that object was replaced.
            AppliedOutfit? live = OutfitOwning(reread, result.Path)
                ?? (outfit == null ? null : reread.AppliedOutfits.FirstOrDefault(o => o.InstanceName == outfit.InstanceName));
            if (live != null) {
                // Any earlier attachment for this path is removed first, so at most one remains
                // per path. A detach only removes it.
                live.Attachments.RemoveAll(a => string.Equals(a.Path, result.Path, StringComparison.Ordinal));
                if (attaching)
                    live.Attachments.Add(new OutfitAttachment { Path = result.Path, AnchorId = anchorId, BonePath = bonePath });
                // The revision is bumped only when an outfit was found. Without one, nothing is
                // written, but the followed overrides and the history step below still go through.
                reread.AttachmentsRevision++;
            }

            // Followed overrides from the bridge result are adopted whether or not an outfit
            // matched.
            FollowedOverrides.Adopt(reread, result.Followed, _time.GetUtcNow(), _assets);
            // The label is the anchor's current name, empty if the anchor is gone by now, or the
            // leaf of the bone path. A detach with neither gives the leaf of an empty path.
            string attachedName = anchorId is { } onAnchor
                ? reread.Anchors.FirstOrDefault(a => a.Id == onAnchor)?.Name ?? string.Empty
                : History.HistorySubjects.Leaf(bonePath ?? string.Empty);
            Touch(reread, attaching
                ? new History.HistoryStep(History.HistoryStepKind.Attach, SubjectFor(reread, result.Path), attachedName)
                : new History.HistoryStep(History.HistoryStepKind.Detach, SubjectFor(reread, result.Path), ""));
            // The path returned is the one the bridge reported, not necessarily the one passed in.
            return new AttachResult(result.Path, anchorId, result.Attachment, bonePath);
        }
    }
}
