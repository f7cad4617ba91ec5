namespace TELNELIN.Core.Customization;

/// <summary>
/// One replaceable material slot the material's family can feed — the unified control the replace editor shows as the secondary replacement slot, and the
/// module/control ids the shared replace writer writes a [TELNELIN] ReplacementTextures records for — with
/// its enable property (null for an always-present slot) and the value that enable turns it on to.
/// </summary>
public sealed record RetextureSlotOption(
    string ModuleId,
    string ControlId,
    string Property,
    string? EnableProperty,
    double EnableValue = 1d
);

/// <summary>
/// The replaceable slots a material offers as a secondary replacement slot: every unified control that binds a
/// family texture slot other than the main texture and present in <see cref="MaterialSlotView.LiveTextures"/>.
/// </summary>
public static class RetextureSlots
{
    /// <summary>The material's family's replaceable slots, in unified-catalogue order.</summary>
    public static IReadOnlyList<RetextureSlotOption> Plan(MaterialSlotView view)
    {
        // With no main texture reported, "_MainTex" is assumed, so that slot is still left out as
        // the primary one.
        var main = view.MainTexture?.Property ?? "_MainTex";
        var options = new List<RetextureSlotOption>();
        foreach (var module in UnifiedModules.All)
        foreach (var control in module.Controls)
        {
            var binding = control.For(view.Family);
            // Only texture bindings count. The main slot is excluded because it is already the
            // primary replacement. A null LiveTextures map excludes every slot, so the result is
            // empty.
            if (binding is null
                || binding.Kind != UnifiedControlKind.Texture
                || string.Equals(binding.Property, main, StringComparison.Ordinal)
                || view.LiveTextures?.ContainsKey(binding.Property) != true)
                continue;
            // A missing enable binding means the slot is always present, with 1 recorded as the
            // default enable value.
            var enable = EnableBinding(module, control, view.Family);
            options.Add(new RetextureSlotOption(
                module.Id,
                control.Id,
                binding.Property,
                enable?.Property,
                enable?.EnableValue ?? 1d));
        }
        return options;
    }

    private static FamilyBinding? EnableBinding(
        UnifiedModule module,
        UnifiedControl textureControl,
        ShaderFamily family
    )
    {
        // The enable control is found by naming convention, with "Texture" swapped for "Enable" in
        // the id. It counts only when this family binds it as a toggle.
        var enableId = textureControl.Id.Replace("Texture", "Enable", StringComparison.Ordinal);
        return module.Controls
                .FirstOrDefault(c => string.Equals(c.Id, enableId, StringComparison.Ordinal))
                ?.For(family) is { Kind: UnifiedControlKind.Toggle } binding
            ? binding
            : null;
    }
}
