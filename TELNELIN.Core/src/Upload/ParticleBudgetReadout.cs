using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// What a publish's particle budget did, for the readout: the clamps it applied, off-at-rest ParticleSystem
/// passes, residual over-limit rank pins, and unknown-module refusals — localized as keys, count before names
/// everywhere. Empty means the provider never produced a summary, so the adapter has nothing to say.
/// </summary>
public static class ParticleBudgetReadout
{
    public static IReadOnlyList<ReadoutSentence> Sentences(BridgeParticleBudgetSummary? budget)
    {
        // A null summary gives an empty list, unlike a summary that did nothing, which may still
        // give the "nothing" line.
        if (budget is null) return [];
        var lines = new List<ReadoutSentence>();
        if (budget.ClampedSystems > 0)
            lines.Add(new ReadoutSentence(
                budget.ClampedSystems == 1 ? "Upload_PerfParticleClampOneFormat" : "Upload_PerfParticleClampFormat",
                new ReadoutCount(budget.ClampedSystems), new ReadoutCount(budget.ParticlesBeforeClamp), new ReadoutCount(budget.ParticlesBefore)));
        else if (budget.NotNeeded && (budget.RungArmed || OverLimit(budget).Count == 0))
            // Nothing clamped and nothing was needed.
            lines.Add(new ReadoutSentence("Upload_PerfParticleNothing"));
        // Unknown-module refusals ride beside the verdict.
        if (budget.Unknown is { Count: > 0 } unknown)
            lines.Add(new ReadoutSentence(
                unknown.Count == 1 ? "Upload_PerfParticleUnknownOneFormat" : "Upload_PerfParticleUnknownFormat",
                new ReadoutCount(unknown.Count)));
        if (!budget.NotNeeded)
        {
            // What the re-disable rung actually did — and a rung that had nothing left to remove stays silent
            // about itself.
            lines.AddRange(RungSentences(budget));
        }
        // Computed independently of NotNeeded, so residual pins are reported even when the pass
        // said nothing was needed.
        IReadOnlyList<BridgeRankPin> over = OverLimit(budget);
        if (over.Count > 0)
        {
            // The residue needs its own line — re-scan, and only part of what this publish wants may come off.
            lines.Add(new ReadoutSentence(
                budget.RungArmed ? "Upload_PerfParticleOverFormat" : "Upload_PerfParticleOverRungOffFormat",
                new ReadoutPins(over)));
        }
        return lines;
    }

    // --- the re-disable rung's own receipts ---

    private static List<ReadoutSentence> RungSentences(BridgeParticleBudgetSummary budget)
    {
        var lines = new List<ReadoutSentence>();
        // A skip overrides whatever the report holds.
        switch (budget.Skip)
        {
            case "unreachable":
                lines.Add(new ReadoutSentence("Upload_PerfParticleUnreachable"));
                return lines;
            case "rankPinned":
                // Only the names are known here, so each pin carries null counts.
                lines.Add(budget.RankPinnedBy is { Count: > 0 } pins
                    ? new ReadoutSentence("Upload_PerfParticleRankPinnedFormat",
                        new ReadoutPins([.. pins.Select(static name => new BridgeRankPin(name, null, null))]))
                    : new ReadoutSentence("Upload_PerfParticleRankPinned"));
                // Intentionally no removed/dead sentences: skip wins, so any of that would be invented work.
                return lines;
        }
        // Only "toggled" removals are named; a removal with an empty name falls back to its path.
        List<string> removed = budget.Removed?.Where(static removal => removal.Kind == "toggled")
            .Select(static removal => removal.Name.Length > 0 ? removal.Name : removal.Path)
            .ToList() ?? [];
        if (removed.Count > 0)
            lines.Add(new ReadoutSentence(
                removed.Count == 1 ? "Upload_PerfParticleRemovedOneFormat" : "Upload_PerfParticleRemovedFormat",
                new ReadoutCount(removed.Count), new ReadoutNames(removed)));
        if (budget.DeadRemoved > 0)
            lines.Add(new ReadoutSentence(
                budget.DeadRemoved == 1 ? "Upload_PerfParticleDeadOneFormat" : "Upload_PerfParticleDeadFormat",
                new ReadoutCount(budget.DeadRemoved)));
        return lines;
    }

    /// <summary>The residual over-limit pins: materials, particle systems, then total particles.</summary>
    public static IReadOnlyList<BridgeRankPin> OverLimit(BridgeParticleBudgetSummary budget)
    {
        ArgumentNullException.ThrowIfNull(budget);
        var pins = new List<BridgeRankPin>();
        // Order is fixed, materials, then systems, then particles, and any limit of zero or less
        // is treated as unset and never pins.
        if (budget.MaterialLimit > 0 && budget.MaterialsAfter > budget.MaterialLimit)
            pins.Add(new BridgeRankPin("MaterialCount", budget.MaterialsAfter, budget.MaterialLimit));
        if (budget.SystemLimit > 0 && budget.SystemsAfter > budget.SystemLimit)
            pins.Add(new BridgeRankPin("ParticleSystemCount", budget.SystemsAfter, budget.SystemLimit));
        if (budget.ParticleLimit > 0 && budget.ParticlesAfter > budget.ParticleLimit)
            pins.Add(new BridgeRankPin("ParticleTotalCount", budget.ParticlesAfter, budget.ParticleLimit));
        return pins;
    }
}
