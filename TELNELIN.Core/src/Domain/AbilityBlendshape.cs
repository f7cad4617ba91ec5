namespace TELNELIN.Core.Domain;

/// <summary>A shape key a toggle drives, and the weight it is set to.</summary>
public sealed class AbilityBlendshape
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A new entry drives its shape key to 100 unless Value is set.
    /// </summary>
    public float Value { get; set; } = 100f;
}
