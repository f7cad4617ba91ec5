/*
 * Edits an avatar project's toggles, sliders, menu folders and menu overrides, and pushes them to
 * a running editor through a bridge client. Each edit loads the project with RequireProject,
 * validates, changes the project's lists, runs follow-up bookkeeping (mirroring default-on state,
 * one default per exclusive tag, cascading menu moves, settling outfit-switch pieces), then bumps
 * a revision and commits through the committer. The Try readers ping the bridge, check that the
 * open editor holds this project, and turn bridge errors into null. SyncAsync validates cloned
 * live toggles, starts or adopts the editor, stages icons, resolves hue, piece coverage and
 * parameter budget, sends toggle and override specs, saves the scene, and records the revisions it
 * read at the start on a freshly loaded project.
 */
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Toggles;

public sealed partial class ToggleService : IToggleService
{
    /// <summary>
    /// Every public method loads its project through this repository by id, so each call works on
    /// what Find returns at that moment.
    /// </summary>
    private readonly IAvatarProjectRepository _projects;
    /// <summary>
    /// Editor bridge used for the advisory reads, the sync commands and the scene save.
    /// </summary>
    private readonly IUnityBridgeClient _bridge;
    /// <summary>
    /// Starts or adopts the editor for the project's Unity path before a sync sends anything.
    /// </summary>
    private readonly IUnityEditorHost _editorHost;
    /// <summary>
    /// Optional; when null, the settle and budget-fallback events go unrecorded.
    /// </summary>
    private readonly ISessionJournal? _journal;
    /// <summary>
    /// Its SceneCommandTimeout bounds the whole icon import in ImportIconsAsync.
    /// </summary>
    private readonly BridgeClientOptions _options;
    /// <summary>
    /// Clock for the icon-import deadline.
    /// </summary>
    private readonly TimeProvider _time;
    /// <summary>
    /// Receives every touched project, either with a history step or quietly.
    /// </summary>
    private readonly IProjectCommitter _committer;

    public ToggleService(IAvatarProjectRepository projects, IUnityBridgeClient bridge, IUnityEditorHost editorHost, BridgeClientOptions? bridgeOptions = null, TimeProvider? timeProvider = null, IProjectCommitter? committer = null, ISessionJournal? journal = null)
    {
        _projects = projects;
        _bridge = bridge;
        _editorHost = editorHost;
        _journal = journal;
        _options = bridgeOptions ?? new BridgeClientOptions();
        _time = timeProvider ?? TimeProvider.System;
        // With no committer injected, one is built over the same repository with a new
        // ProjectHistories; it gets the timeProvider argument as passed, so a null there stays
        // null instead of becoming TimeProvider.System.
        _committer = committer ?? new ProjectCommitter(_projects, new ProjectHistories(), timeProvider: timeProvider);
    }

    /// <summary>
    /// Validation runs before the add, so a rejected toggle never enters the list. After the add,
    /// the new default is mirrored, other defaults sharing its exclusive tag are cleared, and a
    /// menu with an icon bumps the overrides revision; then the toggles revision is bumped and an
    /// AbilityAdd step committed. The same instance passed in is stored and returned.
    /// </summary>
    public AbilityToggle AddToggle(Guid projectId, AbilityToggle toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        var project = RequireProject(projectId);
        Validate(project, toggle);
        project.Toggles.Add(toggle);
        MirrorDefaultOnToRest(project, toggle);
        // Runs after the add and after mirroring, so the new toggle is already in the list and
        // excluded from the clearing by its id.
        KeepOneDefaultPerTag(project, toggle);
        BumpOverridesForMenuIcon(project, toggle);
        TouchToggles(project, new HistoryStep(HistoryStepKind.AbilityAdd, toggle.Name));
        return toggle;
    }

    /// <summary>
    /// Acts only for a default-on plain toggle with a non-empty tag. Example: A and B share tag
    /// "hat" and B is default-on; adding A with DefaultOn set turns B off and mirrors B's new
    /// default. Tags compare ordinally, so "Hat" and "hat" are separate sets.
    /// </summary>
    private static void KeepOneDefaultPerTag(AvatarProject project, AbilityToggle toggle)
    {
        if (toggle.Kind != ToggleKind.Toggle || !toggle.DefaultOn || toggle.ExclusiveTag is not { Length: > 0 } tag)
            return;
        // The id filter keeps the toggle from switching itself off when this runs after an update.
        foreach (var other in project.Toggles.Where(t => t.Id != toggle.Id && t.DefaultOn && string.Equals(t.ExclusiveTag, tag, StringComparison.Ordinal)))
        {
            other.DefaultOn = false;
            MirrorDefaultOnToRest(project, other);
        }
    }

    /// <summary>
    /// The entry count is taken before Apply changes the project, so the history step reads as a
    /// create when the project had no switch entries and as an update otherwise. The menu and each
    /// entry are validated with their own id as ignoreId, so they aren't reported as duplicates of
    /// themselves.
    /// </summary>
    public OutfitSwitchResult SetOutfitSwitch(Guid projectId, OutfitSwitchRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var project = RequireProject(projectId);
        var alreadyOn = OutfitSwitch.Entries(project).Count;
        var result = OutfitSwitch.Apply(project, request);
        if (result.Menu is { } menu)
            Validate(project, menu, menu.Id);
        foreach (var entry in result.Entries)
        {
            Validate(project, entry, entry.Id);
            MirrorDefaultOnToRest(project, entry);
        }
        // The step name prefers the switch menu's name, then the leaf of the result's page, then
        // the menu name from the request.
        var name = result.Menu?.Name
            ?? (result.Page.Length > 0 ? MenuPaths.Leaf(result.Page) : request.MenuName);
        TouchToggles(project, new HistoryStep(
            alreadyOn == 0 ? HistoryStepKind.OutfitSwitchCreate : HistoryStepKind.OutfitSwitchUpdate, name));
        return result;
    }

    /// <summary>
    /// With no switch entries it returns 0 and commits nothing. The name is read from the first
    /// entry before OutfitSwitch.Remove runs, because the entries are gone afterwards; the count
    /// Remove reports is what the caller gets back.
    /// </summary>
    public int RemoveOutfitSwitch(Guid projectId)
    {
        var project = RequireProject(projectId);
        var entries = OutfitSwitch.Entries(project);
        if (entries.Count == 0)
            return 0;
        var name = entries[0].Page.Length > 0 ? MenuPaths.Leaf(entries[0].Page) : entries[0].Name;
        var removed = OutfitSwitch.Remove(project);
        TouchToggles(project, new HistoryStep(HistoryStepKind.AbilityRemove, name));
        return removed;
    }

    /// <summary>
    /// Bumps the overrides revision when any of <paramref name="involved"/> is a menu with
    /// an icon.
    /// </summary>
    private static void BumpOverridesForMenuIcon(AvatarProject project, params AbilityToggle[] involved)
    {
        // One bump covers any number of icon-bearing menus in the array; an empty array bumps
        // nothing.
        if (involved.Any(t => t.Kind == ToggleKind.Menu && !string.IsNullOrEmpty(t.IconSourcePath)))
            project.MenuOverridesRevision++;
    }

