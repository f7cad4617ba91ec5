using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Pruning the ability toggles an outfit leaves behind when it goes.
///
/// A toggle may reference several outfits, and its switch entries do too, so taking one outfit off
/// strands that toggle's references to <b>only that outfit</b> — not the toggle. A toggle keeps the
/// references to outfits that are still worn, and only when none is left does it have nothing left
/// to switch and need removing.
/// </summary>
public static class OutfitAbilities
{
    /// <summary>
    /// Reports one orphan per toggle with at least one dead reference, and nothing for a toggle
    /// whose references are all still worn. Asset and piece references count as dead when no worn
    /// outfit has that asset id; hue paths count as dead when they sit under a removed instance
    /// name.
    /// </summary>
    public static IReadOnlyList<AbilityOrphan> Find(
        IEnumerable<AbilityToggle> toggles,
        IReadOnlyCollection<AppliedOutfit> worn,
        IReadOnlyCollection<string> removedInstances)
    {
        ArgumentNullException.ThrowIfNull(toggles);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(removedInstances);

        var result = new List<AbilityOrphan>();

        foreach (AbilityToggle toggle in toggles)
        {
            var deadAssets = toggle.TargetAssetIds.Where(id => !worn.Any(o => o.AssetId == id)).ToList();
            // A piece with no outfit asset id is never counted dead here, whatever is worn.
            var deadPieces = toggle.PieceTargets.Where(p => p.OutfitAssetId is { } id && !worn.Any(o => o.AssetId == id)).ToList();

            // Hue paths are judged by scene position rather than asset id, so a worn copy of the
            // same asset does not keep a path under a removed instance.
            var deadHues = toggle.HueRendererPaths.Where(p => removedInstances.Any(i => IsUnder(p, i))).ToList();

            // Each kind of dead reference alone is enough to report the toggle.
            if (deadAssets.Count + deadPieces.Count + deadHues.Count > 0)
                result.Add(new AbilityOrphan(toggle, deadAssets, deadPieces, deadHues));
        }
        return result;
    }

    /// <summary>
    /// Detects and prunes every orphan on the project in one step.
    /// </summary>
    public static (int Removed, int Stripped) Prune(
        AvatarProject project,
        IReadOnlyCollection<string> removedInstances)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The applied outfits are snapshotted into an array so the worn check in Find sees one
        // fixed set.
        return PruneOrphans(project, Find(project.Toggles, project.AppliedOutfits.ToArray(), removedInstances));
    }

    /// <summary>
    /// Prunes a set of orphans previously reported by <see cref="Find"/>.
    ///
    /// A toggle that lost every reference goes; one that lost some is stripped of those references and
    /// keeps whatever it still names. Takes the already-computed orphans so a caller that previewed
    /// the outcome can apply exactly what it showed.
    /// </summary>
    public static (int Removed, int Stripped) PruneOrphans(AvatarProject project, IReadOnlyList<AbilityOrphan> orphans)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(orphans);

        int removed = 0;
        foreach (AbilityOrphan orphan in orphans)
        {
            // A toggle that is removed is not stripped as well, so its lists stay as they were.
            if (orphan.NothingLeft)
            {
                project.Toggles.Remove(orphan.Toggle);
                removed++;
            }
            else
            {
                orphan.Strip();
            }
        }

        // Removing an entry or an outfit reference does not go through ToggleService.RemoveToggle, so
        // the switch entries are settled here too.
        if (orphans.Count > 0)
        {
            // Runs once after the whole batch, not per orphan, so the settling sees every removal
            // and strip together.
            ToggleService.AfterSwitchEntriesLeft(project);
            project.TogglesRevision++;
        }
        else
        {
            // Nothing orphaned: settle the shipped parts back in place.
            OutfitSwitch.RevertShippedParts(project);
        }

        // Every orphan is either removed or stripped, so stripped is the remainder; for example 5
        // orphans with 2 removed gives (2, 3).
        return (removed, orphans.Count - removed);
    }

    /// <summary>
    /// Same path or inside it. Segment-wise, so an instance "body" does not collect something under
    /// "body_lo".
    /// </summary>
    private static bool IsUnder(string path, string instanceName)
        => ScenePathSegments.IsWithin(path, ScenePathSegments.Escape(instanceName));
}

/// <summary>
/// A toggle's references to outfits that are no longer worn, and its hue renderer paths under
/// instances that were removed.
/// </summary>
public sealed partial record AbilityOrphan(
    AbilityToggle Toggle,
    IReadOnlyList<Guid> DeadAssetIds,
    IReadOnlyList<AbilityPieceTarget> DeadPieces,
    IReadOnlyList<string> DeadHuePaths)
{
    /// <summary>
    /// Drops the dead references from the toggle, keeping whatever it still names.
    /// </summary>
    public void Strip()
    {
        // Except also drops duplicate ids that are not dead, so a toggle naming one id twice keeps
        // it once.
        Toggle.TargetAssetIds = [.. Toggle.TargetAssetIds.Except(DeadAssetIds)];
        // Contains uses the piece's default equality, so this depends on how AbilityPieceTarget
        // compares.
        Toggle.PieceTargets = [.. Toggle.PieceTargets.Where(p => !DeadPieces.Contains(p))];
        Toggle.HueRendererPaths = [.. Toggle.HueRendererPaths.Where(p => !DeadHuePaths.Contains(p, StringComparer.Ordinal))];
    }
}
