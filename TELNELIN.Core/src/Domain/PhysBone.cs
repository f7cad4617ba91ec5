/*
 * Records the physics-bone setup chosen for one chain, found by its root path. It holds a preset
 * id or, for a custom setup, custom values, plus whether to replace the asset.
 */
namespace TELNELIN.Core.Domain;

public sealed class PhysBoneSelection
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string RootPath { get; set; } = string.Empty;

    public string ChainName { get; set; } = string.Empty;

    /// <summary>A package preset, an avatar preset, or empty for a custom one.</summary>
    public string PresetId { get; set; } = string.Empty;

    public PhysBoneCustomValues? Custom { get; set; }

    public bool ReplaceAsset { get; set; }

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class PhysBoneCustomValues
{
    public double Pull { get; set; }

    public double Spring { get; set; }

    public double Immobile { get; set; }

    public double Gravity { get; set; }

    /// <summary>
    /// Nullable while the other values are not, so null is the only way to leave the angle limit
    /// unset.
    /// </summary>
    public double? LimitAngle { get; set; }

    public double Radius { get; set; }

    /// <summary>
    /// Grabbing and posing both start allowed when custom values are created.
    /// </summary>
    public bool AllowGrabbing { get; set; } = true;

    public bool AllowPosing { get; set; } = true;
}