    /// <summary>
    /// Replaces the stored toggle with the given instance at the same index; IndexOf throws
    /// ToggleNotFound first. The old instance is kept as previous so the later steps can compare
    /// the two versions.
    /// </summary>
    public void UpdateToggle(Guid projectId, AbilityToggle toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        var project = RequireProject(projectId);
        var index = IndexOf(project, toggle.Id);
        var previous = project.Toggles[index];
        Validate(project, toggle);
        // Refuses to clear the default of the last default-on member of an exclusive set. Example:
        // tag "shoes" with A default-on and B off; editing A to off throws
        // ExclusiveDefaultRequired, while editing B to on succeeds and KeepOneDefaultPerTag then
        // turns A off.
        if (previous.DefaultOn && !toggle.DefaultOn && toggle.ExclusiveTag is { Length: > 0 } losingTag
            && !project.Toggles.Any(t => t.Id != toggle.Id && t.DefaultOn && string.Equals(t.ExclusiveTag, losingTag, StringComparison.Ordinal)))
            throw new ToggleException(ToggleError.ExclusiveDefaultRequired,
                $"'{toggle.MenuPath}' is the only entry of its switch that is on by default — turn another one on instead");
        // The swap comes after both checks, so a throw leaves the list as it was.
        project.Toggles[index] = toggle;

        // Pieces are matched by path alone, so a piece that keeps its path but changes its outfit
        // asset is not treated as dropped.
        if (OutfitSwitch.IsLookEntry(previous))
        {
            // Outfit pieces the edit dropped from the look are settled back.
            var stopped = previous.PieceTargets.Where(p => p.OutfitAssetId.HasValue
                && !toggle.PieceTargets.Any(q => string.Equals(q.Path, p.Path, StringComparison.Ordinal)));
            OutfitSwitch.SettleLeftPieces(project, stopped, LeftRest.Restore);
        }
        // A moved menu carries its submenu along.
        if (previous.Kind == ToggleKind.Menu && toggle.Kind == ToggleKind.Menu
            && !string.Equals(previous.MenuPath, toggle.MenuPath, StringComparison.Ordinal))
            CascadeMenuMove(project, previous.MenuPath, toggle.MenuPath, toggle.Id);
        // Piece sets are compared as ordinal path sets, so reordering the same targets does not
        // trigger a mirror.
        if (previous.DefaultOn != toggle.DefaultOn
            || !previous.PieceTargets.Select(p => p.Path).ToHashSet(StringComparer.Ordinal)
                .SetEquals(toggle.PieceTargets.Select(p => p.Path)))
            // Mirror the changed default or piece set into the base instance.
            MirrorDefaultOnToRest(project, toggle);
        // Runs on every edit, so a toggle switched on or moved into a new tag clears the other
        // defaults of that tag.
        KeepOneDefaultPerTag(project, toggle);
        OutfitSwitch.RevertShippedParts(project);
        // Both versions are passed, so the overrides revision is bumped when either the old or the
        // new version is a menu with an icon, including an edit that removed the icon.
        BumpOverridesForMenuIcon(project, previous, toggle);
        TouchToggles(project, new HistoryStep(HistoryStepKind.AbilityEdit, toggle.Name));
    }

    /// <summary>
    /// Deletes a slot by id, bumping the toggles revision. A menu comes down with
    /// everything nested under it. Passing <see cref="RemovedPieceRest.Show"/> drops the
    /// rest-hidden overrides the removal leaves behind, so those pieces are shown again.
    /// </summary>
    public void RemoveToggle(Guid projectId, Guid toggleId, RemovedPieceRest piecesRest = RemovedPieceRest.KeepHidden)
    {
        var project = RequireProject(projectId);
        var index = IndexOf(project, toggleId);
        var toggle = project.Toggles[index];
        // Collected before anything is removed, since the subtree is not readable afterwards. For
        // a menu it spans the menu and every entry whose page is at or below its path; only look
        // entries' pieces with an OutfitAssetId are kept.
        var removedPieces = (toggle.Kind != ToggleKind.Menu ? [toggle]
                : project.Toggles.Where(t => t.Id == toggle.Id || MenuPaths.IsSelfOrDescendant(t.Page, toggle.MenuPath)))
            .Where(OutfitSwitch.IsLookEntry).SelectMany(t => t.PieceTargets.Where(p => p.OutfitAssetId.HasValue)).ToList();
        // RestHiddenPiecesOnRemove also has to run while the removed entries are still in the
        // list; overrides marked RestByOutfitSwitch are left in place.
        if (piecesRest == RemovedPieceRest.Show)
        {
            var ours = RestHiddenPiecesOnRemove(project, toggleId).Where(o => !o.RestByOutfitSwitch).ToList();
            foreach (var o in ours)
                project.BuiltInOverrides.Remove(o);
            // BuiltInsRevision moves only when an override was actually dropped.
            if (ours.Count > 0)
                project.BuiltInsRevision++;
        }
        if (toggle.Kind == ToggleKind.Menu)
        {
            var path = toggle.MenuPath;
            // Nested entries are removed here; the menu itself is removed further down by a fresh
            // index lookup.
            var movedSubtree = project.Toggles.Where(t => t.Id != toggle.Id && MenuPaths.IsSelfOrDescendant(t.Page, path)).ToList();
            foreach (var nested in movedSubtree)
                project.Toggles.Remove(nested);
            // Overrides that move entries into the removed menu have nowhere to go any more.
            var orphans = project.MenuOverrides.Where(o => o.MoveTo is { Length: > 0 } to && MenuPaths.IsSelfOrDescendant(MenuPaths.Parent(to), path)).ToList();
            foreach (var orphan in orphans)
                project.MenuOverrides.Remove(orphan);
            if (orphans.Count > 0)
                project.MenuOverridesRevision++;
            // Icon-bearing menus inside the removed subtree count toward the overrides bump too.
            BumpOverridesForMenuIcon(project, movedSubtree.ToArray());
        }
        // The index is looked up again because removing nested entries can shift the menu's
        // position.
        project.Toggles.RemoveAt(IndexOf(project, toggleId));
        // Show maps to LeftRest.Show; the default KeepHidden maps to LeftRest.KeepHidden.
        OutfitSwitch.SettleLeftPieces(project, removedPieces, piecesRest == RemovedPieceRest.Show ? LeftRest.Show : LeftRest.KeepHidden);
        // Re-establishes defaults for whatever switch entries remain and mirrors them.
        AfterSwitchEntriesLeft(project);
        BumpOverridesForMenuIcon(project, toggle);
        TouchToggles(project, new HistoryStep(HistoryStepKind.AbilityRemove, toggle.Name));
    }

    /// <summary>
    /// The project-owned <see cref="BuiltInPartOverrideKind.RestHidden"/> overrides on pieces
    /// that only the removed toggle (or menu subtree) targets. Empty when the toggle is unknown.
    /// </summary>
    public static IReadOnlyList<BuiltInPartOverride> RestHiddenPiecesOnRemove(AvatarProject project, Guid toggleId)
    {
        // Reads only and changes nothing, so it can be called before a removal to see what Show
        // would drop.
        ArgumentNullException.ThrowIfNull(project);
        var toggle = project.Toggles.FirstOrDefault(t => t.Id == toggleId);
        if (toggle is null)
            return Array.Empty<BuiltInPartOverride>();
        List<AbilityToggle> removedEntries = toggle.Kind != ToggleKind.Menu
            ? [toggle]
            : project.Toggles.Where(t => t.Id == toggle.Id || MenuPaths.IsSelfOrDescendant(t.Page, toggle.MenuPath)).ToList();
        // Paths still targeted by any toggle outside the removed set, compared ordinally.
        var kept = project.Toggles.Except(removedEntries)
            .SelectMany(t => t.PieceTargets).Select(p => p.Path).ToHashSet(StringComparer.Ordinal);
        // Only plain toggles outside the BaseClothing role contribute, and a path still in kept is
        // dropped. Example: removing A targeting "Body/Hat" and "Body/Scarf" while B also targets
        // "Body/Scarf" leaves only "Body/Hat".
        var paths = removedEntries.Where(t => t.Kind == ToggleKind.Toggle && t.SwitchRole != OutfitSwitchRole.BaseClothing)
            .SelectMany(t => t.PieceTargets).Select(p => p.Path)
            .Where(p => !kept.Contains(p)).ToHashSet(StringComparer.Ordinal);
        // Of the overrides on those paths, only RestHidden ones not shipped by the outfit switch
        // are returned.
        return project.BuiltInOverrides
            .Where(o => paths.Contains(o.Path) && o is { Kind: BuiltInPartOverrideKind.RestHidden, ShippedByOutfitSwitch: false })
            .ToList();
    }

    /// <summary>
    /// Mirrors each entry EnsureDefaults reports, then reverts shipped parts. It commits nothing;
    /// the caller touches the project.
    /// </summary>
    internal static void AfterSwitchEntriesLeft(AvatarProject project)
    {
        foreach (var entry in OutfitSwitch.EnsureDefaults(project.Toggles, project.AppliedOutfits))
            MirrorDefaultOnToRest(project, entry);
        OutfitSwitch.RevertShippedParts(project);
    }

