/*
 * Identifies a material's shader family from its shader name and keeps, for the families it knows,
 * tables of colour properties and hue-shift properties. Classify picks the family. ColorsFor and
 * HueFor then return that family's tables. Query and HueQueryFloats flatten the same tables into
 * name lists for callers to read, and Query adds the UnifiedModules lists. GateKeywords maps float
 * values read back from a material to the shader keywords those values enable.
 */
namespace TELNELIN.Core.Customization;

public static class ShaderFamilies
{
    public const string MainTexture = "_MainTex";

    /// <summary>
    /// Role groups the properties. Within a role the entries keep their order, which Query also
    /// keeps when it lists names.
    /// </summary>
    private static readonly ColorProperty[] LilToonColors =
    [
        new("_Color", ColorRole.Main),
        new("_Color2nd", ColorRole.Main),
        new("_Color3rd", ColorRole.Main),
        new("_ShadowColor", ColorRole.Shade),
        new("_Shadow2ndColor", ColorRole.Shade),
        new("_Shadow3rdColor", ColorRole.Shade),
        new("_OutlineColor", ColorRole.Outline),
        new("_EmissionColor", ColorRole.Emission)
    ];

    private static readonly ColorProperty[] PoiyomiColors =
    [
        new("_Color", ColorRole.Main),
        new("_LineColor", ColorRole.Outline),
        new("_OutlineColor", ColorRole.Outline),
        new("_EmissionColor", ColorRole.Emission)
    ];

    /// <summary>
    /// The dot makes this hue a vector component (IsVector is true, ActionProperty is
    /// "_MainTexHSVG"), with a range of -0.5 to 0.5. The Poiyomi hue is a plain float over 0 to 1
    /// that only applies when both of its gate floats hold 1.
    /// </summary>
    public static readonly HueInfo LilToonHue = new("_MainTexHSVG.x", -0.5, 0.5);
    public static readonly HueInfo PoiyomiHue = new("_MainHueShift", 0, 1, MarkAnimated: true,
        Gates: [new HueGate("_MainHueShiftToggle"), new HueGate("_MainColorAdjustToggle", Keyword: "COLOR_GRADING_HDR")]);
    private static readonly HueInfo[] Hues = [LilToonHue, PoiyomiHue];

    public static readonly IReadOnlyList<string> VectorComponents = [".x", ".y", ".z", ".w"];

