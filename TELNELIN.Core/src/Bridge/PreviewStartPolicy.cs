namespace TELNELIN.Core.Bridge;

/// <summary>The verdicts a failed preview start can end with.</summary>
public static class PreviewStartVerdict
{
    public const string EditorDead = "editorDead";
    public const string Stalled = "stalled";
    public const string BudgetSpent = "budgetSpent";
    public const string CallFailed = "callFailed";

    /// <summary>
    /// Ordinal comparison: verdicts must match the wire strings exactly, including case.
    /// </summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(
        [EditorDead, Stalled, BudgetSpent, CallFailed],
        StringComparer.Ordinal);
}

/// <summary>The single next move <see cref="PreviewStartPolicy.Decide"/> makes for an unready editor.</summary>
public readonly record struct PreviewStartDecision(PreviewStartStep Step, string? Verdict = null);

/// <summary>
/// Pure decisions for starting the editor preview: readiness from hello, whether a status is a
/// fresh placeholder, stream alignment and lighting comparison. Stateless; the caller owns the
/// wait loop and reporting.
/// </summary>
public static class PreviewStartPolicy
{
    /// <summary>
    /// Interval between hello polls while waiting for the editor.
    /// </summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Shared by the fps, lighting and yaw comparisons: values differing by at most 0.001 count as
    /// equal.
    /// </summary>
    private const double Tolerance = 0.001;

    /// <summary>
    /// Readiness judged from hello. Editor dead → fail; main thread stalled past the budget → fail;
    /// waited past the budget → fail; no hello or a busy editor (compiling/updating) → wait; a main
    /// thread that ticked within <paramref name="tickingBelow"/> → reissue; otherwise wait.
    /// </summary>
    public static PreviewStartDecision Decide(
        bool editorAlive,
        BridgeHello? hello,
        TimeSpan waited,
        TimeSpan stallBudget,
        TimeSpan tickingBelow)
    {
        if (!editorAlive)
        {
            return new PreviewStartDecision(PreviewStartStep.Fail, PreviewStartVerdict.EditorDead);
        }

        // Checked before the waited budget, so an editor whose main thread has stopped reports
        // Stalled rather than BudgetSpent. A stall exactly at the budget already fails.
        if (hello is not null && hello.MsSinceMainTick >= stallBudget.TotalMilliseconds)
        {
            return new PreviewStartDecision(PreviewStartStep.Fail, PreviewStartVerdict.Stalled);
        }

        if (waited >= stallBudget)
        {
            return new PreviewStartDecision(PreviewStartStep.Fail, PreviewStartVerdict.BudgetSpent);
        }

        // A missing hello counts as busy, so before the budget runs out an unresponsive editor
        // gets more waiting, not a reissue.
        bool busy = hello is null || hello.EditorState is "compiling" or "updating";
        if (busy)
        {
            return new PreviewStartDecision(PreviewStartStep.Wait);
        }

        // Written with a negated "<" so that a NaN tick age, where every comparison is false,
        // waits instead of reissuing.
        if (!(hello!.MsSinceMainTick < tickingBelow.TotalMilliseconds))
        {
            return new PreviewStartDecision(PreviewStartStep.Wait);
        }

        return new PreviewStartDecision(PreviewStartStep.Reissue);
    }

    /// <summary>
    /// True when the status is a preview placeholder: no frames published and not flagged as the
    /// first frame.
    /// </summary>
    public static bool LooksFresh(BridgeViewportStatus status)
    {
        // Any published frame means the editor has a stream of its own, whatever FirstFrame says.
        // With zero frames, a null FirstFrame also counts as fresh.
        ArgumentNullException.ThrowIfNull(status);
        if (status.PublishedFrames == 0)
        {
            return status.FirstFrame is not true;
        }

        return false;
    }

    /// <summary>
    /// True while the editor reports the first frame as still pending (the <c>firstFrame</c> wire
    /// flag explicitly false).
    /// </summary>
    public static bool AwaitsFirstFrame(BridgeViewportStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // A null FirstFrame (flag absent) is not treated as pending, only an explicit false.
        return status.FirstFrame == false;
    }

    /// <summary>
    /// Which parts of the configured preview stream must be reapplied to match the editor's report.
    /// A fresh placeholder needs nothing unless <paramref name="mayBeAdopted"/>; otherwise the
    /// background is always reapplied, settings when size or fps differ (fps within ±0.001), and
    /// lighting when <see cref="LightingMatches"/> fails.
    /// </summary>
    public static PreviewStreamAlignment Align(
        BridgeViewportStatus status, int width, int height, double maxFps,
        BridgeViewportLighting lighting, bool mayBeAdopted)
    {
        ArgumentNullException.ThrowIfNull(status);
        ArgumentNullException.ThrowIfNull(lighting);

        // mayBeAdopted forces full alignment even for a placeholder, because a stream the caller
        // takes over must carry the caller's settings.
        if (!mayBeAdopted && LooksFresh(status))
        {
            return PreviewStreamAlignment.None;
        }

        // The background is reapplied on every non-fresh alignment, because nothing in the status
        // reports it.
        var alignment = PreviewStreamAlignment.Background;
        if (status.Width != width || status.Height != height
            || Math.Abs(status.TargetFps - maxFps) > Tolerance)
        {
            alignment |= PreviewStreamAlignment.Settings;
        }

        if (!LightingMatches(lighting, status.Lighting))
        {
            alignment |= PreviewStreamAlignment.Lighting;
        }

        return alignment;
    }

