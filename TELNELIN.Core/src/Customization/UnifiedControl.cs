namespace TELNELIN.Core.Customization;

/// <summary>
/// One effective control with its per-family writing bits.
/// </summary>
public sealed record UnifiedControl(string Id, IReadOnlyDictionary<ShaderFamily, FamilyBinding> Bindings)
{
    /// <summary>The family's binding, or null where this control does not apply to that family.</summary>
    public FamilyBinding? For(ShaderFamily family) => Bindings.GetValueOrDefault(family);
}