    public static ShaderFamily Classify(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName)) return ShaderFamily.Unknown;
        // Tests run in order and the first match wins, so a name containing both "poiyomi" and
        // "liltoon" is classed as LilToon.
        if (shaderName.Contains("liltoon", StringComparison.OrdinalIgnoreCase) ||
            shaderName.Contains("lilToon", StringComparison.Ordinal)) return ShaderFamily.LilToon;
        if (shaderName.Contains("poiyomi", StringComparison.OrdinalIgnoreCase)) return ShaderFamily.Poiyomi;
        // "UTS2" matches only as a prefix, while the other markers match anywhere in the name.
        if (shaderName.Contains("UnityChanToonShader", StringComparison.OrdinalIgnoreCase) ||
            shaderName.Contains("UCTS", StringComparison.OrdinalIgnoreCase) ||
            shaderName.StartsWith("UTS2", StringComparison.OrdinalIgnoreCase)) return ShaderFamily.Uts;
        if (shaderName.Contains("sunao", StringComparison.OrdinalIgnoreCase)) return ShaderFamily.Sunao;
        return ShaderFamily.Unknown;
    }

    /// <summary>
    /// Families without a table give an empty list here, but HueFor gives null for them.
    /// </summary>
    public static IReadOnlyList<ColorProperty> ColorsFor(ShaderFamily family) => family switch
    {
        ShaderFamily.LilToon => LilToonColors,
        ShaderFamily.Poiyomi => PoiyomiColors,
        _ => []
    };

    public static HueInfo? HueFor(ShaderFamily family) => family switch
    {
        ShaderFamily.LilToon => LilToonHue,
        ShaderFamily.Poiyomi => PoiyomiHue,
        _ => null
    };

    /// <summary>
    /// The query vocabulary: the colour names of the known families plus the unified module colours,
    /// the hue floats with their gate floats plus the unified module floats, and <c>_MainTex</c>
    /// plus the unified module textures.
    /// </summary>
    public static (IReadOnlyList<string> Colors, IReadOnlyList<string> Floats, IReadOnlyList<string> Textures) Query()
    {
        var colors = new List<string>();
        // Dedup keeps the first occurrence. The colours come out as the eight lilToon names
        // followed by "_LineColor", because Poiyomi's other three names are already present.
        foreach (var family in new[] { ShaderFamily.LilToon, ShaderFamily.Poiyomi })
            foreach (var c in ColorsFor(family))
                if (!colors.Contains(c.Name, StringComparer.Ordinal)) colors.Add(c.Name);
        foreach (var name in UnifiedModules.QueryColors)
            if (!colors.Contains(name, StringComparer.Ordinal)) colors.Add(name);

        // The hue names stay as stored, so "_MainTexHSVG.x" is not expanded here, unlike in
        // HueQueryFloats. Before the unified names are added this list is "_MainTexHSVG.x",
        // "_MainHueShift", "_MainHueShiftToggle", "_MainColorAdjustToggle".
        var floats = new List<string> { LilToonHue.Property, PoiyomiHue.Property };
        foreach (var hue in Hues)
            foreach (var gate in hue.Gates ?? [])
                if (!floats.Contains(gate.Property, StringComparer.Ordinal)) floats.Add(gate.Property);
        foreach (var name in UnifiedModules.QueryFloats)
            if (!floats.Contains(name, StringComparer.Ordinal)) floats.Add(name);

        var textures = new List<string> { MainTexture };
        foreach (var name in UnifiedModules.QueryTextures)
            if (!textures.Contains(name, StringComparer.Ordinal)) textures.Add(name);

        return (colors, floats, textures);
    }

    /// <summary>Every hue action float (vector actions expand to their <c>.x/.y/.z/.w</c>
    /// components).</summary>
    public static IReadOnlyList<string> HueQueryFloats()
    {
        var list = new List<string>();
        foreach (var hue in Hues)
            if (hue.IsVector)
                list.AddRange(VectorComponents.Select(c => hue.ActionProperty + c));
            else
                list.Add(hue.Property);
        return list;
    }

    /// <summary>
    /// The gate keywords that [floats] enable (distinct, declaration order); null when none.
    /// </summary>
    public static IReadOnlyList<string>? GateKeywords(IReadOnlyDictionary<string, double> floats)
    {
        List<string>? keywords = null;
        foreach (var hue in Hues)
            foreach (var gate in hue.Gates ?? [])
                if (gate.Keyword is { } keyword
                    && floats.TryGetValue(gate.Property, out var value) && value == gate.Value)
                {
                    // The list is allocated lazily so that no match returns null rather than an
                    // empty list.
                    keywords ??= [];
                    if (!keywords.Contains(keyword, StringComparer.Ordinal)) keywords.Add(keyword);
                }
        return keywords;
    }

    /// <summary>
    /// One hue-enabling toggle: a float that must hold <see cref="Value"/>, optionally tied to a shader keyword.
    /// </summary>
    public sealed record HueGate(string Property, double Value = 1, string? Keyword = null);

    public sealed record HueInfo(
        string Property,
        double From,
        double To,
        bool MarkAnimated = false,
        IReadOnlyList<HueGate>? Gates = null)
    {
        public bool IsVector => Property.Contains('.');
        /// <summary>
        /// Everything from the first dot onward is dropped, so "_MainTexHSVG.x" becomes
        /// "_MainTexHSVG".
        /// </summary>
        public string ActionProperty => IsVector ? Property[..Property.IndexOf('.')] : Property;
    }

    public sealed record ColorProperty(string Name, ColorRole Role);
}

/// <summary>
/// Family and Version are plain strings here, not a ShaderFamily value.
/// </summary>
public sealed record ShaderCatalog(string Family, string Version, IReadOnlyList<ShaderCatalogSection> Sections);
