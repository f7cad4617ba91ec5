using System;
using System.Collections.Generic;
using System.Linq;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The modules one avatar-customization screen edits, each a set of controls written once
/// for every shader family the manager knows. A control states its binding for each family
/// it exists on; a control absent from a family has no binding there and leaves that
/// family's material as it is.
/// </summary>
public static class UnifiedModules
{
    /// <summary>
    /// ToDictionary throws when one control lists the same family twice, so each control may bind
    /// each family at most once.
    /// </summary>
    private static UnifiedControl Control(
        string id, params (ShaderFamily Family, FamilyBinding Binding)[] bindings)
        => new(id, bindings.ToDictionary(b => b.Family, b => b.Binding));

    /// <summary>
    /// Ranges default to 0 to 1 unless a wider span is given, as with MaxBrightness up to 10.
    /// lilToon bindings here never carry a keyword.
    /// </summary>
    private static (ShaderFamily, FamilyBinding) Lil(
        string property, UnifiedControlKind kind, double min = 0, double max = 1)
        => (ShaderFamily.LilToon, new FamilyBinding(property, kind, Min: min, Max: max));

    /// <summary>
    /// Only Poiyomi bindings take a keyword, which GateKeywords switches on when the toggle's
    /// property holds its enable value.
    /// </summary>
    private static (ShaderFamily, FamilyBinding) Poi(
        string property, UnifiedControlKind kind, double min = 0, double max = 1, string? keyword = null)
        => (ShaderFamily.Poiyomi, new FamilyBinding(property, kind, Min: min, Max: max, Keyword: keyword));

