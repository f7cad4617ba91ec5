using System.Text;

namespace TELNELIN.Core.Import;

/// <summary>
/// Recovers CJK names that were decoded through the wrong code page, by re-encoding them with
/// a Western code page and decoding the bytes with a CJK one.
/// </summary>
public static class MojibakeRepair
{
    /// <summary>
    /// These are the Western code pages a CJK name may have been wrongly decoded through; each is
    /// tried in this order.
    /// </summary>
    private static readonly int[] SourceCodepages = [437, 850, 1252, 28591];
    /// <summary>
    /// These are the CJK code pages tried for each source. Order matters only for ties, where the
    /// earlier pair wins.
    /// </summary>
    private static readonly int[] TargetCodepages = [932, 936, 950];

    /// <summary>
    /// Registration runs once, before any member of this class is used, so GetEncoding below can
    /// resolve 932 and the other code pages.
    /// </summary>
    static MojibakeRepair()
    {
        // .NET Core does not ship legacy code pages by default; this is what makes
        // Encoding.GetEncoding(932) resolvable at all.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Whether a name scores as damaged.
    /// </summary>
    public static bool LooksDamaged(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // Damage is a separate measure from Score. Only a damage score below -0.5 lets a repair be
        // attempted.
        return CjkPlausibility.DamageScore(name) < -0.5;
    }

    /// <summary>
    /// Tries every (bytes, bytes) -> text decoding and keeps the most Japanese-looking result.
    /// </summary>
    /// <remarks>
    /// The candidate with the highest score must beat the input's own score (at least zero) by
    /// more than 1.0, so a name that is already clean is left alone. On a tie the first candidate
    /// is kept, keeping the order deterministic.
    /// </remarks>
    public static bool TryRepair(string name, out string repaired)
    {
        ArgumentNullException.ThrowIfNull(name);
        // Every false return leaves repaired equal to the input.
        repaired = name;

        if (!LooksDamaged(name))
            return false;

        var baseline = CjkPlausibility.Score(name);
        string? best = null;
        var bestScore = double.NegativeInfinity;

        foreach (var sourceCodepage in SourceCodepages)
        {
            byte[] bytes;
            try
            {
                // Exception fallbacks make unmappable characters throw instead of becoming '?', so
                // a lossy round trip never yields a candidate.
                var strictEncoder = Encoding.GetEncoding(
                    sourceCodepage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                bytes = strictEncoder.GetBytes(name);
            }
            catch (EncoderFallbackException)
            {
                // If the name cannot be written in this code page, it was not produced by it, so
                // the whole source is skipped.
                continue;
            }

            foreach (var targetCodepage in TargetCodepages)
            {
                string candidate;
                try
                {
                    var strictDecoder = Encoding.GetEncoding(
                        targetCodepage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                    candidate = strictDecoder.GetString(bytes);
                }
                catch (DecoderFallbackException)
                {
                    // Bytes that are invalid in the target code page rule out that pairing only.
                    continue;
                }

                var score = CjkPlausibility.Score(candidate);
                // Strictly greater, so an equal later score never replaces the earlier candidate.
                if (!(score > bestScore))
                    continue;

                bestScore = score;
                best = candidate;
            }
        }

        // A clean-looking input still has to be beaten by more than 1.0 over zero. For example, a
        // baseline of -3 is floored to 0, so a best score of 1.0 is rejected and 1.01 is accepted.
        if (best is null || bestScore <= Math.Max(0, baseline) + 1)
            return false;

        repaired = best;
        return true;
    }
}