    public void MoveToggle(Guid projectId, Guid toggleId, string newPage, Guid? insertBeforeToggleId = null)
    {
        ArgumentNullException.ThrowIfNull(newPage);
        var project = RequireProject(projectId);
        var index = IndexOf(project, toggleId);
        var toggle = project.Toggles[index];
        // Example: menu "Props" sent to page "Props/Sub" throws MenuMoveInvalid, since the menu
        // would sit inside itself.
        if (toggle.Kind == ToggleKind.Menu && MenuPaths.IsSelfOrDescendant(newPage, toggle.MenuPath))
            throw new ToggleException(ToggleError.MenuMoveInvalid, $"menu '{toggle.MenuPath}' cannot move under itself");
        // Both values are read before Page changes, because MenuPath is compared with the old one
        // after the move.
        var oldMenuPath = toggle.MenuPath;
        var oldPage = toggle.Page;
        toggle.Page = newPage;
        try
        {
            // Validation sees the new page, so a duplicate menu path at the destination is caught;
            // the catch restores the page before rethrowing.
            Validate(project, toggle, ignoreId: toggle.Id);
        }
        catch
        {
            toggle.Page = oldPage; // don't leave the definition in a state it was rejected for
            throw;
        }
        // Removing first means an insert-before id equal to the toggle's own id is not found, and
        // the toggle lands last.
        project.Toggles.RemoveAt(index);
        // An insertion point that isn't found lands the toggle last.
        var insertIndex = project.Toggles.Count;
        if (insertBeforeToggleId is { } beforeId)
        {
            for (var i = 0; i < project.Toggles.Count; i++)
            {
                if (project.Toggles[i].Id == beforeId)
                {
                    insertIndex = i;
                    break;
                }
            }
        }
        project.Toggles.Insert(insertIndex, toggle);
        // Only a menu whose path actually changed drags its nested entries and override targets
        // along.
        if (toggle.Kind == ToggleKind.Menu && !string.Equals(oldMenuPath, toggle.MenuPath, StringComparison.Ordinal))
            CascadeMenuMove(project, oldMenuPath, toggle.MenuPath, toggle.Id);
        BumpOverridesForMenuIcon(project, toggle);
        TouchToggles(project, new HistoryStep(HistoryStepKind.AbilityMove, toggle.Name));
    }

    /// <summary>
    /// Rewrites nested pages by swapping the old prefix. Example: old "Props", new "Extras/Props":
    /// page "Props/Hats" keeps its tail "/Hats" and becomes "Extras/Props/Hats". MoveTo targets
    /// whose parent is at or below the old path are rewritten the same way, and the overrides
    /// revision moves once if any were. The moved menu is excluded by id because its page is
    /// already set.
    /// </summary>
    private static void CascadeMenuMove(AvatarProject project, string oldPath, string newPath, Guid movedId)
    {
        foreach (var nested in project.Toggles.Where(t => t.Id != movedId && MenuPaths.IsSelfOrDescendant(t.Page, oldPath)))
            nested.Page = newPath + nested.Page[oldPath.Length..];
        var movedOverride = false;
        foreach (var o in project.MenuOverrides)
            if (o.MoveTo is { Length: > 0 } to && MenuPaths.IsSelfOrDescendant(MenuPaths.Parent(to), oldPath))
            {
                o.MoveTo = newPath + to[oldPath.Length..];
                movedOverride = true;
            }
        if (movedOverride)
            project.MenuOverridesRevision++;
    }

    /// <summary>
    /// Upserts by ordinal path. On replace, the stored Id and CreatedAt are copied onto the
    /// incoming object, so identity survives and icons staged by id stay attached. The caller's
    /// object itself is stored and returned.
    /// </summary>
    public MenuOverride SetMenuOverride(Guid projectId, MenuOverride menuOverride)
    {
        ArgumentNullException.ThrowIfNull(menuOverride);
        var project = RequireProject(projectId);
        ValidateMenuOverride(menuOverride);
        var index = IndexOfOverride(project, menuOverride.Path);
        if (index >= 0)
        {
            menuOverride.Id = project.MenuOverrides[index].Id;
            menuOverride.CreatedAt = project.MenuOverrides[index].CreatedAt;
            project.MenuOverrides[index] = menuOverride;
        }
        else
            project.MenuOverrides.Add(menuOverride);
        TouchMenuOverrides(project, new HistoryStep(HistoryStepKind.MenuEdit, MenuPaths.Leaf(menuOverride.Path)));
        return menuOverride;
    }

    /// <summary>
    /// Throws MenuOverrideNotFound when nothing sits on the path; otherwise removal bumps the
    /// overrides revision so the next sync sends the shorter list.
    /// </summary>
    public void RemoveMenuOverride(Guid projectId, string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var project = RequireProject(projectId);
        var index = IndexOfOverride(project, path);
        if (index < 0)
            throw new ToggleException(ToggleError.MenuOverrideNotFound, $"no override on menu path '{path}'");
        project.MenuOverrides.RemoveAt(index);
        TouchMenuOverrides(project, new HistoryStep(HistoryStepKind.MenuReset, MenuPaths.Leaf(path)));
    }

    /// <summary>
    /// Returns null without touching the bridge when no base is applied or no Unity path is set.
    /// </summary>
    public async Task<BridgeMenuInventory?> TryGetMenuInventoryAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        if (project.BaseInstanceName is null || project.UnityProjectPath is null)
            return null;
        try
        {
            var ping = await _bridge.PingAsync(cancellationToken).ConfigureAwait(false);
            // Null when the editor reports a project that ProjectOwnership does not match to this
            // path, so another open project's menu is not read.
            if (!ProjectOwnership.OwnsProject(ping.ProjectName, project.UnityProjectPath))
                return null;
            return await _bridge.ListMenuItemsAsync(project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException ex) when (!ForeignPlayMode.IsRefusal(ex))
        {
            // Inventory is advisory: an editor that won't answer reads the same as none
            // running. A play-mode refusal is passed on to the caller.
            return null;
        }
    }

    /// <summary>
    /// Same guard as the inventory read, but every BridgeException returns null, play-mode refusals
    /// included.
    /// </summary>
    public async Task<IReadOnlyList<BridgeFxAbility>?> TryGetAbilityEffectsAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        if (project.BaseInstanceName is null || project.UnityProjectPath is null)
            return null;
        try
        {
            var ping = await _bridge.PingAsync(cancellationToken).ConfigureAwait(false);
            if (!ProjectOwnership.OwnsProject(ping.ProjectName, project.UnityProjectPath))
                return null;
            return await _bridge.TraceFxAbilitiesAsync(project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            return null; // advisory, like the inventory
        }
    }

    /// <summary>
    /// Same ping and ownership guard, and every bridge error becomes null.
    /// </summary>
    public async Task<BridgeGoGoLocoState?> TryGetGoGoLocoStateAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        if (project.BaseInstanceName is null || project.UnityProjectPath is null)
            return null;
        try
        {
            var ping = await _bridge.PingAsync(cancellationToken).ConfigureAwait(false);
            if (!ProjectOwnership.OwnsProject(ping.ProjectName, project.UnityProjectPath))
                return null;
            return await _bridge.GetGoGoLocoStateAsync(project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            return null; // advisory, like the inventory
        }
    }

    /// <summary>
    /// Same ping and ownership guard; a failed measurement becomes null.
    /// </summary>
    public async Task<BridgeScenePerformance?> TryMeasurePerformanceAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        if (project.BaseInstanceName is null || project.UnityProjectPath is null)
            return null;
        try
        {
            var ping = await _bridge.PingAsync(cancellationToken).ConfigureAwait(false);
            if (!ProjectOwnership.OwnsProject(ping.ProjectName, project.UnityProjectPath))
                return null;
            return await _bridge.MeasureAvatarPerformanceAsync(project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            return null; // advisory, like the inventory
        }
    }

