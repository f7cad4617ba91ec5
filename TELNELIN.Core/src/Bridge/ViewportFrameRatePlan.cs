namespace TELNELIN.Core.Bridge;

/// <summary>
/// What a viewport frame-rate setting means (Q3.8 / ROADMAP 16.3.7): the effective tick cap the
/// headless bridge renders at and the locked resolution-class height the bridge builds its
/// viewport straight at, so a cap change is NEVER a rebuild (the "30 fps is 720" rule — the
/// resolution class is a setting, not a consequence of the cap). Pure data, unit-testable.
/// </summary>
public readonly record struct ViewportFrameRatePlan(double MaxFps, int ResolutionClassHeight);

/// <summary>
/// The viewport performance settings (Q3.8 locked numbers). The bridge's session tick is a
/// fixed 60 Hz; a preference slower than 60 becomes the tick cap (30 → 30 fps), and 60 runs the
/// bridge uncapped at the smooth class. The resolution class is the viewport CLASS of the locked
/// app setting (sharp 720 / smooth 540) — changing it resizes the viewport (one frame hitch via
/// the bridge's existing SetViewportViewSize path), never the tick cap, which stays a separate knob.
/// </summary>
public static class ViewportFrameRatePolicy
{
    /// <summary>The bridge's session-loop tick rate (the "bridges real 60 Hz ticker" vocabulary).</summary>
    public const double BridgeMaxFps = 60;

    /// <summary>The sharper-playback resolution class (locked: viewport class 720).</summary>
    public const int SharpClassHeight = 720;

    /// <summary>The smoother-playback resolution class (locked: viewport class 540).</summary>
    public const int SmoothClassHeight = 540;

    /// <summary>
    /// Only the exact string "30" caps the rate; null, "60" and any other value fall to the 60 fps
    /// default at the smooth class.
    /// </summary>
    public static ViewportFrameRatePlan Resolve(string? preference) => preference switch
    {
        // 30 fps AND 720-p sharpness: the cap is a real limiter, so the class stays at the
        // sharper height and the two settings express genuinely different things.
        "30" => new ViewportFrameRatePlan(30, SharpClassHeight),
        // "60" and anything unrecognized: the smooth default, uncapped below the bridge's tick.
        _ => new ViewportFrameRatePlan(BridgeMaxFps, SmoothClassHeight),
    };
}
