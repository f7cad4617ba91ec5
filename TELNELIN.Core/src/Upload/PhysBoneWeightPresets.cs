using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The PhysBone weight presets and their conversion to the bridge's <see cref="BridgePhysBoneWeight"/>
/// entries, which the publish path sends to the adapter. Pure code over the scan domain types; the slider range
/// here is 0.25–4.0.
/// </summary>
public static class PhysBoneWeightPresets
{
    /// <summary>Slider range — the old per-bone slider's. The VRChat SDK parameter is unbound; 4x spans very-soft-to-hard.</summary>
    public const double MinWeight = 0.25;
    public const double NeutralWeight = 1.0;
    public const double MaxWeight = 4.0;

    /// <summary>The Custom preset's fixed one-shot weight (no slider — "hand-tuned") — also the assumption for rows sent without a weight.</summary>
    public const double HandTunedWeight = 2.0;

    /// <summary>
    /// The bridge wire form of applied weight rows, keyed by the component root that carries each weight.
    /// <see cref="NeutralWeight"/> (1×) entries are SKIPPED — that IS "neutral". Custom preset selections without
    /// a weight row get <see cref="HandTunedWeight"/>. <see langword="null"/> when nothing non-default is assigned.
    /// </summary>
    public static IReadOnlyList<BridgePhysBoneWeight>? ToWeightEntries(
        IEnumerable<PhysBoneWeight>? weights,
        IEnumerable<PhysBoneSelection>? selections = null)
    {
        List<BridgePhysBoneWeight>? entries = null;
        // The first row for each root wins; later duplicates are dropped, as are NaN weights and
        // blank roots.
        HashSet<string> emitted = new(StringComparer.Ordinal);
        foreach (var weight in weights ?? [])
        {
            if (weight is null || string.IsNullOrWhiteSpace(weight.RootPath) || double.IsNaN(weight.Weight) || !emitted.Add(weight.RootPath))
                continue;
            // Clamping happens before the neutral check, so for example a weight of 1.0 is skipped
            // while 0.1 becomes 0.25 and is sent.
            double clamped = Math.Clamp(weight.Weight, MinWeight, MaxWeight);
            // Neutral entries still claim their root in emitted, so a custom selection for the
            // same root does not synthesize 2.0.
            if (clamped == NeutralWeight) continue;
            (entries ??= []).Add(new BridgePhysBoneWeight(weight.RootPath, clamped));
        }
        // Synthesize the hand-tuned weight for custom selections when no slider row exists; slider-backed rows
        // remain the source of truth and are not duplicated here.
        foreach (var selection in selections ?? [])
            if (selection is not null && !string.IsNullOrWhiteSpace(selection.RootPath)
                && string.Equals(selection.PresetId, "custom", StringComparison.Ordinal)
                && emitted.Add(selection.RootPath))
                (entries ??= []).Add(new BridgePhysBoneWeight(selection.RootPath, HandTunedWeight));
        // Null rather than empty when nothing non-neutral remains, so callers can tell "no
        // weights" apart.
        return entries;
    }
}