    /// <summary>
    /// The projected cost is computed from the stored toggles without the editor. A measured result
    /// carries the editor's used and max bits and its parameters; an unreachable editor, or one
    /// holding another project, gives 0 used bits, the default maximum and the unmeasured flag.
    /// </summary>
    public async Task<ToggleBudget> GetBudgetAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var projected = ParameterBudget.ProjectedCost(project.Toggles);
        if (project.BaseInstanceName is not null && project.UnityProjectPath is not null)
        {
            try
            {
                var ping = await _bridge.PingAsync(cancellationToken).ConfigureAwait(false);
                if (ProjectOwnership.OwnsProject(ping.ProjectName, project.UnityProjectPath))
                {
                    var avatarParameters = await _bridge.GetAvatarParametersAsync(project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
                    return new ToggleBudget(avatarParameters.UsedBits, projected, avatarParameters.MaxBits, true, avatarParameters.Parameters);
                }
            }
            catch (BridgeException)
            {
                // The editor isn't reachable — show the projection alone, unmeasured.
            }
        }
        return new ToggleBudget(0, projected, ParameterBudget.DefaultMaxBits, false);
    }

    public async Task<ToggleSyncResult> SyncAsync(Guid projectId, IProgress<ToggleStage>? progress = null, bool adoptOnly = false, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        // A base is required first because the toggles attach to the avatar root.
        if (project.BaseInstanceName is null)
            throw new ToggleException(ToggleError.BaseNotApplied,
                "apply a base before syncing toggles — they attach to the avatar root");
        if (project.UnityProjectPath is null || !Directory.Exists(project.UnityProjectPath))
            throw new ToggleException(ToggleError.ProjectNotProvisioned,
                $"project '{project.Name}' has no Unity project on disk");

        var skipped = new List<SkippedAbility>();
        // Live toggles are clones, so stripping, hue trimming and default fixing during the sync
        // leave the stored toggles alone.
        var live = LiveToggles(project, skipped);
        PieceReads? pieceReads = null;
        // Every live toggle and override is validated before the editor starts, so a bad
        // definition fails the sync before anything is sent.
        foreach (var piece in live)
            Validate(project, piece);
        foreach (var menuOverride in project.MenuOverrides)
            ValidateMenuOverride(menuOverride);
        // These are the revisions recorded as synced at the end, even if edits land while the
        // bridge calls are pending.
        var revision = project.TogglesRevision;
        var overridesRevision = project.MenuOverridesRevision;

        progress?.Report(ToggleStage.StartingEditor);
        // Adopt-only attaches to an editor that already has this project open; if none
        // does, the sync is a no-op.
        if (adoptOnly)
        {
            // When no editor is attached, an empty result is returned and no synced revision is
            // recorded.
            var attached = await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false);
            if (!attached)
                return new ToggleSyncResult(0, [], [], 0);
        }
        else
        {
            await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        progress?.Report(ToggleStage.PreparingIcons);
        // The import runs only when PrepareIcons staged at least one icon.
        var (iconPaths, skippedIcons, stagedAny) = PrepareIcons(project);
        if (stagedAny)
            await ImportIconsAsync(iconPaths.Values, cancellationToken).ConfigureAwait(false);

        progress?.Report(ToggleStage.Syncing);
        // Hue resolution can drop toggles from live and trim their renderer lists, so it runs
        // before piece coverage and spec building.
        var hueSpecs = await ResolveHueSpecsAsync(project, live, skipped, cancellationToken).ConfigureAwait(false);
        pieceReads = await ResolvePieceCoverageAsync(project, live, cancellationToken).ConfigureAwait(false);
        var coverage = pieceReads?.Coverage;
        // A settle that changed hides supplies the overrides revision to record; a null keeps the
        // one read at the start.
        overridesRevision = SettleOutfitSwitchHides(projectId, project, coverage) ?? overridesRevision;
        var denied = await ResolveTakeOverBudgetAsync(project, pieceReads, cancellationToken).ConfigureAwait(false);
        var deferredSwitchPaths = new HashSet<string>(StringComparer.Ordinal);
        // Fixes defaults on the live clones only; the returned entries are not used here.
        OutfitSwitch.EnsureDefaults(live, project.AppliedOutfits);
        // One off-state entry per exclusive set.
        var offEntryIds = live.Where(t => t.Kind == ToggleKind.Toggle && t.ExclusiveTag is { Length: > 0 })
            .GroupBy(t => t.ExclusiveTag!, StringComparer.Ordinal)
            .Select(g => OutfitSwitch.OffStateEntry(g.ToArray())?.Id)
            .Where(id => id.HasValue)
            .ToHashSet();
        // Menus produce no toggle spec. Each other toggle gets a piece plan and an outfit plan;
        // their adopted parameters join driven, and their adopted menu paths are collected so
        // hides on those switches are held back from the override sync.
        var parameterspecs = new List<BridgeToggleSpec>();
        // Parameters taken over by any toggle; recorded on the project after the sync.
        var driven = new HashSet<string>(StringComparer.Ordinal);
        foreach (var t in live.Where(t => t.Kind != ToggleKind.Menu))
        {
            // A blocked piece throws PieceSwitchNotHidden here, which aborts the whole sync before
            // any spec is sent.
            var (pieceAnimated, pieceGate) = PartitionPieceTargets(project, t, coverage, denied);
            var (outfitAnimated, outfitGate) = PartitionOutfitRoots(project, t, coverage, denied);
            var adopt = Union(pieceGate?.AdoptParameters, outfitGate?.AdoptParameters);
            driven.UnionWith(adopt ?? []);
            var adoptPaths = Union(pieceGate?.AdoptMenuPaths, outfitGate?.AdoptMenuPaths);
            if (adoptPaths is not null)
                deferredSwitchPaths.UnionWith(adoptPaths);
            // Blendshapes are null when there are none, the exclusive tag goes only with plain
            // toggles, and the icon and hue spec are looked up by id, null when absent.
            parameterspecs.Add(new BridgeToggleSpec(
                t.MenuPath, outfitAnimated, pieceAnimated,
                t.Blendshapes.Count <= 0 ? null : t.Blendshapes.Select(b => new BridgeBlendshapeSpec(b.Name, b.Value)).ToList(),
                t.Kind == ToggleKind.Slider, t.DefaultOn, t.Saved,
                t.Kind == ToggleKind.Toggle ? t.ExclusiveTag : null,
                iconPaths.GetValueOrDefault(t.Id),
                hueSpecs.GetValueOrDefault(t.Id),
                adopt, adoptPaths,
                offEntryIds.Contains(t.Id),
                Inverted(pieceGate?.AdoptParameters, pieceGate?.InvertedParameters,
                    outfitGate?.AdoptParameters, outfitGate?.InvertedParameters),
                Inverted(pieceGate?.AdoptMenuPaths, pieceGate?.InvertedMenuPaths,
                    outfitGate?.AdoptMenuPaths, outfitGate?.InvertedMenuPaths)));
        }
        // One call carries every toggle spec.
        var result = await _bridge.SyncTogglesAsync(project.BaseInstanceName, parameterspecs, cancellationToken).ConfigureAwait(false);

        // Custom menu icons on folders without an override of their own.
        var overridesApplied = 0;
        var overridespecs = project.Toggles
            .Where(t => t.Kind == ToggleKind.Menu && iconPaths.ContainsKey(t.Id)
                && !project.MenuOverrides.Any(o => string.Equals(o.Path, t.MenuPath, StringComparison.Ordinal)))
            .Select(t => new BridgeMenuOverrideSpec(t.MenuPath, false, null, iconPaths[t.Id]))
            .ToList();
        // Per override, a null IconSourcePath sends null, an empty one sends an empty string, and
        // otherwise the icon staged for its id is sent, null if staging skipped it. Folder-icon
        // specs are appended after the overrides.
        if (project.MenuOverrides.Count > 0 || project.MenuOverridesRevision > 0 || overridespecs.Count > 0)
        {
            // Overrides are sent whenever any ever existed, so clearing them all also reaches
            // the avatar. Hides on switches a toggle took over are left out.
            var specs = project.MenuOverrides
                .Where(o => !o.Hide || !deferredSwitchPaths.Contains(o.Path))
                .Select(o => new BridgeMenuOverrideSpec(o.Path, o.Hide, o.MoveTo,
                     o.IconSourcePath is null ? null : o.IconSourcePath.Length == 0
                        ? string.Empty : iconPaths.GetValueOrDefault(o.Id)))
                .Concat(overridespecs).ToList();
            var overridesResult = await _bridge.SyncMenuOverridesAsync(project.BaseInstanceName, specs, cancellationToken).ConfigureAwait(false);
            overridesApplied = overridesResult.Applied;
        }

        // A scene that was not saved throws, so no synced revision or take-over list is recorded.
        var saveResult = await _bridge.SaveSceneAsync(cancellationToken).ConfigureAwait(false);
        if (!saveResult.Saved)
        {
            throw new BridgeException(BridgeErrorCode.CommandFailed, "the editor did not save the scene", method: "saveScene");
        }

        // An edit made while the bridge was mid-call has advanced the project past these
        // revisions; recording the ones read at the start keeps it visible to the next sync.
        project = RequireProject(projectId);
        project.TogglesSyncedRevision = revision;
        project.MenuOverridesSyncedRevision = overridesRevision;
        // Stored sorted ordinally, so the saved lists do not depend on hash-set order.
        project.TakenOverParameters = driven.Order(StringComparer.Ordinal).ToList();
        project.BudgetDeniedParameters = denied.Order(StringComparer.Ordinal).ToList();
        project.TakeOverRule = 1;
        // No history step, so the bookkeeping is committed quietly.
        Touch(project);
        return new ToggleSyncResult(result.Synced, result.IconFailures, skippedIcons, overridesApplied) { SkippedAbilities = skipped };
    }

