namespace TELNELIN.Core.Import;

/// <summary>
/// The lilToon shader a material needs for these properties, as a shader asset guid.
/// </summary>
public sealed record LilToonShader(string AssetGuid, string Name);

/// <summary>
/// The guids identify shader assets, so a material written with one of them resolves to that shader
/// file.
/// </summary>
public static class LilToonShaders
{
    /// <summary>
    /// The only variant whose Name is public; all the others sit under Hidden/ and are reached
    /// through these guids.
    /// </summary>
    public static readonly LilToonShader Opaque = new("df12117ecd77c31469c224178886498e", "lilToon");
    public static readonly LilToonShader OpaqueOutline = new("efa77a80ca0344749b4f19fdd5891cbe", "Hidden/lilToonOutline");
    public static readonly LilToonShader Cutout = new("85d6126cae43b6847aff4b13f4adb8ec", "Hidden/lilToonCutout");
    public static readonly LilToonShader CutoutOutline = new("3b4aa19949601f046a20ca8bdaee929f", "Hidden/lilToonCutoutOutline");
    public static readonly LilToonShader Transparent = new("165365ab7100a044ca85fc8c33548a62", "Hidden/lilToonTransparent");
    public static readonly LilToonShader TransparentOutline = new("3c79b10c7e0b2784aaa4c2f8dd17d55e", "Hidden/lilToonTransparentOutline");

    /// <summary>Every variant this importer can produce, exactly once.</summary>
    public static IReadOnlyList<LilToonShader> All { get; } =
        [Opaque, OpaqueOutline, Cutout, CutoutOutline, Transparent, TransparentOutline];

    /// <summary>Transparency wins over cutout; outline picks the outline variant of either.</summary>
    public static LilToonShader For(bool cutout, bool transparent, bool outline) => (transparent, cutout, outline) switch
    {
        (true, _, true) => TransparentOutline,
        (true, _, false) => Transparent,
        (false, true, true) => CutoutOutline,
        (false, true, false) => Cutout,
        (false, false, true) => OpaqueOutline,
        (false, false, false) => Opaque,
    };
}
