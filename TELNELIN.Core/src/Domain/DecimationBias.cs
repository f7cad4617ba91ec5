namespace TELNELIN.Core.Domain;

/// <summary>Per-mesh decimation override.</summary>
public sealed class DecimationBias
{
    private string path = string.Empty;

    /// <summary>Scene path the override applies to.</summary>
    public string Path
    {
        get => path;
        // Null assignments become an empty string, so Path is never null.
        set => path = value ?? string.Empty;
    }

    /// <summary>Quality multiplier; 1.0 by default.</summary>
    public double QualityBias { get; set; } = 1.0;

    public bool Hold { get; set; }
}
