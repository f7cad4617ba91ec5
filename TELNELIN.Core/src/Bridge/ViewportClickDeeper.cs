namespace TELNELIN.Core.Bridge;

/// <summary>
/// Pick-stack reruns are shorter than their depth counts say: the modal's own 2.5 mm dedup collapses
/// corner-edge depths onto the top hit once the facmember check has folded the faces a triangle
/// fan re-hits (a third rerun at a CAS card corner answered the same pick as the second). Walking a
/// rerun past a repeat when one does not switch layers makes each depth step a real layer, so the
/// swatch browser opens under the swatch and the distinct-part chain under the part.
/// </summary>
public static class ViewportClickDeeper
{
    /// <param name="first">The pick the caller already made (the panel's background pick).</param>
    /// <param name="shown">The layer's identity, or null when the layer has none to walk under.</param>
    /// <param name="pickAt">Renders and picks at a deeper depth.</param>
    /// <param name="targetOf">The layer's identity within a pick (swatch / part / item).</param>
    public static async Task<(BridgeViewportPick pick, T? target)> PastAsync<T>(
        BridgeViewportPick first,
        T? shown,
        Func<int, Task<BridgeViewportPick>> pickAt,
        Func<BridgeViewportPick, T?> targetOf)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(first);
        ArgumentNullException.ThrowIfNull(pickAt);
        ArgumentNullException.ThrowIfNull(targetOf);
        var pick = first;
        var target = targetOf(pick);
        // With nothing shown there is no layer to walk under, so the first pick stands without a
        // rerun.
        if (shown is null)
        {
            return (pick, target);
        }

        // Bounded: depth count is small, and a hit that never switches still ends the walk. A null
        // target after a miss is also the end — fewer layers than asked means the stack ran out.
        for (var step = 1; pick.Hit && step < pick.DepthCount && (target is null || target == shown); step++)
        {
            // ConfigureAwait(true) keeps the continuation on the caller's context, since the
            // results feed the panel.
            pick = await pickAt(pick.Depth + 1).ConfigureAwait(true);
            target = targetOf(pick);
        }

        return (pick, target);
    }
}
