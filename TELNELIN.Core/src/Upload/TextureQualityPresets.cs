using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

public static class TextureQualityPresets
{
    public const double MinBias = 0.25;
    public const double NeutralBias = 1.0;
    public const double MaxBias = 4.0;

    // Without compression the spec turns texture compression off; with it,
    // the spec carries only the per-slot biases, and no biases means no spec.
    public static BridgeTextureQualitySpec ToSpec(
        bool compressTextures,
        IEnumerable<TextureBias> biases)
    {
        if (!compressTextures)
            return new BridgeTextureQualitySpec(false, null);
        IReadOnlyList<BridgeTextureQualityEntry>? entries = ToEntries(biases);
        // Compression with no surviving biases returns null despite the non-nullable return type.
        return entries is null ? null! : new BridgeTextureQualitySpec(null, entries);
    }

    public static IReadOnlyList<BridgeTextureQualityEntry>? ToEntries(IEnumerable<TextureBias> biases)
    {
        if (biases is null)
            return null;
        List<BridgeTextureQualityEntry>? entries = null;
        // Keyed by renderer path and slot, so the same slot on two renderers keeps two entries.
        var seen = new HashSet<(string, int)>();
        foreach (TextureBias bias in biases)
        {
            if (bias is null || string.IsNullOrWhiteSpace(bias.RendererPath) || bias.Slot < 0
                || double.IsNaN(bias.QualityBias))
            {
                continue;
            }

            double value = Math.Clamp(bias.QualityBias, MinBias, MaxBias);
            // The reset path is statement absence, never a 1.0 entry.
            if (value == NeutralBias)
                continue;
            // Neutral biases are skipped before the duplicate check, so a later non-neutral bias
            // for the same slot can still be taken.
            if (!seen.Add((bias.RendererPath, bias.Slot)))
                continue;

            (entries ??= []).Add(new BridgeTextureQualityEntry(bias.RendererPath, bias.Slot, value));
        }
        return entries;
    }
}
