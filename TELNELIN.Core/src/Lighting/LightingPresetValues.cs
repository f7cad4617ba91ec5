using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Lighting;

/// <summary>
/// The one home for the lighting preset's own clamps and copy rules, so the
/// ranges and the copy set exist exactly once. The domain type stays a plain
/// recipe and this static helper owns the ranges.
/// </summary>
public static class LightingPresetValues
{
    public const double MinYaw = -180, MaxYaw = 180;
    public const double MinPitch = -90, MaxPitch = 90;
    /// <summary>
    /// The lights' intensity upper end.
    /// </summary>
    public const double MaxLightIntensity = 8;
    public const double MaxBloomIntensity = 20;
    public const double MaxBloomThreshold = 10;
    public const double MinSaturation = -100, MaxSaturation = 100;

    /// <summary>
    /// Brings every value of the preset into its range; unknown enum values,
    /// non-finite numbers and unparsable colors fall back to the defaults.
    /// </summary>
    public static void Coerce(LightingPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);
        // A fresh preset supplies the fallback for every value that is non-finite or can't be
        // parsed.
        var defaults = new LightingPreset();

        // Unknown enum values fold back to the first choice.
        if (!Enum.IsDefined(preset.World)) preset.World = LightingWorld.None;
        if (!Enum.IsDefined(preset.Tone)) preset.Tone = LightingTone.Neutral;

        // The background is canonicalized here so the stored form matches what other code compares
        // against.
        preset.Background = StudioBackgrounds.Canonicalize(preset.Background);
        // Yaw wraps rather than clamps, because the lamp circles the model. The finite check must
        // come first, since % on NaN or infinity gives NaN.
        preset.KeyYaw = WrapYaw(Finite(preset.KeyYaw, defaults.KeyYaw));
        preset.KeyPitch = Clamp(preset.KeyPitch, MinPitch, MaxPitch, defaults.KeyPitch);
        preset.KeyColor = Color(preset.KeyColor, defaults.KeyColor);
        preset.KeyIntensity = Clamp(preset.KeyIntensity, 0, MaxLightIntensity, defaults.KeyIntensity);

        preset.AmbientSky = Color(preset.AmbientSky, defaults.AmbientSky);
        preset.AmbientEquator = Color(preset.AmbientEquator, defaults.AmbientEquator);
        preset.AmbientGround = Color(preset.AmbientGround, defaults.AmbientGround);
        preset.AmbientIntensity = Clamp(preset.AmbientIntensity, 0, MaxLightIntensity, defaults.AmbientIntensity);
        preset.WorldLightsIntensity = Clamp(preset.WorldLightsIntensity, 0, MaxLightIntensity,
            defaults.WorldLightsIntensity);

