namespace TELNELIN.Core.Domain;

/// <summary>
/// The detected edits on one Plug atom. A setting set to null means "do not set -
/// leave the character as it is" - the per-setting sentinel.
/// For the length/radius sliders null means "do not set"; the paired AutoLength/AutoRadius
/// flag is an independent toggle.
/// </summary>
public sealed class PlugOverride
{
    /// <summary>Primary key.</summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Owning .vap absolute path; null is stored as empty.</summary>
    public string Path
    {
        // Never returns null, because the setter turns null into empty.
        get => path;
        // Null is stored as empty, so "no owner" and an empty path read the same.
        set => path = value ?? string.Empty;
    }

    /// <summary>
    /// Soft-delete tombstone marking the Plug for removal on apply. The row survives for history.
    /// Null = not removed.
    /// </summary>
    public bool? Removed { get; set; }

    /// <summary>The Deformation master toggle.</summary>
    public bool? Deformation { get; set; }

    /// <summary>The Auto Rig master toggle.</summary>
    public bool? Autorig { get; set; }

    /// <summary>Overrun.</summary>
    public bool? Overrun { get; set; }

    /// <summary>Auto Length box; pairs with <c>Length</c>.</summary>
    public bool? AutoLength { get; set; }

    /// <summary>Length, metres.</summary>
    public double? Length { get; set; }

    /// <summary>Auto Radius box; pairs with <c>Radius</c>.</summary>
    public bool? AutoRadius { get; set; }

    /// <summary>Radius, metres.</summary>
    public double? Radius { get; set; }

    /// <summary>Hip Avoidance toggle.</summary>
    public bool? HipAvoidance { get; set; }

    /// <summary>UTC creation time.</summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>UTC last-edit time.</summary>
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>Whether this layer sets <paramref name="setting"/>; a length or radius counts as
    /// set when either its value or its Auto flag is, since the two travel together.</summary>
    public bool Has(PlugSetting setting) => setting switch
    {
        PlugSetting.Deformation => Deformation is not null,
        PlugSetting.Autorig => Autorig is not null,
        PlugSetting.Overrun => Overrun is not null,
        PlugSetting.Length => Length is not null || AutoLength is not null,
        PlugSetting.Radius => Radius is not null || AutoRadius is not null,
        PlugSetting.HipAvoidance => HipAvoidance is not null,
        _ => false,
    };

    /// <summary>Whether the layer holds anything: a removal or any setting.</summary>
    public bool HasAnyField() => Removed is true || Enum.GetValues<PlugSetting>().Any(Has);

    /// <summary>
    /// Clears ONE knob back to "do not set", so the next apply leaves the character alone
    /// for it. AutoLength/AutoRadius clear as a PAIR with their slider.
    /// </summary>
    public void Clear(PlugSetting setting)
    {
        // A PlugSetting with no case here leaves the override unchanged, with no error.
        switch (setting)
        {
            case PlugSetting.Deformation: Deformation = null; break;
            case PlugSetting.Autorig: Autorig = null; break;
            case PlugSetting.Overrun: Overrun = null; break;
            // The slider and its Auto box clear together, so no stray Auto flag stays behind once
            // the length is no longer set.
            case PlugSetting.Length: AutoLength = null; Length = null; break;
            // Radius clears with AutoRadius, the same way Length does, for the same reason.
            case PlugSetting.Radius: AutoRadius = null; Radius = null; break;
            case PlugSetting.HipAvoidance: HipAvoidance = null; break;
        }
    }

    /// <summary>
    /// The backing field starts empty so that Path is never null, even before anything is assigned.
    /// </summary>
    private string path = string.Empty;
}
