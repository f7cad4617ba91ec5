namespace TELNELIN.Core.Customization;

using System;
using System.Linq;
using TELNELIN.Core.Domain;

/// <summary>
/// Says how much of a preset survives in its file rather than in the shader.
///
/// A preset carries two kinds of value. A recorded control value is the slider's own number and re-derived
/// draw state — portable, it stores no shader property name. Everything else a preset can hold is a raw
/// shader property: a color, a float, a vector, a texture tiling. Those names are how that shader draws,
/// so a preset saved against one shader names a property the other shader does not have, and Apply writes
/// nothing.
///
/// Asset-portable presets exist so a look survives that gap, and how much of it can is a fact about
/// the FILE, not about the shader.
/// </summary>
public static class MaterialPresetPortability
{
    /// <summary>
    /// Whether the unified control's value carries to ANOTHER family without the shader in between: both
    /// families bind it, UnifiedModules.KindsTranslate carries its kind across the family boundary, and
    /// that kind is one LilTarget translates — Color, Toggle, Range or HDR Intensity.
    /// </summary>
    public static bool IsPortable(UnifiedControl control)
    {
        ArgumentNullException.ThrowIfNull(control);

        // Portability is judged on the lil and Poiyomi pair only; a control bound by just one of
        // them is not portable.
        var source = control.For(ShaderFamily.LilToon);
        var target = control.For(ShaderFamily.Poiyomi);
        // Both kinds must be carried, not just translatable, so a pair that translates into an
        // unhandled kind still counts as shader-bound.
        return source is not null && target is not null
            && UnifiedModules.KindsTranslate(source.Kind, target.Kind)
            && IsCarried(source.Kind) && IsCarried(target.Kind);
    }

    /// <summary>
    /// The kinds LilTarget translates — Color, Toggle, Range and HDR Intensity. A kind outside this set has
    /// no lilpath, so it is excluded on either family rather than rendering a property name.
    /// </summary>
    static bool IsCarried(UnifiedControlKind kind) => kind is
        UnifiedControlKind.Color
        or UnifiedControlKind.Toggle
        or UnifiedControlKind.Range
        or UnifiedControlKind.HdrIntensity;

    /// <summary>
    /// Resolves a recorded value to its control. False for an id that names nothing, or a control that is
    /// not portable.
    /// </summary>
    public static bool IsPortable(MaterialPresetControlValue? value)
    {
        if (value == null)
        {
            return false;
        }

        // Same lookup as the planner: an unknown module or control id counts as not portable.
        var control = UnifiedModules.All
            .FirstOrDefault(m => string.Equals(m.Id, value.ModuleId, StringComparison.Ordinal))
            ?.Controls.FirstOrDefault(c => string.Equals(c.Id, value.ControlId, StringComparison.Ordinal));
        return control is not null && IsPortable(control);
    }

    /// <summary>
    /// How many things in this preset bind by shader property rather than control id — the caveat's count.
    /// Every raw list is one, regardless of its content, because raw application writes whatever the
    /// preset names.
    /// </summary>
    public static int CountShaderBound(MaterialPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);

        // Raw lists are counted by entry count, including null or invalid entries the planner
        // would skip.
        return preset.Controls.Count(entry => !IsPortable(entry))
            + preset.Colors.Count
            + preset.Floats.Count
            + preset.Vectors.Count
            + preset.TextureTilings.Count;
    }
}
