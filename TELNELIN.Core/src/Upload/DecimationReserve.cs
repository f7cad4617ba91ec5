using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Raw functional composition of an owner-declared
/// <see cref="BridgeDecimationSummary.IneligibleTriangles"/> reserve
/// by the engine's per-entry flags — no prose grammar.
/// </summary>
public static class DecimationReserve
{
    /// <summary>
    /// The three dispatched reserve buckets.
    /// </summary>
    /// <param name="NonReadable">∑ <c>before</c>, <c>nonReadable</c> rungs.</param>
    /// <param name="Tiny">∑ <c>before</c>, <c>tiny</c> rungs.</param>
    /// <param name="Unenumerated">
    /// The remainder of the reserve the rung tallies do not explain,
    /// floored at zero.
    /// </param>
    public readonly record struct Split(long NonReadable, long Tiny, long Unenumerated);

    private const string NonReadableFlag = "nonReadable";
    private const string TinyFlag = "tiny";

    /// <summary>
    /// <see cref="Split"/> for <paramref name="readout"/>, or null on a
    /// summary without rung material to attribute. Exact, not inferred:
    /// the flags are the importer's own rung labels and the sums are
    /// integer.
    /// </summary>
    /// <param name="readout">The cut's decimation summary.</param>
    /// <returns>
    /// Null when the readout has no entry rungs (null or empty
    /// entries); otherwise the split.
    /// <see cref="Split.Unenumerated"/> reads 0 for reserves the rung
    /// tallies fully explain.
    /// </returns>
    public static Split? Attribute(BridgeDecimationSummary readout)
    {
        ArgumentNullException.ThrowIfNull(readout);

        IReadOnlyList<BridgeDecimationEntryInfo>? entries = readout.Entries;

        // Without rungs nothing can be attributed, so the caller gets null rather than a split
        // with the whole reserve unenumerated.
        if (entries is not { Count: > 0 })
        {
            return null;
        }

        long nonReadable = 0L;
        long tiny = 0L;

        foreach (BridgeDecimationEntryInfo entry in entries)
        {
            string? flags = entry.Flags;
            // Entries with no flags contribute nothing; their share ends up in Unenumerated.
            if (flags is not { Length: > 0 })
            {
                continue;
            }

            // An entry counts once; nonReadable takes precedence over tiny.
            if (flags.Contains(NonReadableFlag, StringComparison.OrdinalIgnoreCase))
            {
                nonReadable += entry.Before;
            }
            else if (flags.Contains(TinyFlag, StringComparison.OrdinalIgnoreCase))
            {
                tiny += entry.Before;
            }
        }

        // Rung tallies above the declared reserve floor the remainder at 0, e.g. reserve 1000 with
        // 700 nonReadable and 500 tiny gives 0.
        long unenumerated = Math.Max(0L, readout.IneligibleTriangles - nonReadable - tiny);

        return new Split(nonReadable, tiny, unenumerated);
    }
}