    /// <summary>
    /// Hides the switches the coverage shows as covered, records how many parts that added,
    /// and stores the same change on a fresh copy of the project. Returns the overrides
    /// revision to record, or null when nothing changed.
    /// </summary>
    private int? SettleOutfitSwitchHides(Guid projectId, AvatarProject project, IReadOnlyDictionary<string, PieceCoverage>? coverage)
    {
        // Parts are counted before hiding so the journal gets the difference. Example: 3 tracked
        // parts before and 5 after record "parts" as 2.
        var tracked = project.MenuOverrides.Sum(o => o.OutfitSwitchParts.Count);
        if (coverage is null || !OutfitSwitch.HideCoveringSwitches(project, coverage))
            return null;
        _journal?.Record(JournalEventKind.Action, "OutfitSwitchHidesSettled", new Dictionary<string, string>
        {
            ["parts"] = (project.MenuOverrides.Sum(o => o.OutfitSwitchParts.Count) - tracked).ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["outfitRoots"] = OutfitSwitch.TracksOutfitRootHides(project) ? "true" : "false",
        });
        // The same hides are applied to the working project, whose revision is returned, and again
        // to a freshly loaded copy, which is what gets committed.
        var fresh = RequireProject(projectId);
        OutfitSwitch.HideCoveringSwitches(fresh, coverage);
        Touch(fresh);
        return project.MenuOverridesRevision;
    }

    /// <summary>
    /// The live toggles sync should apply, parsed from copies so normalization never reaches
    /// the stored ones — any stripped down to nothing are left out and named into
    /// <paramref name="skipped"/>, as are those that were stripped in part.
    /// </summary>
    private static List<AbilityToggle> LiveToggles(AvatarProject project, List<SkippedAbility> skipped)
    {
        // Clones are made first so Strip and removal act on copies.
        var live = project.Toggles.Select(t => t.Clone()).ToList();
        // An orphan with nothing left is recorded as a whole skip and removed; otherwise it is
        // recorded as partial and stripped in place.
        foreach (var orphan in OutfitAbilities.Find(live, project.AppliedOutfits.ToArray(), []))
        {
            RecordSkipped(skipped, orphan.Toggle, orphan.NothingLeft);
            if (orphan.NothingLeft)
                live.Remove(orphan.Toggle);
            else
                orphan.Strip();
        }
        return live;
    }

    /// <summary>
    /// Records a toggle as skipped once; a later whole skip upgrades an earlier partial one.
    /// </summary>
    private static void RecordSkipped(List<SkippedAbility> skipped, AbilityToggle toggle, bool whole)
    {
        // Example: a toggle recorded as partial by LiveToggles and later emptied by hue resolution
        // becomes Whole; a partial after a whole leaves it whole.
        var index = skipped.FindIndex(s => s.Id == toggle.Id);
        if (index < 0)
            skipped.Add(new SkippedAbility(toggle.Id, toggle.Name, toggle.MenuPath, whole));
        else if (whole)
            skipped[index] = skipped[index] with { Whole = true };
    }

    /// <summary>
    /// Renderer paths that leave the project stop being hue targets before upload. A hue
    /// radial is kept while other renderers remain and removed only when nothing is left.
    /// </summary>
    private async Task<Dictionary<Guid, BridgeHueSpec>> ResolveHueSpecsAsync(AvatarProject project, List<AbilityToggle> live, List<SkippedAbility> skipped, CancellationToken cancellationToken)
    {
        // With no hue toggles it returns an empty map without calling the bridge.
        var hueToggles = live.Where(t => t.HueRendererPaths.Count > 0).ToList();
        if (hueToggles.Count == 0)
            return [];
        // One material listing serves every hue toggle's renderers.
        var renderers = await _bridge.ListMaterialsAsync(project.BaseInstanceName!,
            new BridgeMaterialPropertyQuery(null, ShaderFamilies.HueQueryFloats()), cancellationToken).ConfigureAwait(false);
        var byPath = renderers.ToDictionary(r => r.Path, StringComparer.Ordinal);
        var specs = new Dictionary<Guid, BridgeHueSpec>();
        foreach (var toggle in hueToggles)
        {
            // Renderers missing from the listing are dropped from the clone. It counts as a whole
            // skip only when no renderers and no blendshapes remain; a toggle left with
            // blendshapes alone stays live but gets no hue spec.
            if (toggle.HueRendererPaths.Any(p => !byPath.ContainsKey(p)))
            {
                var liveP = toggle.HueRendererPaths.Where(byPath.ContainsKey).ToList();
                toggle.HueRendererPaths = liveP;
                var emptied = liveP.Count == 0 && toggle.Blendshapes.Count == 0;
                RecordSkipped(skipped, toggle, emptied);
                if (emptied)
                    live.Remove(toggle);
                if (liveP.Count == 0)
                    continue;
            }
            List<BridgeHueBinding> bindings = [];
            foreach (var path in toggle.HueRendererPaths)
            {
                var renderer = byPath[path];
                // Slots without a material are ignored, and each shader family is handled once per
                // renderer.
                foreach (var family in renderer.Slots.Where(s => s.MaterialName is not null)
                    .Select(s => ShaderFamilies.Classify(s.ShaderName)).Distinct().ToList())
                {
                    var hue = ShaderFamilies.HueFor(family);
                    // An unknown family, or a property already bound on this renderer, adds
                    // nothing.
                    if (hue is null || bindings.Any(b => b.RendererPath == path && b.Property == hue.ActionProperty))
                        continue; // a renderer's materials are usually one family; the list is for multi-material ones
                    var gates = hue.Gates is { Count: > 0 }
                        ? (IReadOnlyList<BridgeHueGate>)hue.Gates.Select(g => new BridgeHueGate(g.Property, g.Value, g.Keyword)).ToList()
                        : null;
                    if (hue.IsVector)
                    {
                        // Without a readable current value the renderer gets no binding.
                        var current = renderer.Slots.Select(s => ReadVector(s, hue.ActionProperty)).FirstOrDefault(v => v is not null);
                        if (current is not null)
                        {
                            // Example: a current value of (0.2, 0.5, 0.5, 1) gives a from-value of
                            // (1.2, 0.5, 0.5, 1), with 0 as the to-value.
                            var from = new[] { current[0] + 1, current[1], current[2], current[3] };
                            bindings.Add(new BridgeHueBinding(path, hue.ActionProperty, "vector", 0, from, hue.MarkAnimated, gates));
                        }
                    }
                    else
                        bindings.Add(new BridgeHueBinding(path, hue.ActionProperty, "float", hue.To, null, hue.MarkAnimated, gates));
                }
            }
            // A hue toggle whose renderers yield no binding at all fails the sync.
            if (bindings.Count == 0)
                throw new ToggleException(ToggleError.HueTargetInvalid,
                    $"hue radial '{toggle.MenuPath}': none of its renderers use a shader with a known hue control");
            specs[toggle.Id] = new BridgeHueSpec(bindings);
        }
        return specs;
    }

