using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The engine's two triangle-target steps, named rather than
/// hardcoded so every surface that builds a cut reads the same
/// decision.
/// </summary>
/// <remarks>
/// 70 000 is the default target; 32 000 is the explicit
/// setup/advanced target; 0 is Off.
/// </remarks>
public static class DecimationPresets
{
    /// <summary>The default triangle budget.</summary>
    public const int GoodTarget = 70000;

    /// <summary>The explicit engine/setup/advanced target.</summary>
    public const int ExcellentTarget = 32000;

    /// <summary>The product's disable value.</summary>
    public const int Off = 0;

    /// <summary>The engine's two steps, descending.</summary>
    public static readonly int[] Targets = { GoodTarget, ExcellentTarget };

    /// <summary>
    /// Absent state means the product default (Good, 70 000); a
    /// stored <c>0</c> is the deliberate Off path.
    /// </summary>
    /// <param name="stored">Project state value (null = never chosen).</param>
    /// <returns>The target to restore on prepared-scene entry, or null (Off).</returns>
    public static int? EffectiveTarget(int? stored)
    {
        // Null means never chosen and maps to the default; only a stored 0 turns decimation off.
        if (stored is null)
        {
            return GoodTarget;
        }

        // Any other stored value, including one that is neither preset, passes through unchanged.
        return stored == Off ? null : stored;
    }

    /// <summary>
    /// Bias clamp bound low — the clamp a posted value saturates at.
    /// </summary>
    public const double MinBias = 0.25;

    /// <summary>Neutral multiplier.</summary>
    public const double NeutralBias = 1.0;

    /// <summary>
    /// Bias clamp bound high — the clamp a posted value saturates at.
    /// </summary>
    public const double MaxBias = 4.0;

    /// <summary>
    /// Projection of the authoritative bias table onto the
    /// per-cut entry records: non-neutral biases and holds only —
    /// default biases never ride a cut, so the record stays small on
    /// influence-free scenes. Paths with blank identity are skipped;
    /// a bias that projects to neutral (post-clamp exactly
    /// <see cref="NeutralBias"/> and not held) adds no record. Only
    /// the first record per path is kept.
    /// </summary>
    /// <param name="biases">
    /// The project's authoritative table for this scene, or
    /// null when never cut.
    /// </param>
    /// <returns>
    /// The compact record list to pass as
    /// <see cref="BridgeDecimationHistory.Biases"/>, or null when
    /// nothing differs from the neutral baseline.
    /// </returns>
    public static IReadOnlyList<BridgeDecimationEntryBias>? ToBiasEntries(
        System.Collections.Generic.IEnumerable<DecimationBias>? biases)
    {
        if (biases is null)
        {
            return null;
        }

        List<BridgeDecimationEntryBias>? entries = null;
        var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

        foreach (DecimationBias bias in biases)
        {
            // Null entries and blank paths have no identity to key a record on, so they are
            // dropped before deduplication.
            if (bias is null || string.IsNullOrWhiteSpace(bias.Path))
            {
                continue;
            }

            // A hold wins over the entry's bias value, which is not consulted or clamped for held
            // paths.
            if (bias.Hold)
            {
                // A held path crosses as its own hold record at the
                // neutral bias.
                if (!seen.Add(bias.Path))
                {
                    continue;
                }

                (entries ??= new List<BridgeDecimationEntryBias>()).Add(
                    new BridgeDecimationEntryBias(bias.Path, NeutralBias, Hold: true));

                continue;
            }

            // A NaN bias has no meaningful clamped value: the record is
            // skipped rather than sent.
            if (double.IsNaN(bias.QualityBias))
            {
                continue;
            }

            // Out-of-range values saturate, e.g. 10 becomes 4.0 and 0.1 becomes 0.25; infinities
            // clamp the same way.
            double official = System.Math.Clamp(bias.QualityBias, MinBias, MaxBias);
            // The neutral test comes before seen.Add, so a neutral entry does not claim its path
            // and a later non-neutral entry for it can still produce a record.
            if (official == NeutralBias || !seen.Add(bias.Path))
            {
                continue;
            }

            (entries ??= new List<BridgeDecimationEntryBias>()).Add(
                new BridgeDecimationEntryBias(bias.Path, official));
        }

        // Stays null when every entry was skipped, so an all-neutral table reads the same as no
        // table.
        return entries;
    }
}