    /// <summary>
    /// Catalogue order is the order every query list and AllBindings yield, and the first match
    /// HdrIntensityFor returns. Reordering modules or controls reorders what is read from
    /// materials.
    /// </summary>
    public static IReadOnlyList<UnifiedModule> All { get; } =
    [
        new("MainColor",
        [
            Control("Color",            Lil("_Color", UnifiedControlKind.Color), Poi("_Color", UnifiedControlKind.Color)),
            Control("Texture",          Lil("_MainTex", UnifiedControlKind.Texture), Poi("_MainTex", UnifiedControlKind.Texture)),
            Control("Layer2Enable",     Lil("_UseMain2ndTex", UnifiedControlKind.Toggle)),
            Control("Layer2Color",      Lil("_Color2nd", UnifiedControlKind.Color)),
            Control("Layer2Texture",    Lil("_Main2ndTex", UnifiedControlKind.Texture)),
            Control("Layer3Enable",     Lil("_UseMain3rdTex", UnifiedControlKind.Toggle)),
            Control("Layer3Color",      Lil("_Color3rd", UnifiedControlKind.Color)),
            Control("Layer3Texture",    Lil("_Main3rdTex", UnifiedControlKind.Texture)),
        ]),

        new("NormalMap",
        [
            Control("Enable",  Lil("_UseBumpMap", UnifiedControlKind.Toggle)),
            Control("Texture", Lil("_BumpMap", UnifiedControlKind.Texture), Poi("_BumpMap", UnifiedControlKind.Texture)),
        ]),

        new("Lighting",
        [
            Control("MinBrightness",  Lil("_LightMinLimit", UnifiedControlKind.Range, max: 1),
                                      Poi("_LightingMinLightBrightness", UnifiedControlKind.Range, max: 1)),
            Control("LimitBrightness",                                  Poi("_LightingCapEnabled", UnifiedControlKind.Toggle)),
            Control("MaxBrightness",  Lil("_LightMaxLimit", UnifiedControlKind.Range, max: 10),
                                      Poi("_LightingCap", UnifiedControlKind.Range, max: 10)),
            Control("Monochrome",     Lil("_MonochromeLighting", UnifiedControlKind.Range, max: 1),
                                      Poi("_LightingMonochromatic", UnifiedControlKind.Range, max: 1)),
            Control("Unlit",          Lil("_AsUnlit", UnifiedControlKind.Range, max: 1)),
        ]),

        new("Shadow",
        [
            Control("Enable",   Lil("_UseShadow", UnifiedControlKind.Toggle)),
            Control("Color",    Lil("_ShadowColor", UnifiedControlKind.Color), Poi("_ShadowColor", UnifiedControlKind.Color)),
            Control("Color2",   Lil("_Shadow2ndColor", UnifiedControlKind.Color)),
            Control("Border",   Lil("_ShadowBorder", UnifiedControlKind.Range), Poi("_ShadowBorder", UnifiedControlKind.Range)),
            Control("Blur",     Lil("_ShadowBlur", UnifiedControlKind.Range), Poi("_ShadowBlur", UnifiedControlKind.Range)),
            Control("Strength", Lil("_ShadowStrength", UnifiedControlKind.Range)),
        ]),

        new("Emission",
        [
            Control("Enable",   Lil("_UseEmission", UnifiedControlKind.Toggle), Poi("_EnableEmission", UnifiedControlKind.Toggle)),
            Control("Color",    Lil("_EmissionColor", UnifiedControlKind.Color), Poi("_EmissionColor", UnifiedControlKind.Color)),
            Control("Texture",  Lil("_EmissionMap", UnifiedControlKind.Texture), Poi("_EmissionMap", UnifiedControlKind.Texture)),
            // lilToon's intensity is the HDR exponent of its emission colour together with its
            // blend channel; Poiyomi has a plain strength with its own range.
            Control("Strength",
                new(ShaderFamily.LilToon, new FamilyBinding("_EmissionColor", UnifiedControlKind.HdrIntensity, Min: 0, Max: 20, Blend: "_EmissionBlend")),
                Poi("_EmissionStrength", UnifiedControlKind.Range, 0, 20)),
        ]),

        new("Outline",
        [
            Control("Enable", Poi("_EnableOutlines", UnifiedControlKind.Toggle)),
            Control("Color",  Lil("_OutlineColor", UnifiedControlKind.Color), Poi("_LineColor", UnifiedControlKind.Color)),
            Control("Width",  Lil("_OutlineWidth", UnifiedControlKind.Range), Poi("_LineWidth", UnifiedControlKind.Range)),
        ]),

        new("Rim",
        [
            Control("Enable", Lil("_UseRim", UnifiedControlKind.Toggle), Poi("_EnableRimLighting", UnifiedControlKind.Toggle, keyword: "_GLOSSYREFLECTIONS_OFF")),
            Control("Color",  Lil("_RimColor", UnifiedControlKind.Color), Poi("_RimColor", UnifiedControlKind.Color)),
            Control("Border", Lil("_RimBorder", UnifiedControlKind.Range)),
            Control("Blur",   Lil("_RimBlur", UnifiedControlKind.Range)),
        ]),

        new("MatCap",
        [
            Control("Enable",  Lil("_UseMatCap", UnifiedControlKind.Toggle),
                               Poi("_MatcapEnable", UnifiedControlKind.Toggle, keyword: "POI_MATCAP0")),
            Control("Color",   Lil("_MatCapColor", UnifiedControlKind.Color), Poi("_MatcapColor", UnifiedControlKind.Color)),
            Control("Texture", Lil("_MatCapTex", UnifiedControlKind.Texture), Poi("_Matcap", UnifiedControlKind.Texture)),
            Control("Blend",   Lil("_MatCapBlend", UnifiedControlKind.Range), Poi("_MatcapIntensity", UnifiedControlKind.Range, max: 5)),
        ]),

        new("Rendering",
        [
            Control("Mode",   Lil("__lilRenderingMode", UnifiedControlKind.RenderingMode), Poi("_Mode", UnifiedControlKind.Enum, max: 9)),
            Control("Cutoff", Lil("_Cutoff", UnifiedControlKind.Range, -0.001, 1.001),  Poi("_Cutoff", UnifiedControlKind.Range, max: 1.001)),
        ]),

        new("AudioLink",
        [
            Control("Enable",
                Lil("_UseAudioLink", UnifiedControlKind.Toggle),
                Poi("_EnableAudioLink", UnifiedControlKind.Toggle, keyword: "POI_AUDIOLINK")),
        ]),
    ];

