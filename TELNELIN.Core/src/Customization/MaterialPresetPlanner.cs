namespace TELNELIN.Core.Customization;

using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Domain;

/// <summary>
/// Plans a MaterialPreset against a target avatar's shader family.
///
/// A preset records where its values came from; applying it to another shader has to decide what each
/// recorded value means THERE. That is the whole problem, so it lives in one tested place rather than
/// each caller improvising.
///
/// Resolution runs in one order and every step says what it did:
///   1. control  — via the unified model. Meaning survives: lil "Emission" 0.8 is Poiyomi
///                 "Emission Strength" 0.8. This is why a re-mapped control is MORE faithful than a raw
///                 property. A value recorded by an older build carries no control and falls through.
///   2. raw      — the exact property, only when the preset is from the same, known family.
///   3. retarget — an HDR-intensity split; the other family prices a color's brightness in its own units.
///   4. skip     — counted, never guessed (a lil render mode onto a family that has none).
///
/// This never writes to a material; it only plans. Layering the plan over a material's current values
/// is what makes application a blend rather than a reset.
/// </summary>
public static class MaterialPresetPlanner
{
    /// <summary>
    /// Builds a plan for one target family. Every entry that is not written is counted once in the
    /// skip total, so the count equals entries dropped, and a control later overwritten by a raw
    /// entry is never double counted.
    /// </summary>
    public static MaterialPresetPlan Plan(MaterialPreset preset, ShaderFamily target)
    {
        ArgumentNullException.ThrowIfNull(preset);

        // Ordinal keys because shader property names are case-sensitive; "_Color" and "_color"
        // stay separate entries.
        var floats = new Dictionary<string, double>(StringComparer.Ordinal);
        var colors = new Dictionary<string, string>(StringComparer.Ordinal);
        var vectors = new Dictionary<string, double[]>(StringComparer.Ordinal);
        var tilings = new Dictionary<string, double[]>(StringComparer.Ordinal);
        var intensities = new Dictionary<string, double>(StringComparer.Ordinal);
        LilRenderingMode? mode = null;
        var skipped = 0;

        foreach (var entry in preset.Controls)
        {
            // A null entry or one that cannot be resolved is counted, not thrown on, so one bad
            // record never loses the rest of the preset.
            if (entry == null || !TryPlanControl(entry, preset.SourceFamily, target, floats, colors,
                intensities, ref mode))
            {
                skipped++;
            }
        }

        // The raw lists are the fallback for anything control resolution skipped. They would also stomp
        // an exact value the control pass just wrote, so they only ever fill what is still unclaimed.
        var sameFamily = target == preset.SourceFamily && target != ShaderFamily.Unknown;
        // Snapshot taken before the raw passes, so a raw color or float only fills a name no
        // control claimed.
        var claimedFloats = new HashSet<string>(floats.Keys, StringComparer.Ordinal);
        var claimedColors = new HashSet<string>(colors.Keys, StringComparer.Ordinal);

        foreach (var entry in preset.Colors)
        {
            // An empty hex is skipped rather than written, so it cannot blank a color the material
            // already has.
            if (!sameFamily || entry == null || entry.Name is not { Length: > 0 } || entry.Hex is not { Length: > 0 }
                || claimedColors.Contains(entry.Name))
            {
                skipped++;
                continue;
            }

            colors[entry.Name] = entry.Hex;
        }

        foreach (var entry in preset.Floats)
        {
            // NaN and infinities are refused, since writing them would corrupt the slider rather
            // than set it.
            if (!sameFamily || entry == null || entry.Name is not { Length: > 0 } || !double.IsFinite(entry.Value)
                || claimedFloats.Contains(entry.Name))
            {
                skipped++;
                continue;
            }

            floats[entry.Name] = entry.Value;
        }

        // Vectors and tilings have no control path, so they are always raw and need no
        // claimed-name check.
        skipped += PlanVectors(preset.Vectors, sameFamily, vectors);
        skipped += PlanVectors(preset.TextureTilings, sameFamily, tilings);

        return new MaterialPresetPlan(floats, colors, vectors, tilings, mode, skipped, intensities);
    }

    /// <summary>Whether the preset would change anything on the target.</summary>
    public static bool AppliesTo(MaterialPreset preset, ShaderFamily target) =>
        !Plan(preset, target).IsEmpty;

