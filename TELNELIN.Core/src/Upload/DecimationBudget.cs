using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The feasibility rule behind the "target not reached" readout: the
/// triangles no reduction can remove, derived from the engine's own
/// inventory as <c>statTriangles − Σ triangles of non-tiny renderers</c>,
/// and the comparison of that figure against the triangle target.
/// <para>
/// Pure rules that read only engine-declared fields. A negative
/// subtraction floors at zero.
/// </para>
/// </summary>
public static class DecimationBudget
{
    /// <summary>
    /// The triangles the inventory's stats hold beyond its non-tiny
    /// renderers — the part no reduction can touch. Null when the
    /// inventory carries no triangle stat; never negative.
    /// </summary>
    public static long? UnreducibleTriangles(BridgeDecimationInventory inventory)
    {
        ArgumentNullException.ThrowIfNull(inventory);

        // A missing stat, not a zero, is what makes the unreducible figure unknown; an inventory
        // with renderers but no stat still yields null.
        if (inventory.StatTriangles is not int statTriangles)
        {
            return null;
        }

        long reducible = 0L;

        // Tiny renderers stay out of the reducible sum, so their triangles land in the unreducible
        // figure.
        foreach (BridgeDecimationRendererInfo renderer in inventory.Renderers)
        {
            if (!renderer.Tiny)
            {
                reducible += renderer.Triangles;
            }
        }

        // Renderers can sum past the stat; the floor keeps that from reading as a negative
        // reserve, e.g. 500 − 800 gives 0, not −300.
        return Math.Max(0L, statTriangles - reducible);
    }

    /// <summary>
    /// The floor rule in isolation: true when a target is set and the
    /// unreducible triangles meet or exceed it, so no reduction can
    /// reach the target.
    /// </summary>
    public static bool IsUnreachable(long unreducibleTriangles, int targetTriangles)
    {
        // A zero or negative target means no target, so it is never unreachable; meeting the
        // target exactly also counts, e.g. 70000 unreducible against 70000 is unreachable.
        return targetTriangles > 0 && unreducibleTriangles >= targetTriangles;
    }

    /// <summary>
    /// The floor rule over an inventory. Null — the readout must
    /// degrade, not guess — when the inventory gives no unreducible
    /// figure.
    /// </summary>
    public static bool? IsUnreachable(BridgeDecimationInventory inventory, int targetTriangles)
    {
        return UnreducibleTriangles(inventory) is not long unreducible
            ? default(bool?)
            : IsUnreachable(unreducible, targetTriangles);
    }

    /// <summary>
    /// The floor rule over a cut summary: its ineligible triangles
    /// against its target triangle count.
    /// </summary>
    public static bool IsUnreachable(BridgeDecimationSummary readout)
    {
        ArgumentNullException.ThrowIfNull(readout);

        return IsUnreachable(readout.IneligibleTriangles, readout.TargetTriangleCount);
    }

    /// <summary>
    /// The readout's triangles over the target — the overshoot the
    /// "Closest we could get" overlay names (70070 vs 70000 =
    /// "over by 70"). The summary's own
    /// <see cref="BridgeDecimationSummary.OverBudgetTriangles"/> wins;
    /// otherwise the summary's
    /// <see cref="BridgeDecimationSummary.FinalTriangles"/>, then
    /// <paramref name="after"/>'s
    /// <see cref="BridgePerfSnapshot.Triangles"/>. Null on no target
    /// or no count (degrade, not guess); never negative.
    /// </summary>
    public static int? OverBudgetTriangles(
        BridgeDecimationSummary readout,
        BridgePerfSnapshot? after)
    {
        ArgumentNullException.ThrowIfNull(readout);

        // An engine-supplied overshoot is returned as is, without the zero floor or the target
        // check below.
        if (readout.OverBudgetTriangles is { } overBudget)
        {
            return overBudget;
        }

        // The summary's final count is preferred over the after-snapshot, which only fills in when
        // the summary has none.
        int? final = readout.FinalTriangles ?? after?.Triangles;

        // 70070 final against 70000 gives 70; a count under target floors at 0 rather than going
        // negative.
        return final is not int count || readout.TargetTriangleCount <= 0
            ? null
            : Math.Max(0, count - readout.TargetTriangleCount);
    }
}
