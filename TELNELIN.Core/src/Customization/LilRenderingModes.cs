/*
 * Maps lilToon shader names to a rendering mode and back, and builds the blend and depth float
 * values that go with a mode. Parse splits a name into an optional Lite or Tessellation axis, a
 * mode token and an optional Outline suffix. Compose puts those three parts back together. Swap
 * uses both to keep the axis and outline of the current shader while replacing its mode. Any name
 * Parse does not recognise makes both public methods return null.
 */
using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>The shader to switch to and the float values that go with it.</summary>
public sealed record LilRenderingModeSwap(string Shader, IReadOnlyDictionary<string, double> Floats);

/// <summary>
/// Reads and rewrites the rendering mode encoded in a lilToon shader name.
/// </summary>
public static class LilToonRenderingModes
{
    public const string SentinelProperty = "__lilRenderingMode";

    private const string HiddenPrefix = "Hidden/lilToon";
    private const double BlendZero = 0;
    private const double BlendOne = 1;
    private const double BlendSrcAlpha = 5;
    private const double BlendOneMinusSrcAlpha = 10;

    /// <summary>
    /// Null for any name Parse rejects, so a null result means the shader is not one of the
    /// recognised lilToon variants.
    /// </summary>
    public static LilRenderingMode? ModeOf(string shaderName) => Parse(shaderName)?.Mode;

    public static LilRenderingModeSwap? Swap(string shaderName, LilRenderingMode target)
    {
        // Example: Swap("Hidden/lilToonCutoutOutline", Transparent) keeps the Outline suffix and
        // gives "Hidden/lilToonTransparentOutline", with the outline floats included.
        if (Parse(shaderName) is not { } parsed)
            return null;
        return new LilRenderingModeSwap(
            Compose(parsed.Axis, target, parsed.Outline),
            ModeFloats(target, parsed.Outline));
    }

    private static (string Axis, LilRenderingMode Mode, bool Outline)? Parse(string shaderName)
    {
        if (string.IsNullOrEmpty(shaderName))
            return null;
        // The plain public name has no axis, no token and no outline, so it stands for the Opaque
        // mode.
        if (shaderName == "lilToon")
            return (string.Empty, LilRenderingMode.Opaque, false);
        if (!shaderName.StartsWith(HiddenPrefix, StringComparison.Ordinal))
            return null;

        string rest = shaderName.Substring(HiddenPrefix.Length);
        string axis = string.Empty;
        // At most one axis is stripped, so "Hidden/lilToonLiteCutout" leaves axis "Lite" and rest
        // "Cutout".
        foreach (string candidate in new[] { "Lite", "Tessellation" })
        {
            if (rest.StartsWith(candidate, StringComparison.Ordinal))
            {
                axis = candidate;
                rest = rest.Substring(candidate.Length);
                break;
            }
        }

        // Each mode accepts the rest only when the text after its token is empty or exactly
        // "Outline". Opaque's token is empty, so "Hidden/lilToonOutline" parses as Opaque with
        // outline. Any other leftover text makes the whole name unrecognised.
        foreach (LilRenderingMode mode in new[]
                 {
                     LilRenderingMode.OnePassTransparent,
                     LilRenderingMode.TwoPassTransparent,
                     LilRenderingMode.Transparent,
                     LilRenderingMode.Cutout,
                     LilRenderingMode.Opaque
                 })
        {
            string token = ModeTokens[(int)mode];
            if (!rest.StartsWith(token, StringComparison.Ordinal))
                continue;
            string tail = rest.Substring(token.Length);
            if (tail.Length == 0)
                return (axis, mode, false);
            if (tail == "Outline")
                return (axis, mode, true);
        }
        return null;
    }

    private static string Compose(string axis, LilRenderingMode mode, bool outline)
    {
        // Only this combination maps back to the public "lilToon" name, mirroring the special case
        // in Parse. An Opaque shader with an axis or outline keeps the Hidden prefix with an empty
        // token.
        if (axis.Length == 0 && !outline && mode == LilRenderingMode.Opaque)
            return "lilToon";
        return HiddenPrefix + axis + ModeTokens[(int)mode] + (outline ? "Outline" : string.Empty);
    }

    private static Dictionary<string, double> ModeFloats(LilRenderingMode mode, bool outline)
    {
        bool transparent = mode is LilRenderingMode.Transparent
            or LilRenderingMode.OnePassTransparent
            or LilRenderingMode.TwoPassTransparent;
        var floats = new Dictionary<string, double>(StringComparer.Ordinal)
        {
            ["_SrcBlend"] = BlendOne,
            ["_DstBlend"] = transparent ? BlendOneMinusSrcAlpha : BlendZero,
            ["_AlphaToMask"] = mode == LilRenderingMode.Cutout ? 1 : 0,
            ["_ZWrite"] = 1
        };
        // _ZTest is written for every mode except TwoPassTransparent, so that mode's dictionary
        // has one key fewer.
        if (mode != LilRenderingMode.TwoPassTransparent)
            floats["_ZTest"] = 4;
        // Outline keys are added only for outlined shaders. Transparent outlines use BlendSrcAlpha
        // as source and BlendOneMinusSrcAlpha as destination, while the main pass always uses
        // BlendOne as source.
        if (outline)
        {
            floats["_OutlineSrcBlend"] = transparent ? BlendSrcAlpha : BlendOne;
            floats["_OutlineDstBlend"] = transparent ? BlendOneMinusSrcAlpha : BlendZero;
            floats["_OutlineAlphaToMask"] = mode == LilRenderingMode.Cutout ? 1 : 0;
        }
        return floats;
    }

    /// <summary>
    /// Parse and Compose index this array by (int)mode, so entry i must be the token of the mode
    /// whose value is i.
    /// </summary>
    private static readonly string[] ModeTokens =
        ["", "Cutout", "Transparent", "OnePassTransparent", "TwoPassTransparent"];

    /// <summary>
    /// Lists every key ModeFloats can produce, eight in all, including the _ZTest and outline keys
    /// that a given swap may omit.
    /// </summary>
    public static IReadOnlyList<string> SwapProperties { get; } =
    [
        "_SrcBlend",
        "_DstBlend",
        "_AlphaToMask",
        "_ZWrite",
        "_ZTest",
        "_OutlineSrcBlend",
        "_OutlineDstBlend",
        "_OutlineAlphaToMask"
    ];
}
