using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Lighting;

/// <summary>
/// Maps a lighting preset to the viewport's lighting payload. Stateless and pure.
/// </summary>
public static class LightingPresetMapper
{
    /// <summary>
    /// Scene lighting returns the scene payload with the scene glow; any other
    /// preset is coerced on a copy and sent as a custom look.
    /// </summary>
    public static BridgeViewportLighting ToBridge(LightingPreset preset, bool postFxQuickOff)
    {
        ArgumentNullException.ThrowIfNull(preset);

        // Scene lighting ignores every other value in the preset; only the quick-off switch still
        // changes the payload.
        if (preset.SceneLighting)
            return BridgeViewportLighting.Scene with
            {
                PostFx = SceneGlow with { Enabled = !postFxQuickOff },
            };

        // Coerce defensively: pure service, no clamping contract from
        // the domain type or the caller.
        var p = LightingPresetValues.Clone(preset);
        // Coerce runs on the clone, so the caller's preset is never changed by mapping.
        LightingPresetValues.Coerce(p);

        // Baked is null rather than false when not baked, so a non-baked look sends no
        // value for it.
        return new BridgeViewportLighting(
            Mode: "custom",
            World: WorldWord(p.World),
            KeyLight: new BridgeKeyLight(p.KeyYaw, p.KeyPitch, p.KeyColor, p.KeyIntensity, p.KeyShadows),
            Ambient: new BridgeAmbientLight(p.AmbientSky, p.AmbientEquator, p.AmbientGround, p.AmbientIntensity),
            WorldLightsIntensity: p.WorldLightsIntensity,
            PostFx: new BridgePostFx(
                Enabled: p.PostFxEnabled && !postFxQuickOff,
                BloomIntensity: p.BloomIntensity,
                BloomThreshold: p.BloomThreshold,
                Tonemapper: p.Tone == LightingTone.Aces ? "aces" : "neutral",
                Saturation: p.Saturation),
            Baked: IsBaked(p) ? true : null);
    }

    /// <summary>
    /// True for scene lighting or when no world is placed.
    /// </summary>
    public static bool UsesBackground(LightingPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);
        // Scene lighting counts as using the background whatever World holds.
        return preset.SceneLighting || preset.World == LightingWorld.None;
    }

    /// <summary>
    /// The baked look itself: not the flag alone but "a world placed with its
    /// light on" — outside scene lighting, with a world placed, and the flag set.
    /// </summary>
    public static bool IsBaked(LightingPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);
        // A preset with Baked set but World None, or with scene lighting on, is not baked.
        return preset.Baked && !preset.SceneLighting && preset.World != LightingWorld.None;
    }

    /// <summary>
    /// Coerce has already folded unknown worlds to None, so the fallback arm sends "none" for them.
    /// </summary>
    private static string WorldWord(LightingWorld world) => world switch
    {
        LightingWorld.Chill => "chill",
        LightingWorld.Club => "club",
        LightingWorld.Outdoor => "outdoor",
        _ => "none",
    };

    /// <summary>
    /// The post chain sent with scene lighting.
    /// </summary>
    public static BridgePostFx SceneGlow { get; } = new(
        Enabled: true, BloomIntensity: 0.5,
        BloomThreshold: 1, Tonemapper: "none", Saturation: 0);

}
