using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Turns captured material values into a saveable preset.
///
/// Captured values are project-level shader property names; a portable control's value is stored against its
/// (ModuleId, ControlId) key, so a capture is composed into that vocabulary before saving. Only controls the
/// capture path can express (plain float / range, colour, rendering mode, HDR intensity) count, and a portable
/// control is matched by its <see cref="FamilyBinding.Property"/>. Everything else is kept as raw floats,
/// colours, vectors and texture tilings.
/// </summary>
public static class MaterialPresetComposer
{
    /// <summary>Composes a preset from captured values, grouping portable controls by module.</summary>
    public static MaterialPreset Compose(ShaderFamily family, MaterialPresetValues values)
    {
        ArgumentNullException.ThrowIfNull(values);

        // Portable scalar value controls.
        var portableControls = SlotsFor(family, static (control, kind) =>
            kind is UnifiedControlKind.Toggle or UnifiedControlKind.Range
            && MaterialPresetPortability.IsPortable(control));

        // Portable colour controls.
        var colorControls = SlotsFor(family,
            static (control, kind) => kind is UnifiedControlKind.Color && MaterialPresetPortability.IsPortable(control));

        // The lilToon rendering mode.
        var renderingModes = SlotsFor(family, static (_, kind) => kind is UnifiedControlKind.RenderingMode);

        // Portable HDR intensities.
        var hdrIntensities = SlotsFor(family,
            static (control, kind) => kind is UnifiedControlKind.HdrIntensity && MaterialPresetPortability.IsPortable(control));

        var portable = new List<(int Order, MaterialPresetControlValue Value)>();
        var preset = new MaterialPreset { SourceFamily = family };

        foreach (var (name, value) in values.Floats.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            // The rendering mode travels through LilRenderingMode and is added later, so a float
            // of the same name is skipped rather than kept as a raw float; NaN and infinities are
            // dropped.
            if (name == "__lilRenderingMode" || !double.IsFinite(value))
            {
                continue;
            }
            if (portableControls.TryGetValue(name, out var slot))
            {
                portable.Add((slot.Order, new MaterialPresetControlValue
                {
                    ModuleId = slot.ModuleId,
                    ControlId = slot.ControlId,
                    Value = value,
                }));
            }
            else
            {
                preset.Floats.Add(new MaterialFloatEntry { Name = name, Value = value });
            }
        }

        foreach (var (name, hex) in values.Colors.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            // A colour with no hex text is dropped, not stored as an empty entry.
            if (string.IsNullOrEmpty(hex))
            {
                continue;
            }
            if (colorControls.TryGetValue(name, out var slot))
            {
                portable.Add((slot.Order, new MaterialPresetControlValue
                {
                    ModuleId = slot.ModuleId,
                    ControlId = slot.ControlId,
                    Hex = hex,
                }));
            }
            else
            {
                preset.Colors.Add(new MaterialColorEntry { Name = name, Hex = hex });
            }
        }

        foreach (var (name, value) in values.HdrIntensities.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            // HDR intensities that match no portable control are discarded rather than kept as raw
            // floats.
            if (double.IsFinite(value) && hdrIntensities.TryGetValue(name, out var slot))
            {
                portable.Add((slot.Order, new MaterialPresetControlValue
                {
                    ModuleId = slot.ModuleId,
                    ControlId = slot.ControlId,
                    Value = value,
                }));
            }
        }

        AddVectors(values.Vectors, preset.Vectors);
        AddVectors(values.TextureTilings, preset.TextureTilings);

        // The mode becomes a control only for lilToon and only when that family declares a
        // rendering-mode control bound to the same name.
        if (values.LilRenderingMode is { } mode && family == ShaderFamily.LilToon
            && renderingModes.TryGetValue("__lilRenderingMode", out var modeSlot))
        {
            portable.Add((modeSlot.Order, new MaterialPresetControlValue
            {
                ModuleId = modeSlot.ModuleId,
                ControlId = modeSlot.ControlId,
                Value = (double)mode,
            }));
        }

        // Ordering by declaration position, not capture order, makes controls come out in module
        // order whatever the property names are; OrderBy is stable, so equal positions keep their
        // insertion order.
        foreach (var carried in portable.OrderBy(c => c.Order))
        {
            preset.Controls.Add(carried.Value);
        }
        return preset;
    }

    // Maps the project's shader property names onto the (Order, ModuleId, ControlId) declaration of every
    // control the family exposes and the predicate accepts, in declaration order. Keyed by the property name so
    // a capture can be looked up directly; if two accepted controls share a property name, the first
    // declaration wins.
    private static Dictionary<string, ControlSlot> SlotsFor(
        ShaderFamily family,
        Func<UnifiedControl, UnifiedControlKind, bool> accepts)
    {
        var slots = new Dictionary<string, ControlSlot>(StringComparer.Ordinal);
        // The counter advances for every control, accepted or not, so an Order is the control's
        // global position across all modules and stays comparable between the four lookups.
        var order = 0;
        foreach (var module in UnifiedModules.All)
        {
            foreach (var control in module.Controls)
            {
                var binding = control.For(family);
                if (binding is not null && accepts(control, binding.Kind))
                {
                    // TryAdd keeps the first declaration when two accepted controls share a
                    // property name.
                    slots.TryAdd(binding.Property, new ControlSlot(order, module.Id, control.Id));
                }
                order++;
            }
        }
        return slots;
    }

    // A control's declaration position plus its identity, caching just what composition writes.
    private readonly record struct ControlSlot(int Order, string ModuleId, string ControlId);

    // Four-channel entries with a non-finite component are dropped.
    private static void AddVectors(
        IReadOnlyDictionary<string, double[]> source,
        IList<MaterialVectorEntry> target)
    {
        foreach (var (name, v) in source.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            // Entries with a length other than four are dropped as well as those with a non-finite
            // component.
            if (v is { Length: 4 } && v.All(double.IsFinite))
            {
                target.Add(new MaterialVectorEntry { Name = name, X = v[0], Y = v[1], Z = v[2], W = v[3] });
            }
        }
    }
}