    /// <summary>
    /// What must be read from the project's materials to show the catalogue: the colour
    /// properties, the numbers behind toggles, ranges, enums and HDR intensities, and the
    /// textures, each deduplicated.
    /// </summary>
    public static IReadOnlyList<string> QueryColors { get; } =
        [.. CollectQuery(UnifiedControlKind.Color).Concat(CollectQuery(UnifiedControlKind.HdrIntensity)).Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// An HDR intensity has no float of its own, so its component keys from HdrColorIntensity and
    /// its blend channel are read instead. For lilToon Strength that adds the keys for
    /// "_EmissionColor" plus "_EmissionBlend".
    /// </summary>
    public static IReadOnlyList<string> QueryFloats { get; } =
        [.. CollectQuery(UnifiedControlKind.Toggle)
                .Concat(CollectQuery(UnifiedControlKind.Range))
                .Concat(CollectQuery(UnifiedControlKind.Enum))
                .Concat(AllBindings().Where(b => b.Kind == UnifiedControlKind.HdrIntensity)
                                    .SelectMany(b => HdrColorIntensity.ComponentKeys(b.Property)
                                                        .Concat(b.Blend is { } blend ? [blend] : [])))
                .Distinct(StringComparer.Ordinal)];

    /// <summary>
    /// Textures keep the first-seen order, so "_MainTex", shared by both families, appears once.
    /// </summary>
    public static IReadOnlyList<string> QueryTextures { get; } = CollectQuery(UnifiedControlKind.Texture);

    /// <summary>
    /// The HDR intensity over <paramref name="family"/>'s Color control of
    /// <paramref name="colorProperty"/>, or null when the control has no HDR intensity there
    /// or the property is not that control's color on that family.
    /// </summary>
    public static FamilyBinding? HdrIntensityFor(ShaderFamily family, string colorProperty)
        => All.SelectMany(m => m.Controls)
              .Select(c => c.For(family))
              .FirstOrDefault(b => b is not null

                  && b.Kind == UnifiedControlKind.HdrIntensity

                  && string.Equals(b.Property, colorProperty, StringComparison.Ordinal));

    /// <summary>
    /// Every property the control owns on <paramref name="family"/>, in the order a reset must
    /// restore them: for an HDR intensity the colour behind it and its blend channel, for
    /// everything else the binding's own property.
    /// </summary>
    public static IReadOnlyList<string> OwnedProperties(ShaderFamily family, FamilyBinding binding)
    {
        // A null binding throws here rather than yielding an empty list.
        ArgumentNullException.ThrowIfNull(binding);

        // A Color binding looks up the HDR intensity over the same property, so resetting a colour
        // also resets the blend of the strength built on it. lilToon "_EmissionColor" gives
        // ["_EmissionColor", "_EmissionBlend"], while Poiyomi "_EmissionColor" has no HDR
        // intensity and gives ["_EmissionColor"].
        var hdr = binding.Kind == UnifiedControlKind.HdrIntensity ? binding
            : binding.Kind == UnifiedControlKind.Color ? HdrIntensityFor(family, binding.Property)
            : null;
        // Toggles, ranges, enums and textures reach here with no HDR intensity and so no blend.
        var blend = hdr?.Blend;

        // The binding's own property always comes first, then the blend.
        return blend is null
            ? [binding.Property]
            : [binding.Property, blend];
    }

    /// <summary>
    /// Whether a value written at <paramref name="source"/> of one family can be carried to
    /// <paramref name="target"/> of the other: the same kind, or two scalars.
    /// </summary>
    public static bool KindsTranslate(UnifiedControlKind source, UnifiedControlKind target)
        => source == target || (IsScalar(source) && IsScalar(target));

    /// <summary>
    /// Only Range and HdrIntensity count as scalars, so lilToon's HDR Strength carries to Poiyomi's
    /// Range strength. Toggle, Enum and RenderingMode carry only to the same kind, so lilToon's
    /// rendering mode never carries to Poiyomi's _Mode.
    /// </summary>
    private static bool IsScalar(UnifiedControlKind kind)
        => kind is UnifiedControlKind.Range or UnifiedControlKind.HdrIntensity;

    /// <summary>
    /// The keywords whose enable values <paramref name="floats"/> holds, deduplicated,
    /// or null when there are none.
    /// </summary>
    public static IReadOnlyList<string>? GateKeywords(IReadOnlyDictionary<string, double> floats)
    {
        // This stays null until a keyword matches, so callers get null rather than an empty list
        // when nothing is gated.
        List<string>? gated = null;

        // A property absent from floats is skipped, and only an exact match with the enable value
        // gates the keyword.
        foreach (var binding in AllBindings())
            if (binding.Keyword is { } keyword && floats.TryGetValue(binding.Property, out var value) && value == binding.EnableValue)
            {
                gated ??= [];
                // Two bindings may share a keyword, and it is listed once in first-seen order.
                if (!gated.Contains(keyword, StringComparer.Ordinal)) gated.Add(keyword);
            }

        return gated;
    }

    /// <summary>
    /// This flattens modules, then controls, then each control's bindings across both families.
    /// </summary>
    internal static IEnumerable<FamilyBinding> AllBindings()
        => All.SelectMany(m => m.Controls).SelectMany(c => c.Bindings.Values);

    /// <summary>
    /// Each property is kept once, at its first occurrence. A property bound by both families, such
    /// as "_Color", is queried a single time.
    /// </summary>
    private static List<string> CollectQuery(UnifiedControlKind kind)
    {
        var queried = new List<string>();

        foreach (var binding in AllBindings())
            if (binding.Kind == kind && !queried.Contains(binding.Property, StringComparer.Ordinal))
                queried.Add(binding.Property);
        return queried;
    }
}