    /// <summary>
    /// Resolves one recorded value through its control. Returns false when the control or the value
    /// cannot be carried, so the entry is honestly counted as skipped rather than guessed at.
    /// </summary>
    static bool TryPlanControl(
        MaterialPresetControlValue entry, ShaderFamily source, ShaderFamily target,
        Dictionary<string, double> floats, Dictionary<string, string> colors,
        Dictionary<string, double> intensities, ref LilRenderingMode? mode)
    {
        var control = UnifiedModules.All
            .FirstOrDefault(m => string.Equals(m.Id, entry.ModuleId, StringComparison.Ordinal))
            ?.Controls.FirstOrDefault(c => string.Equals(c.Id, entry.ControlId, StringComparison.Ordinal));
        if (control == null)
        {
            return false;
        }

        // Either side returning no binding means the family does not expose this control, so there
        // is nothing to map to.
        var from = control.For(source);
        var to = control.For(target);
        // Textures are never planned; a preset holds no asset to carry.
        if (from == null || to == null || to.Kind == UnifiedControlKind.Texture)
        {
            return false;
        }

        if (from.Kind == UnifiedControlKind.RenderingMode || to.Kind == UnifiedControlKind.RenderingMode)
        {
            // Render mode is a lil-only integer, so it carries only lil to lil; anything else is
            // skipped rather than guessed.
            if (source != ShaderFamily.LilToon || target != ShaderFamily.LilToon
                || !TryMode(entry.Value, out var lilMode))
            {
                return false;
            }

            mode = lilMode;
            return true;
        }

        if (!UnifiedModules.KindsTranslate(from.Kind, to.Kind))
        {
            return false;
        }

        if (to.Kind == UnifiedControlKind.Color)
        {
            if (string.IsNullOrEmpty(entry.Hex))
            {
                return false;
            }

            // The hex is written as recorded; colors need no range mapping.
            colors[to.Property] = entry.Hex!;
            return true;
        }

        if (entry.Value is not { } value || !double.IsFinite(value))
        {
            return false;
        }

        var sameFamily = source == target;
        switch (to.Kind)
        {
            case UnifiedControlKind.Enum:
                // Enum numbers mean different options in different families, so they only carry
                // within one family.
                if (!sameFamily)
                {
                    return false;
                }
                floats[to.Property] = value;
                return true;

            case UnifiedControlKind.Toggle:
                // A toggle carries on or off, not its number: the source's enable value becomes
                // the target's, anything else becomes 0.
                floats[to.Property] = sameFamily ? value :
                    value == from.EnableValue ? to.EnableValue : 0;
                return true;

            case UnifiedControlKind.Range:
                floats[to.Property] = sameFamily ? value : Remap(value, from, to);
                return true;

            case UnifiedControlKind.HdrIntensity:
                // Kept apart from floats because an intensity is split out of a color's HDR
                // brightness rather than written as a plain property.
                intensities[to.Property] = sameFamily ? value : Remap(value, from, to);
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Carries a slider value onto another family's range by where it sits, not by its raw number —
    /// lil AO/normal strength 0-1 against Poiyomi 0-2. Without a usable range on both sides the value is
    /// only clamped to the target's range.
    /// </summary>
    static double Remap(double value, FamilyBinding src, FamilyBinding dst)
    {
        if (src.Max > src.Min && dst.Max > dst.Min)
        {
            // Example: 0.5 on a 0-1 source is t = 0.5, which is 1.0 on a 0-2 target. The clamp
            // keeps an out-of-range source value inside the target range.
            var t = (value - src.Min) / (src.Max - src.Min);
            return Math.Clamp(dst.Min + t * (dst.Max - dst.Min), dst.Min, dst.Max);
        }

        // An inverted target range cannot be clamped, since Math.Clamp throws when min exceeds
        // max, so the value passes through unchanged.
        return dst.Max >= dst.Min ? Math.Clamp(value, dst.Min, dst.Max) : value;
    }

    /// <summary>
    /// Reads lil's recorded integer rendering mode. False for a missing, fractional or undefined value.
    /// </summary>
    static bool TryMode(double? value, out LilRenderingMode mode)
    {
        mode = LilRenderingMode.Opaque;
        if (value is not { } v
            || !double.IsFinite(v) || v != Math.Floor(v) || v is < int.MinValue or > int.MaxValue
            || !Enum.IsDefined((LilRenderingMode)(int)v))
        {
            return false;
        }

        mode = (LilRenderingMode)(int)v;
        return true;
    }

    static int PlanVectors(
        IList<MaterialVectorEntry> entries, bool sameFamily, Dictionary<string, double[]> target)
    {
        var skipped = 0;
        foreach (var entry in entries)
        {
            if (!sameFamily || entry == null || entry.Name is not { Length: > 0 }
                || !double.IsFinite(entry.X) || !double.IsFinite(entry.Y)
                || !double.IsFinite(entry.Z) || !double.IsFinite(entry.W))
            {
                skipped++;
                continue;
            }

            // A fresh array per entry, so the plan never shares storage with the preset.
            target[entry.Name] = new[] { entry.X, entry.Y, entry.Z, entry.W };
        }

        return skipped;
    }
}
