namespace TELNELIN.Detection.Sentinels;

using System.Text.RegularExpressions;

/// <summary>
/// Lexical cues for avatar asset, package and folder names.
/// </summary>
public static partial class AvatarSentinels
{
    /// <summary>
    /// Blink / wink / mouth shape names, including viseme suffixes (v_aa, v_oh, ...)
    /// and Japanese vowel shapes such as あ, 口い, .う2.
    /// </summary>
    [GeneratedRegex("blink|wink|mouth|まばたき|瞬き|目閉じ|ウィンク|(^|[._])v[._](sil|pp|ff|th|dd|kk|ch|ss|nn|rr|aa|e|ih|oh|ou)$|(^|[._ ]|口)[あいうえお][0-9０-９]*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex VisemeNameRegex();

    /// <summary>
    /// Well-known avatar shader and tooling package names (liltoon, poiyomi, UTS, sunao,
    /// Modular Avatar, VRCFury, installers, VPM).
    /// </summary>
    [GeneratedRegex("liltoon|poiyomi|unitychan|uts2?|sunao|modular.?avatar|vrcfury|installer|^vpm",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex AvatarToolNameRegex();

    /// <summary>
    /// Material / texture terms, including the standalone abbreviations "mat" and "tex".
    /// </summary>
    [GeneratedRegex(@"material|texture|matcap|マテリアル|テクスチャ|(?:^|[\s_\.\-])(?:mat|tex)(?:[\s_\.\-]|$)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex MaterialTextureRegex();

    /// <summary>
    /// Generated locked-shader output folders.
    /// </summary>
    [GeneratedRegex(@"OptimizedShaders|_LockedShaderCache|/Locked",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex LockedShaderCacheRegex();
}
