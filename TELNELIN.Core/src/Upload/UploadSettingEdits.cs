using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The edits behind the upload-report overrides. Every verb returns whether it touched the
/// list (so callers log truthfully) and leaves an entry only while it differs from the
/// default.
/// </summary>
public static class UploadSettingEdits
{
    public static DecimationBias? FindDecimationBias(IList<DecimationBias> biases, string rendererPath)
    {
        foreach (var o in biases)
            if (string.Equals(o.Path, rendererPath, StringComparison.Ordinal)) return o;
        return null;
    }

    /// <summary>1.0 removes the entry unless it holds; anything else upserts.</summary>
    public static bool ApplyDecimationBias(IList<DecimationBias> biases, string rendererPath, double bias)
    {
        // Bias 1.0 is the default quality. Any other value is stored as an override.
        var entry = FindDecimationBias(biases, rendererPath);
        // 1.0 with a Hold outstanding stays an entry.
        if (bias == DecimationPresets.NeutralBias)
        {
            if (entry is null) return false;
            // Without a Hold, a 1.0 entry is redundant, so it is dropped.
            if (!entry.Hold) { biases.Remove(entry); return true; }
            // The equality is an exact double compare, so 0.9999 counts as a real override.
            if (entry.QualityBias == bias) return false;
            entry.QualityBias = bias; return true;
        }
        if (entry is not null)
        {
            if (entry.QualityBias == bias) return false;
            entry.QualityBias = bias; return true;
        }
        // A new entry from here never sets Hold. Hold is only set through ApplyDecimationHold.
        biases.Add(new DecimationBias { Path = rendererPath, QualityBias = bias });
        return true;
    }

    /// <summary>
    /// Hold = keep the highest mesh available for this mesh. A new hold is stored with bias
    /// 1.0. Turning it off on an entry whose bias is 1.0 removes the entry.
    /// </summary>
    public static bool ApplyDecimationHold(IList<DecimationBias> biases, string rendererPath, bool hold)
    {
        var entry = FindDecimationBias(biases, rendererPath);
        if (hold)
        {
            if (entry is null)
            {
                // A hold needs an entry to live on, so it is created at the default bias.
                biases.Add(new DecimationBias { Path = rendererPath, QualityBias = DecimationPresets.NeutralBias, Hold = true });
                return true;
            }
            if (entry.Hold) return false;
            entry.Hold = true; return true;
        }
        // Clearing a hold that is absent is a no-op and reports no change.
        if (entry is null || !entry.Hold) return false;
        // The entry is kept only if it still carries a non-default bias.
        if (entry.QualityBias == DecimationPresets.NeutralBias) biases.Remove(entry);
        else entry.Hold = false;
        return true;
    }

    /// <summary>
    /// Entries are keyed by renderer path plus material slot, so slots of one renderer are
    /// independent.
    /// </summary>
    public static TextureBias? FindTextureBias(IList<TextureBias> biases, string rendererPath, int slot)
    {
        foreach (var o in biases)
            if (o.Slot == slot && string.Equals(o.RendererPath, rendererPath, StringComparison.Ordinal)) return o;
        return null;
    }

    public static bool ApplyTextureBias(IList<TextureBias> biases, string rendererPath, int slot, double bias)
    {
        var entry = FindTextureBias(biases, rendererPath, slot);
        // Texture bias has no hold, so 1.0 always removes the entry.
        if (bias == TextureQualityPresets.NeutralBias)
        {
            if (entry is null) return false;
            biases.Remove(entry); return true;
        }
        if (entry is not null)
        {
            if (entry.QualityBias == bias) return false;
            entry.QualityBias = bias; return true;
        }
        biases.Add(new TextureBias { RendererPath = rendererPath, Slot = slot, QualityBias = bias });
        return true;
    }

    public static SocketWeight? FindSocketWeight(IList<SocketWeight> weights, string path)
    {
        foreach (var o in weights)
            if (string.Equals(o.Path, path, StringComparison.Ordinal)) return o;
        return null;
    }

    /// <summary>
    /// Weight 1.0 with no Hand-tuned mark removes the override: 1.0 is the standard, and a
    /// lingering entry would be a counted force upload for nothing. A hand-tuned mark outlives
    /// the weight — that's the "I decided this" flag.
    /// </summary>
    public static bool ApplySocketWeight(IList<SocketWeight> weights, string path, double weight, bool owned)
    {
        var entry = FindSocketWeight(weights, path);
        // When owned is true, a 1.0 entry is kept or created, and it never reports a change just
        // because of the mark.
        if (weight == SocketWeightPresets.NeutralWeight && !owned)
        {
            if (entry is null) return false;
            weights.Remove(entry); return true;
        }
        if (entry is not null)
        {
            // The owned flag is not stored on the entry. Only Weight is compared and written.
            if (entry.Weight == weight) return false;
            entry.Weight = weight; return true;
        }
        weights.Add(new SocketWeight { Path = path, Weight = weight });
        return true;
    }

    public static PhysBoneWeight? FindPhysBoneWeight(IList<PhysBoneWeight> weights, string rootPath)
    {
        foreach (var o in weights)
            if (string.Equals(o.RootPath, rootPath, StringComparison.Ordinal)) return o;
        return null;
    }

    /// <summary>
    /// Weight 1.0 with no Hand-tuned mark removes the entry: 1.0 is the creator's standard,
    /// and a lingering entry is a mark for nothing. A hand-tuned mark outlives the weight —
    /// that's the "I decided this" flag.
    /// </summary>
    public static bool ApplyPhysBoneWeight(IList<PhysBoneWeight> weights, string rootPath, double weight, bool handTuned)
    {
        var entry = FindPhysBoneWeight(weights, rootPath);
        // When handTuned is true, a 1.0 weight is stored rather than removed.
        if (weight == PhysBoneWeightPresets.NeutralWeight && !handTuned)
        {
            if (entry is null) return false;
            weights.Remove(entry); return true;
        }
        if (entry is not null)
        {
            if (entry.Weight == weight) return false;
            entry.Weight = weight; return true;
        }
        // The handTuned flag is not stored here either. Only RootPath and Weight are set.
        weights.Add(new PhysBoneWeight { RootPath = rootPath, Weight = weight });
        return true;
    }
}