        preset.BloomIntensity = Clamp(preset.BloomIntensity, 0, MaxBloomIntensity, defaults.BloomIntensity);
        preset.BloomThreshold = Clamp(preset.BloomThreshold, 0, MaxBloomThreshold, defaults.BloomThreshold);
        preset.Saturation = Clamp(preset.Saturation, MinSaturation, MaxSaturation, defaults.Saturation);
    }

    /// <summary>The full-look copy between two presets, identity kept.</summary>
    public static void CopyLook(LightingPreset from, LightingPreset to)
    {
        ArgumentNullException.ThrowIfNull(from);
        ArgumentNullException.ThrowIfNull(to);

        to.SceneLighting = from.SceneLighting;
        to.World = from.World;
        to.Baked = from.Baked;
        to.Background = from.Background;
        to.KeyYaw = from.KeyYaw;
        to.KeyPitch = from.KeyPitch;
        to.KeyColor = from.KeyColor;
        to.KeyIntensity = from.KeyIntensity;
        to.KeyShadows = from.KeyShadows;
        to.AmbientSky = from.AmbientSky;
        to.AmbientEquator = from.AmbientEquator;
        to.AmbientGround = from.AmbientGround;
        to.AmbientIntensity = from.AmbientIntensity;
        to.WorldLightsIntensity = from.WorldLightsIntensity;

        to.PostFxEnabled = from.PostFxEnabled;
        to.BloomIntensity = from.BloomIntensity;
        to.BloomThreshold = from.BloomThreshold;
        to.Tone = from.Tone;
        to.Saturation = from.Saturation;
    }

    /// <summary>New instance, same id / format / name / timestamps, with the full look copied.</summary>
    public static LightingPreset Clone(LightingPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);

        // Identity and timestamps are copied too, so the clone stands for the same preset and only
        // the look is shared through CopyLook.
        var clone = new LightingPreset
        {
            Id = preset.Id,
            Format = preset.Format,
            Name = preset.Name,
            CreatedAt = preset.CreatedAt,
            UpdatedAt = preset.UpdatedAt,
        };
        CopyLook(preset, clone);
        return clone;
    }

    /// <summary>
    /// Every look field except identity/name compared.
    /// </summary>
    public static bool SameLook(LightingPreset a, LightingPreset b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        // Colors and the background compare case-insensitively, so "#ABCDEF" and "#abcdef" count
        // as the same look. double.Equals treats two NaNs as equal, unlike ==.
        return a.SceneLighting == b.SceneLighting && a.World == b.World && a.Baked == b.Baked
            && string.Equals(a.Background, b.Background, StringComparison.OrdinalIgnoreCase)
            && a.KeyYaw.Equals(b.KeyYaw) && a.KeyPitch.Equals(b.KeyPitch)
            && string.Equals(a.KeyColor, b.KeyColor, StringComparison.OrdinalIgnoreCase)
            && a.KeyIntensity.Equals(b.KeyIntensity) && a.KeyShadows == b.KeyShadows
            && string.Equals(a.AmbientSky, b.AmbientSky, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.AmbientEquator, b.AmbientEquator, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.AmbientGround, b.AmbientGround, StringComparison.OrdinalIgnoreCase)
            && a.AmbientIntensity.Equals(b.AmbientIntensity)
            && a.WorldLightsIntensity.Equals(b.WorldLightsIntensity)
            && a.PostFxEnabled == b.PostFxEnabled && a.BloomIntensity.Equals(b.BloomIntensity)
            && a.BloomThreshold.Equals(b.BloomThreshold) && a.Tone == b.Tone
            && a.Saturation.Equals(b.Saturation);
    }

    /// <summary>
    /// The sky→ground midpoint color. If either color can't be parsed, the
    /// default preset's equator is returned instead.
    /// </summary>
    public static string MidpointEquator(string sky, string ground)
    {
        // This rounds half up: Mid(10, 13) = (10 + 13 + 1) / 2 = 12. The sum is computed as an
        // int, so 255 + 255 does not overflow a byte.
        static byte Mid(byte a, byte b) => (byte)((a + b + 1) / 2);

        return StudioBackgrounds.TryParseLiteral(sky, out var sr, out var sg, out var sb)
            && StudioBackgrounds.TryParseLiteral(ground, out var gr, out var gg, out var gb)
            ? StudioBackgrounds.ToLiteral(Mid(sr, gr), Mid(sg, gg), Mid(sb, gb))
            : new LightingPreset().AmbientEquator;
    }

    /// <summary>Wrap into [-180, 180) — the key lamp loops past either end.</summary>
    public static double WrapYaw(double yaw)
    {
        // For example, 190 → 370 % 360 = 10 → -170, and 180 → 0 → -180, so +180 never comes back
        // out.
        var wrapped = (yaw + MaxYaw) % 360;
        // C# % keeps the sign of the dividend: -190 gives -10 % 360 = -10, then 350, then 170.
        if (wrapped < 0) wrapped += 360;
        return wrapped - MaxYaw;
    }

    // A non-finite value falls back to the declared default.
    private static double Finite(double value, double fallback) =>
        double.IsFinite(value) ? value : fallback;

    /// <summary>
    /// Math.Clamp passes NaN through, so the finite check is what stops it. An infinity also takes
    /// the fallback rather than the nearer bound.
    /// </summary>
    private static double Clamp(double value, double min, double max, double fallback) =>
        double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;

    // Same fallback rule for an unparsable color: the declared default, canonical.
    private static string Color(string value, string fallback) =>
        StudioBackgrounds.TryParseLiteral(value, out var r, out var g, out var b)
            ? StudioBackgrounds.ToLiteral(r, g, b)
            : fallback;
}