    /// <summary>
    /// Looks up the property name followed by each suffix in ShaderFamilies.VectorComponents, in
    /// order; any missing component makes the whole vector null.
    /// </summary>
    private static double[]? ReadVector(BridgeMaterialSlot slot, string property)
    {
        var components = ShaderFamilies.VectorComponents;
        var vector = new double[components.Count];
        for (var i = 0; i < components.Count; i++)
            if (!slot.Floats.TryGetValue(property + components[i], out vector[i]))
                return null;
        return vector;
    }

    /// <summary>
    /// Null when the toggle targets no asset. Each asset expands to every applied outfit with that
    /// asset id, so an asset applied twice yields two instance names; an unapplied asset throws
    /// TargetNotApplied.
    /// </summary>
    private static IReadOnlyList<string>? ResolveTargets(AvatarProject project, AbilityToggle toggle)
    {
        if (toggle.TargetAssetIds.Count == 0)
            return null;
        List<string> targets = [];
        targets.AddRange(toggle.TargetAssetIds.SelectMany(assetId =>
        {
            var matched = project.AppliedOutfits.Where(a => a.AssetId == assetId).Select(a => a.InstanceName).ToList();
            if (matched.Count <= 0)
                throw new ToggleException(ToggleError.TargetNotApplied, $"toggle '{toggle.MenuPath}' targets asset {assetId}, which is not applied to this avatar");
            return matched;
        }));
        return targets;
    }

    /// <summary>
    /// Each stored piece path, with <c>OutfitAssetId</c>-sourced paths resolved against the
    /// applied outfits at sync time.
    /// </summary>
    private static IReadOnlyList<string>? ResolvePieceTargets(AvatarProject project, AbilityToggle toggle)
    {
        // Null when there are no pieces. Plain paths pass through unchanged; outfit-sourced ones
        // go through OutfitPieceResolution and throw TargetNotApplied when they no longer resolve.
        if (toggle.PieceTargets.Count == 0)
            return null;
        List<string> paths = [];
        paths.AddRange(toggle.PieceTargets.Select(piece =>
        {
            if (piece.OutfitAssetId is not { } outfitId)
                return piece.Path;
            var resolved = OutfitPieceResolution.Resolve(project.AppliedOutfits, outfitId, piece.Path);
            if (resolved is null)
                throw new ToggleException(ToggleError.TargetNotApplied,
                    $"toggle '{toggle.MenuPath}' targets a piece of asset {outfitId} that no longer matches a worn piece of this avatar");
            return resolved;
        }));
        return paths;
    }

