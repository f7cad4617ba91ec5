namespace TELNELIN.Core.Customization;

/// <summary>
/// A module with its effective controls.
/// </summary>
public sealed record UnifiedModule(string Id, IReadOnlyList<UnifiedControl> Controls)
{
    /// <summary>Whether any control's binding set includes this family (applicability is per control).</summary>
    public bool AppliesTo(ShaderFamily family) => Controls.Any(c => c.Bindings.ContainsKey(family));
}