    /// <summary>
    /// Compares the requested preview lighting with the editor's <paramref name="echo"/>: numbers
    /// within ±0.001, colours and tonemapper case-insensitively, mode and world exactly. Scene mode
    /// compares only post-fx.
    /// </summary>
    public static bool LightingMatches(BridgeViewportLighting requested, BridgeViewportLighting? echo)
    {
        ArgumentNullException.ThrowIfNull(requested);
        // Mode is compared ordinally and case-sensitively before anything else; a different mode
        // never matches.
        if (echo is null || !string.Equals(requested.Mode, echo.Mode, StringComparison.Ordinal))
        {
            return false;
        }

        if (requested.Mode == BridgeViewportLighting.Scene.Mode)
        {
            // Editor's scene view: only post-fx is caller-controlled.
            return PostFxMatches(requested.PostFx, echo.PostFx);
        }

        // A null world counts as "none", and a null Baked counts as false, so null and explicit
        // defaults compare equal.
        if (!string.Equals(requested.World ?? "none", echo.World ?? "none", StringComparison.Ordinal)
            || (requested.Baked == true) != (echo.Baked == true))
        {
            return false;
        }

        if (requested.Baked == true)
        {
            // Baked preview: the bake owns key and ambient light, so only the world-lights
            // multiplier and post-fx compare.
            return requested.WorldLightsIntensity is double baked
                && echo.WorldLightsIntensity is double echoedBaked
                && Near(baked, echoedBaked)
                && PostFxMatches(requested.PostFx, echo.PostFx);
        }

        // Non-baked lighting requires both sides to carry a key light, an ambient light, post-fx
        // and a world-lights intensity; a missing part on either side is a mismatch.
        return KeyMatches(requested.KeyLight, echo.KeyLight)
            && AmbientMatches(requested.Ambient, echo.Ambient)
            && requested.WorldLightsIntensity is double intensity
            && echo.WorldLightsIntensity is double echoed
            && Near(intensity, echoed)
            && PostFxMatches(requested.PostFx, echo.PostFx);
    }

    /// <summary>
    /// Yaw compares as the difference wrapped onto [-180, 180).
    /// </summary>
    private static bool KeyMatches(BridgeKeyLight? requested, BridgeKeyLight? echo) =>
        requested is not null
        && echo is not null
        && Near(WrapDegrees(requested.Yaw - echo.Yaw), 0)
        && Near(requested.Pitch, echo.Pitch)
        && SameColor(requested.Color, echo.Color)
        && Near(requested.Intensity, echo.Intensity)
        && requested.Shadows == echo.Shadows;

    /// <summary>
    /// All three ambient colours and the intensity must match; colours compare case-insensitively
    /// as strings, so "#FFF" and "#ffffff" still differ.
    /// </summary>
    private static bool AmbientMatches(BridgeAmbientLight? requested, BridgeAmbientLight? echo) =>
        requested is not null
        && echo is not null
        && SameColor(requested.Sky, echo.Sky)
        && SameColor(requested.Equator, echo.Equator)
        && SameColor(requested.Ground, echo.Ground)
        && Near(requested.Intensity, echo.Intensity);

    /// <summary>
    /// A null post-fx on either side never matches, even when both are null.
    /// </summary>
    private static bool PostFxMatches(BridgePostFx? requested, BridgePostFx? echo) =>
        requested is not null
        && echo is not null
        && requested.Enabled == echo.Enabled
        && Near(requested.BloomIntensity, echo.BloomIntensity)
        && Near(requested.BloomThreshold, echo.BloomThreshold)
        && string.Equals(requested.Tonemapper, echo.Tonemapper, StringComparison.OrdinalIgnoreCase)
        && Near(requested.Saturation, echo.Saturation);

    private static bool SameColor(string a, string b) =>
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static bool Near(double a, double b) => Math.Abs(a - b) <= Tolerance;

    /// <summary>
    /// Adds 360 again before the second modulo because C# % keeps the sign of the dividend. For
    /// example, 359 − 1 = 358 wraps to −2, which is not near 0, while 360.0005 − 0 wraps to 0.0005,
    /// which matches.
    /// </summary>
    private static double WrapDegrees(double degrees) => ((degrees + 180) % 360 + 360) % 360 - 180;

    /// <summary>
    /// True for the error codes a steered start waits out instead of failing on.
    /// </summary>
    public static bool IsTransient(BridgeErrorCode code) => code is BridgeErrorCode.ConnectionLost
        or BridgeErrorCode.DeserializationFailed
        or BridgeErrorCode.OversizedMessage
        or BridgeErrorCode.FrameSuperseded
        or BridgeErrorCode.ReadbackPending;
}