    /// <summary>
    /// Reads the menu items and effects needed to plan piece toggles. Null when no toggle
    /// targets a piece.
    /// </summary>
    private async Task<PieceReads?> ResolvePieceCoverageAsync(AvatarProject project, IReadOnlyList<AbilityToggle> live, CancellationToken cancellationToken)
    {
        // ResolvePieceTargets can throw here, so an unresolvable piece fails the sync during this
        // read.
        List<(AbilityToggle Toggle, IReadOnlyList<string> Paths)> toggles = [];
        foreach (var toggle in live)
            if (ResolvePieceTargets(project, toggle) is { } paths)
                toggles.Add((toggle, paths));
        if (toggles.Count == 0)
            return null;
        // Coverage is built only when a plain toggle has piece targets or the base needs
        // forward-only indices; otherwise just the menu items are read, with no coverage and no
        // trace.
        if (toggles.Any(tp => tp.Toggle.Kind == ToggleKind.Toggle) || BaseAwareness.IndicesForForwardOnly(project) is not null)
        {
            var inventory = await _bridge.ListMenuItemsAsync(project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
            var runtimes = await _bridge.TraceFxAbilitiesAsync(project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
            var effects = AbilityEffects.Build(inventory.Items, runtimes, OutfitSwitch.LiftedParts(project, false));
            return new PieceReads(effects.BuildPieceCoverage(inventory.Items, project), inventory.Items, runtimes);
        }
        // Sliders with pieces and no forward-only need get the items only.
        var items = await _bridge.ListMenuItemsAsync(project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
        return new PieceReads(null, items.Items, null);
    }

    /// <summary>
    /// Keeps the reads together so the budget check reuses them instead of asking the bridge again.
    /// </summary>
    private sealed record PieceReads(Dictionary<string, PieceCoverage>? Coverage, IReadOnlyList<BridgeMenuItem> Items, IReadOnlyList<BridgeFxAbility>? Trace);

    /// <summary>
    /// The adopted parameters the avatar's parameter budget can't take. Empty when nothing
    /// is adopted; every adopted parameter when the avatar's parameters can't be read.
    /// </summary>
    private async Task<IReadOnlySet<string>> ResolveTakeOverBudgetAsync(AvatarProject project, PieceReads? reads, CancellationToken cancellationToken)
    {
        IReadOnlySet<string> none = new HashSet<string>(StringComparer.Ordinal);
        // Without reads, or when nothing is adopted under the coverage, the empty set is returned
        // and the bridge is not asked.
        if (reads is null || AdoptedParameters(project, reads.Coverage) is not { Count: > 0 } adopted)
            return none;
        // The cost comes from the stored toggles, not the live clones.
        var projectedCost = ParameterBudget.ProjectedCost(project.Toggles);
        BridgeAvatarParameters? parameters;
        try
        {
            parameters = await _bridge.GetAvatarParametersAsync(project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            // An unread parameter list makes every adopted parameter denied.
            parameters = null;
        }
        IReadOnlySet<string> denied;
        if (parameters is null)
            denied = adopted;
        else
        {
            var (hiddenPaths, hiddenFolders) = HiddenMenuScope.PathsFrom(project.MenuOverrides);
            denied = TakeOverBudget.Denied(reads.Items,
                RemovalPlanning.PlannerTrace(reads.Trace),
                parameters.Parameters,
                hiddenPaths, hiddenFolders, adopted,
                parameters.UsedBits, projectedCost, parameters.MaxBits, OutfitSwitch.LiftedParts(project, false));
        }
        // Journaled only when the denied set is non-empty and differs from the project's stored
        // list, so repeated syncs with the same outcome are not recorded again.
        if (!denied.SetEquals(project.BudgetDeniedParameters) && denied.Count > 0)
            _journal?.Record(JournalEventKind.Action, "TakeOverBudgetFallback", new Dictionary<string, string>
            {
                ["parameters"] = string.Join(", ", denied.Order(StringComparer.Ordinal)),
                ["reason"] = parameters is null ? "parametersUnread" : "overBudget",
                ["usedBits"] = (parameters?.UsedBits ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["projectedToggleBits"] = projectedCost.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["buildTimeBits"] = ParameterBudget.BuildTimeBits(reads.Items, OutfitSwitch.LiftedParts(project, false)).ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["maxBits"] = (parameters?.MaxBits ?? ParameterBudget.DefaultMaxBits).ToString(System.Globalization.CultureInfo.InvariantCulture),
            });
        return denied;
    }

    /// <summary>
    /// The parameters kept as taken over: the project's last-synced list plus every adopted
    /// parameter not denied, or all adopted ones when the project has no list yet.
    /// </summary>
    public static IReadOnlySet<string> KeptForTakeOvers(AvatarProject project, IReadOnlySet<string> adopted, IReadOnlySet<string> denied)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(adopted);
        ArgumentNullException.ThrowIfNull(denied);
        // Example: stored {"A"}, adopted {"A","B","C"}, denied {"C"} gives {"A","B"}; a stored
        // name stays even if it is now denied.
        if (project.TakenOverParameters is null)
            return new HashSet<string>(adopted, StringComparer.Ordinal);
        var kept = new HashSet<string>(project.TakenOverParameters, StringComparer.Ordinal);
        kept.UnionWith(adopted.Where(a => !denied.Contains(a)));
        return kept;
    }

    /// <summary>
    /// Every parameter the live toggles would adopt for their pieces and outfits under
    /// <paramref name="coverage"/>. Empty without coverage.
    /// </summary>
    public static IReadOnlySet<string> AdoptedParameters(AvatarProject project, IReadOnlyDictionary<string, PieceCoverage>? coverage, IReadOnlySet<string>? denied = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        HashSet<string> adopted = new(StringComparer.Ordinal);
        if (coverage is null || coverage.Count == 0)
            return adopted;
        // A Dictionary is reused as is; any other map is copied with an ordinal comparer.
        var map = coverage as Dictionary<string, PieceCoverage> ?? new Dictionary<string, PieceCoverage>(coverage, StringComparer.Ordinal);
        // Uses fresh live clones with a throwaway skipped list, so nothing on the project changes;
        // only plain toggles are planned.
        foreach (var toggle in LiveToggles(project, []).Where(t => t.Kind == ToggleKind.Toggle))
        {
            try
            {
                if (ResolvePieceTargets(project, toggle) is { } pieces)
                    adopted.UnionWith(PieceSwitchGate.Plan(project, toggle, pieces, map, denied).AdoptParameters ?? []);
                adopted.UnionWith(PartitionOutfitRoots(project, toggle, map, denied).Plan?.AdoptParameters ?? []);
            }
            catch (ToggleException)
            {
                // a toggle whose targets don't resolve adopts nothing; sync reports the problem
            }
        }
        return adopted;
    }

    /// <summary>
    /// Where this toggle's target outfits are taken over whole: the outfits whose cover is
    /// only the outfit itself are planned as pieces, and the instance names of the rest —
    /// plus any the plan animates or blocks — are returned for plain animation. Null names
    /// when none are left.
    /// </summary>
    private static (IReadOnlyList<string>? Animated, PieceSwitchPlan? Plan) PartitionOutfitRoots(AvatarProject project, AbilityToggle toggle, Dictionary<string, PieceCoverage>? coverage, IReadOnlySet<string>? denied = null)
    {
        var pieces = ResolveTargets(project, toggle);
        // Without targets, without coverage, or when ShowsWholeOutfits is false, the names pass
        // through with no plan.
        if (pieces is null || coverage is null || !OutfitSwitch.ShowsWholeOutfits(toggle))
            return (pieces, null);
        // Outfits with an empty instance name are left out.
        var outfits = toggle.TargetAssetIds.SelectMany(id => project.AppliedOutfits.Where(o => o.AssetId == id && o.InstanceName.Length > 0)).ToList();
        var provable = outfits.Where(o => OutfitSwitch.CoversOnlyTheOutfit(coverage, o.ScenePath())).ToList();
        var plan = PieceSwitchGate.Plan(project, [.. provable.Select(o => new PieceSwitchPiece(o.ScenePath(), o.InstanceName))], coverage, denied);
        var animated = new HashSet<string>(plan.Animated ?? [], StringComparer.Ordinal);
        var blocked = plan.Blocked.SelectMany(b => b.Pieces).ToHashSet(StringComparer.Ordinal);
        // Example: outfits X and Y, X provable and planned as a piece, Y not provable; only Y is
        // named unless the plan animates or blocks X.
        var named = outfits.Where(o => !provable.Contains(o) || animated.Contains(o.ScenePath()) || blocked.Contains(o.InstanceName)).Select(o => o.InstanceName).ToList();
        return (named.Count > 0 ? named : null, plan);
    }

    /// <summary>
    /// Order-preserving, duplicate-free merge of two lists; null when both are null.
    /// </summary>
    private static IReadOnlyList<string>? Union(IReadOnlyList<string>? first, IReadOnlyList<string>? second)
        => first is null && second is null ? null
            : [.. (first ?? []).Concat(second ?? []).Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// The inverted names of both batches, deduplicated, minus every name either batch
    /// adopts without inverting. Null when nothing remains.
    /// </summary>
    internal static List<string>? Inverted(
        IReadOnlyList<string>? firstAdopts, IReadOnlyList<string>? firstInverted,
        IReadOnlyList<string>? secondAdopts, IReadOnlyList<string>? secondInverted)
    {
        // Example: first adopts ["p","q"] and inverts ["q"], second adopts ["q"] without
        // inverting; usual is {"p","q"}, so "q" is removed and the result is null.
        var usual = (firstAdopts ?? []).Except(firstInverted ?? [], StringComparer.Ordinal)
            .Concat((secondAdopts ?? []).Except(secondInverted ?? [], StringComparer.Ordinal))
            .ToHashSet(StringComparer.Ordinal);
        List<string> unique = [.. (firstInverted ?? []).Concat(secondInverted ?? [])
            .Distinct(StringComparer.Ordinal).Where(name => !usual.Contains(name))];
        return unique.Count > 0 ? unique : null;
    }

    /// <summary>
    /// Plans a toggle's piece targets against the coverage; a piece held by a built-in
    /// switch that can't be taken over fails the toggle.
    /// </summary>
    private static (IReadOnlyList<string>? Animated, PieceSwitchPlan? Plan) PartitionPieceTargets(AvatarProject project, AbilityToggle toggle, Dictionary<string, PieceCoverage>? coverage, IReadOnlySet<string>? denied = null)
    {
        var pieces = ResolvePieceTargets(project, toggle);
        // Non-plain toggles and runs without coverage get their resolved paths back unplanned.
        if (pieces is null || coverage is null || toggle.Kind != ToggleKind.Toggle)
            return (pieces, null);
        var plan = PieceSwitchGate.Plan(project, toggle, pieces, coverage, denied);
        // Any blocked piece fails the toggle with one message listing every blocked switch, worded
        // by whether the block is FolderOnly.
        if (plan.Blocked.Count > 0)
            throw new ToggleException(ToggleError.PieceSwitchNotHidden,
                $"toggle '{toggle.MenuPath}': " + string.Join("; ", plan.Blocked.Select(b => b.Block == PieceSwitchBlock.FolderOnly
                    ? $"'{string.Join("', '", b.Pieces)}' controlled by the built-in switch '{b.SwitchPath}', which needs its own hide (not one on a folder above it) so the build can find and take it over"
                    : $"'{string.Join("', '", b.Pieces)}' controlled by the visible built-in switch '{b.SwitchPath}'"))
                + " — hide those switches or unpick the pieces")
            {
                // The exception carries the ability name and the blocked switches for the caller.
                Ability = toggle.Name,
                BlockedSwitches = plan.Blocked,
            };
        return (plan.Animated, plan);
    }

    /// <summary>
    /// Whether a menu-node override hides the shipped entry at
    /// <paramref name="menuPath"/> or one of its ancestors.
    /// </summary>
    public static bool IsHiddenByOverride(AvatarProject project, string menuPath)
        => project.MenuOverrides.Any(o => o.Hide && MenuPaths.IsSelfOrDescendant(menuPath, o.Path));

    /// <summary>
    /// Whether a hide override sits at exactly <paramref name="menuPath"/> while no hiding
    /// or moving override sits on one of its ancestors.
    /// </summary>
    public static bool IsDeferredSwitchResolvable(AvatarProject project, string menuPath)
        => project.MenuOverrides.Any(o => o.Hide && string.Equals(o.Path, menuPath, StringComparison.Ordinal))
            && !project.MenuOverrides.Any(o => (o.Hide || o.MoveTo is { Length: > 0 })
                && !string.Equals(o.Path, menuPath, StringComparison.Ordinal)
                && MenuPaths.IsSelfOrDescendant(menuPath, o.Path));

    /// <summary>
    /// Toggles and overrides go to one staging call, keyed by their ids; the map sends each id to
    /// its staged asset path.
    /// </summary>
    private static (Dictionary<Guid, string> Paths, List<string> Skipped, bool Staged) PrepareIcons(AvatarProject project)
        => IconStaging.Prepare(project.UnityProjectPath, project.Toggles.Select(t => (t.Id, t.IconSourcePath, t.MenuPath))
            .Concat(project.MenuOverrides.Select(o => (o.Id, o.IconSourcePath, o.Path))));

    /// <summary>
    /// Imports the staged icons, failing when one never shows up in the AssetDatabase
    /// before the scene command timeout.
    /// </summary>
    private async Task ImportIconsAsync(IEnumerable<string> assetPaths, CancellationToken cancellationToken)
    {
        // One deadline covers the whole batch, not each icon.
        var deadline = _time.GetUtcNow() + _options.SceneCommandTimeout;
        var hung = await IconStaging.ImportAsync(_bridge, _time, deadline, assetPaths, cancellationToken).ConfigureAwait(false);
        if (hung is not null)
            throw new ToggleException(ToggleError.IconImportTimedOut,
                $"icon '{hung}' never appeared in the AssetDatabase after a refresh");
    }

    /// <summary>
    /// Checks stop at the first failure: name, menu name, page form, blendshape names, kind rules,
    /// duplicate menu path, applied assets, then pieces.
    /// </summary>
    internal static void Validate(AvatarProject project, AbilityToggle toggle, Guid? ignoreId = null)
    {
        if (string.IsNullOrWhiteSpace(toggle.Name) || toggle.Name.Contains('/'))
            throw new ToggleException(ToggleError.InvalidName,
                "a slot needs a name, and '/' is reserved as the menu-path separator");
        // Menus alone also reject a backslash.
        if (toggle.Kind == ToggleKind.Menu && toggle.Name.Contains('\\'))
            throw new ToggleException(ToggleError.InvalidName, "a menu name cannot contain '\\'");
        if (!MenuPaths.IsWellFormed(toggle.Page))
            throw new ToggleException(ToggleError.InvalidName, $"'{toggle.Page}' is not a valid menu position");
        if (toggle.Blendshapes.Any(b => string.IsNullOrWhiteSpace(b.Name)))
            throw new ToggleException(ToggleError.InvalidName, "every blendshape entry needs a name");
        if (toggle.Kind == ToggleKind.Menu)
        {
            // A menu may carry no targets, blendshapes or hue renderers.
            if (toggle.TargetAssetIds.Count > 0 || toggle.PieceTargets.Count > 0 || toggle.Blendshapes.Count > 0 || toggle.HueRendererPaths.Count > 0)
                throw new ToggleException(ToggleError.NoActions, "a menu is a folder — it cannot carry targets, blendshapes, or a hue sweep");
        }
        else if (toggle.Kind == ToggleKind.Slider)
        {
            // A slider needs blendshapes or hue renderers and may carry no asset or piece targets.
            if ((toggle.Blendshapes.Count == 0 && toggle.HueRendererPaths.Count == 0)
                || toggle.TargetAssetIds.Count > 0 || toggle.PieceTargets.Count > 0)
                throw new ToggleException(ToggleError.SliderNeedsBlendshapes,
                    "sliders drive blendshapes or a hue sweep — an object can just be on or off, which a slider cannot express");
        }
        else
        {
            // A plain toggle may not carry hue renderers and needs at least one asset, piece or
            // blendshape.
            if (toggle.HueRendererPaths.Count > 0)
                throw new ToggleException(ToggleError.SliderNeedsBlendshapes,
                    "hue sweeps ride a radial slider — make the slot a slider");
            if (toggle.TargetAssetIds.Count == 0 && toggle.PieceTargets.Count == 0 && toggle.Blendshapes.Count == 0)
                throw new ToggleException(ToggleError.NoActions,
                    "a toggle needs at least one target outfit, piece, or blendshape");
        }
        // Defaults to the toggle's own id. Paths compare case-insensitively here, so "Props/Hat"
        // and "props/hat" collide, unlike the ordinal comparisons elsewhere in the class.
        var skipId = ignoreId ?? toggle.Id;
        if (project.Toggles.Any(t => t.Id != skipId
            && string.Equals(t.MenuPath, toggle.MenuPath, StringComparison.OrdinalIgnoreCase)))
            throw new ToggleException(ToggleError.DuplicateMenuPath,
                $"another slot already uses the menu path '{toggle.MenuPath}'");
        foreach (var assetId in toggle.TargetAssetIds)
        {
            if (!project.AppliedOutfits.Any(a => a.AssetId == assetId))
                throw new ToggleException(ToggleError.TargetNotApplied,
                    $"asset {assetId} is not applied to this avatar");
        }
        foreach (var piece in toggle.PieceTargets)
        {
            if (string.IsNullOrWhiteSpace(piece.Path))
                throw new ToggleException(ToggleError.NoActions, "a piece target needs the piece's scene path");
            // A plain path needs no applied asset; only an outfit-sourced piece is checked against
            // the applied outfits.
            if (piece.OutfitAssetId is { } outfitId && !project.AppliedOutfits.Any(a => a.AssetId == outfitId))
                throw new ToggleException(ToggleError.TargetNotApplied,
                    $"piece '{piece.Path}' belongs to asset {outfitId}, which is not applied to this avatar");
        }
    }

    private static void ValidateMenuOverride(MenuOverride menuOverride)
    {
        if (string.IsNullOrWhiteSpace(menuOverride.Path))
            throw new ToggleException(ToggleError.MenuOverrideInvalid, "an override needs the shipped entry's menu path");
        if (menuOverride.Hide && menuOverride.MoveTo is not null)
            throw new ToggleException(ToggleError.MenuOverrideInvalid, "hide and move are mutually exclusive — a hidden entry has no menu position");
        if (menuOverride.Hide && menuOverride.IconSourcePath is not null)
            throw new ToggleException(ToggleError.MenuOverrideInvalid, "a hidden entry cannot carry an icon change");
        // A null MoveTo means no move, while a blank one is rejected.
        if (menuOverride.MoveTo is not null && string.IsNullOrWhiteSpace(menuOverride.MoveTo))
            throw new ToggleException(ToggleError.MenuOverrideInvalid, "the new menu path cannot be empty");
        // An empty IconSourcePath counts as an edit, since only null is checked; sync sends it as
        // an empty string.
        if (!menuOverride.Hide && menuOverride.MoveTo is null && menuOverride.IconSourcePath is null)
            throw new ToggleException(ToggleError.MenuOverrideInvalid, "an override needs at least one edit: hide, move, or icon");
    }

    /// <summary>
    /// Throws ProjectNotFound rather than returning null.
    /// </summary>
    private AvatarProject RequireProject(Guid projectId)
        => _projects.Find(projectId)
            ?? throw new ToggleException(ToggleError.ProjectNotFound, $"avatar project {projectId} does not exist");

    /// <summary>
    /// Linear scan by id; throws ToggleNotFound when absent.
    /// </summary>
    private static int IndexOf(AvatarProject project, Guid toggleId)
    {
        for (var i = 0; i < project.Toggles.Count; i++)
            if (project.Toggles[i].Id == toggleId)
                return i;
        throw new ToggleException(ToggleError.ToggleNotFound, $"toggle {toggleId} is not on this avatar");
    }

    /// <summary>
    /// Ordinal path match; -1 when absent, which callers check.
    /// </summary>
    private static int IndexOfOverride(AvatarProject project, string path)
    {
        for (var i = 0; i < project.MenuOverrides.Count; i++)
            if (string.Equals(project.MenuOverrides[i].Path, path, StringComparison.Ordinal))
                return i;
        return -1;
    }

    /// <summary>
    /// Bumping moves TogglesRevision past the TogglesSyncedRevision the last sync recorded.
    /// </summary>
    private void TouchToggles(AvatarProject project, HistoryStep? step = null)
    {
        project.TogglesRevision++;
        Touch(project, step);
    }

    /// <summary>
    /// Bumping moves MenuOverridesRevision past the MenuOverridesSyncedRevision the last sync
    /// recorded.
    /// </summary>
    private void TouchMenuOverrides(AvatarProject project, HistoryStep? step = null)
    {
        project.MenuOverridesRevision++;
        Touch(project, step);
    }

    // A change with a history step is committed as a stage the user can jump back to;
    // one without (sync bookkeeping) is committed quietly.
    private void Touch(AvatarProject project, HistoryStep? step = null)
    {
        if (step is null)
            _committer.CommitQuietly(project);
        else
            _committer.Commit(project, step);
    }
}
