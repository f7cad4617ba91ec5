using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>Applies one built-in-part sync's outcome to the caller's project: the paths whose
/// Hide the engine refused have that Hide reverted.</summary>
public static class BuiltInSyncOutcome
{
    /// <summary>Records the sync's own account in the journal and reverts the refused paths' Hide
    /// in <paramref name="project"/>. Returns the reverted rows for a summary.</summary>
    /// <param name="project">Mutated in place; the caller does not persist it.</param>
    /// <param name="result">The bridge's outcome.</param>
    /// <param name="journal">Optional; receives one <c>BuiltInPlugHiddenWith</c> per hidden-with
    /// entry and one <c>BuiltInPartHideRefused</c> per refused path.</param>
    public static IReadOnlyList<RefusedBuiltInPart> Apply(
        AvatarProject project, BridgeSyncBuiltinsResult result, ISessionJournal? journal)
    {
        // A missing list is treated as empty, so a partial bridge result applies without throwing.
        foreach (var guard in result.HiddenWith ?? [])
            journal?.Record(
                JournalEventKind.Action,
                "BuiltInPlugHiddenWith",
                new Dictionary<string, string>
                {
                    ["path"] = guard.Path,
                    ["with"] = guard.With,
                });

        var reverted = new List<RefusedBuiltInPart>();
        foreach (var refusal in result.RefusedPaths ?? [])
        {
            // Only the first Hide override on the refused path is removed; any further ones with
            // the same path stay.
            var hide = project.BuiltInOverrides.FirstOrDefault(o =>
                o.Kind == BuiltInPartOverrideKind.Removed && o.Path == refusal.Path);
            // The refusal is journalled whether or not a Hide was found, and "reverted" records
            // which.
            journal?.Record(
                JournalEventKind.Action,
                "BuiltInPartHideRefused",
                new Dictionary<string, string>
                {
                    ["path"] = refusal.Path,
                    ["reason"] = refusal.Reason,
                    ["reverted"] = hide is null ? "false" : "true",
                });
            // A refused path with no matching Hide, already removed or never set, is skipped and
            // not in the returned list.
            if (hide is null)
                continue;
            project.BuiltInOverrides.Remove(hide);
            reverted.Add(new RefusedBuiltInPart(hide.Path, hide.PartName, refusal.Reason));
        }
        return reverted;
    }
}
