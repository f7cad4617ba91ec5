using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Brings the scene's attachables back in line with the attachments the project records: a piece
/// the editor shows under another anchor or bone than the recorded one is attached again, and the
/// transforms the editor moved along with it are adopted into the record.
/// </summary>
public static class AttachmentReconciler
{
    /// <summary>One attachment to send: the piece and the target the project records for it.</summary>
    public sealed record Step(string Path, Guid? AnchorId, string? BonePath);

    /// <summary>What sending one step came to: the editor's answer, or the failure that stopped it.</summary>
    public sealed record Outcome(Step Step, BridgeAttachResult? Result, BridgeException? Failure);

    /// <summary>
    /// The recorded attachments whose piece the editor lists under another target. A piece the
    /// editor does not list is left alone: there is nothing in the scene to attach.
    /// </summary>
    public static IReadOnlyList<Step> Plan(AvatarProject project, IReadOnlyList<BridgeAttachmentInfo> sources)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(sources);
        var live = new Dictionary<string, BridgeAttachmentInfo>(StringComparer.Ordinal);
        foreach (var source in sources)
        {
            live.TryAdd(source.Path, source);
        }

        var steps = new List<Step>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var attachment in project.AppliedOutfits.SelectMany(o => o.Attachments))
        {
            if (string.IsNullOrEmpty(attachment.Path) || !seen.Add(attachment.Path)
                || !live.TryGetValue(attachment.Path, out var info))
            {
                continue;
            }

            var onTarget = attachment.IsBone
                ? string.Equals(info.Target, attachment.BonePath, StringComparison.Ordinal)
                : info.TargetAnchorId == attachment.AnchorId;
            if (!onTarget)
            {
                steps.Add(new Step(attachment.Path, attachment.IsBone ? null : attachment.AnchorId,
                    attachment.IsBone ? attachment.BonePath : null));
            }
        }

        return steps;
    }

    /// <summary>Sends each step; a refused step is journaled and kept as a failed outcome, the rest go on.</summary>
    public static async Task<IReadOnlyList<Outcome>> ExecuteAsync(IUnityBridgeClient bridge, string avatarRoot,
        IReadOnlyList<Step> steps, ISessionJournal? journal, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(bridge);
        ArgumentNullException.ThrowIfNull(steps);
        var outcomes = new List<Outcome>(steps.Count);
        foreach (var step in steps)
        {
            try
            {
                var result = await bridge.AttachToAnchorAsync(avatarRoot, step.Path, step.AnchorId, step.BonePath, cancellationToken)
                    .ConfigureAwait(false);
                outcomes.Add(new Outcome(step, result, null));
            }
            catch (BridgeException failure)
            {
                journal?.Record(JournalEventKind.Action, "AttachmentReconcileFailed", new Dictionary<string, string>
                {
                    ["code"] = failure.JournalCode,
                    ["target"] = step.BonePath is null ? "anchor" : "bone",
                });
                outcomes.Add(new Outcome(step, null, failure));
            }
        }

        return outcomes;
    }

    /// <summary>
    /// Writes what landed into the record: the transforms the editor moved with each attached piece
    /// are adopted. Returns how many pieces landed.
    /// </summary>
    public static int Apply(AvatarProject project, IReadOnlyList<Outcome> outcomes, DateTimeOffset now, IAssetRepository? assets)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(outcomes);
        var landed = 0;
        foreach (var outcome in outcomes)
        {
            if (outcome.Result is not { } result)
            {
                continue;
            }

            FollowedOverrides.Adopt(project, result.Followed, now, assets);
            landed++;
        }

        return landed;
    }
}
