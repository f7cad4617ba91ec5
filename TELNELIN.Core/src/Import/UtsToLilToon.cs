/*
 * Turns a parsed UTS2 material's float, colour and texture tables into a lilToon material rewrite.
 * Convert chooses the lilToon shader from the variant's cutout, transparent and outline flags,
 * then goes section by section: blend state, main colour and alpha mask, two shade layers,
 * specular, MatCap and angel ring, rim light, emission, outline, stencil and light direction. Each
 * section reads source values through the private Target and writes lilToon properties into its
 * three dictionaries, which become the rewrite. Target's Set overloads skip absent values, so a
 * missing source property leaves its lilToon property out rather than writing a default.
 * Outline-object variants yield no rewrite.
 */
using TELNELIN.Core.Customization;

namespace TELNELIN.Core.Import;

/// <summary>
/// Converts one UTS2 material and its variant into a lilToon material rewrite.
/// </summary>
public static class UtsToLilToon {
    public const int MappingVersion = 1;

    // Unity CompareFunction values written into the lilToon stencil comparison.
    private const float CompareAlways = 8f;
    private const float CompareNotEqual = 6f;

    // Unity StencilOp values (Keep/Replace) written into the lilToon stencil pass and fail ops.
    private const float StencilKeep = 0f;
    private const float StencilReplace = 2f;

    /// <summary>
    /// Opaque fallbacks for absent source colours, and the endpoints of the fades done with Lerp.
    /// </summary>
    private static readonly MaterialColor White = new(1f, 1f, 1f, 1f);
    private static readonly MaterialColor Black = new(0f, 0f, 0f, 1f);

    /// <summary>
    /// Throws on a null source or variant and returns null for outline-object variants. Otherwise
    /// it builds a fresh Target, so the rewrite holds only the keys written below.
    /// </summary>
    public static MaterialRewrite? Convert(UnityMaterialText source, UtsVariant variant) {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(variant);
        if (variant.OutlineObject) return null;

        var target = new Target(source);
        // Transparency takes precedence: a variant flagged both cutout and transparent is handled
        // as transparent only, so the shader choice and _AlphaToMask treat it as non-cutout.
        var cutout = variant.Cutout && !variant.Transparent;
        var transparent = variant.Transparent;
        var outline = variant.Outline;

        LilToonShader shader = LilToonShaders.For(cutout, transparent, outline);

        BlendState(target, transparent, cutout);

        // Main
        var mainTexture = target.Tex("_MainTex");
        // A missing _BaseColor becomes white, and its alpha is forced to 1. The shade colours
        // below are divided by this value.
        var color = target.ColorNA("_BaseColor") ?? White;
        target.Set("_MainTex", mainTexture);
        target.Colors["_Color"] = color;
        target.Set("_Cull", target.F("_CullMode"));

        if (cutout || transparent) {
            MaterialTextureSlot? alphaMask = null;
            // When the base map's alpha already acts as the clipping mask, no separate mask
            // texture is taken, so _AlphaMask and _AlphaMaskMode stay unset.
            if (!target.Toggle("_IsBaseMapAlphaAsClippingMask"))
                alphaMask = target.Tex("_ClippingMask");

            // Inverse clipping flips the mask scale and shifts the value by one, e.g. a
            // transparency tweak of 0.2 gives value 1.2. The plain branch copies the tweak only if
            // it exists.
            if (target.Toggle("_Inverse_Clipping")) {
                target.Floats["_AlphaMaskScale"] = -1f;
                target.Floats["_AlphaMaskValue"] = 1f + (target.F("_Tweak_transparency") ?? 0f);
            } else {
                target.Floats["_AlphaMaskScale"] = 1f;
                target.Set("_AlphaMaskValue", target.F("_Tweak_transparency"));
            }

            target.Set("_AlphaMask", alphaMask);
            if (alphaMask != null)
                target.Floats["_AlphaMaskMode"] = 1f;
            // A clipping level of 0.3 gives a cutoff of 0.2; a level of 0.7 gives -0.2, which is
            // clamped to 0.
            target.Floats["_Cutoff"] = Clamp01(0.5f - (target.F("_Clipping_Level") ?? 0f));
        }

        // Complement of the base light-colour flag: a source value of 0 gives 1, and an absent
        // value defaults to 1, giving 0.
        target.Floats["_AsUnlit"] = 1f - (target.F("_Is_LightColor_Base") ?? 1f);
        target.Floats["_LightMinLimit"] = 0.05f;
        target.Floats["_UseShadow"] = 1f;

        // Shade: step and feather become lilToon border and blur.
        var shade1 = target.ColorNA("_1st_ShadeColor") ?? White;
        // The shade colour is stored relative to the base colour, channel by channel: shade 0.4
        // over base 0.8 gives 0.5. A zero base channel keeps the shade channel unchanged.
        var h1 = Div(shade1, color);
        var step1 = target.F("_BaseColor_Step") ?? 0.5f;
        // The lower edge of the first shade band is step minus feather; with the defaults, 0.5 -
        // 0.25 = 0.25.
        var lower1 = step1 - (target.F("_BaseShade_Feather") ?? 0.25f);
        var shade1Map = target.Toggle("_Use_BaseAs1st") ? null : target.Tex("_1st_ShadeMap");

        var shade2 = target.ColorNA("_2nd_ShadeColor") ?? White;
        var h2 = Div(shade2, color);
        var step2 = target.F("_ShadeColor_Step") ?? 0.25f;
        var lower2 = step2 - (target.F("_1st2nd_Shades_Feather") ?? 0.125f);
        // When _Use_1stAs2nd is set, the second layer reuses whatever the first layer resolved to,
        // including null.
        var shade2Map = target.Toggle("_Use_1stAs2nd") ? shade1Map : target.Tex("_2nd_ShadeMap");

        var normalStrength = target.F("_Is_NormalMapToBase");
        target.Set("_ShadowNormalStrength", normalStrength);
        target.Set("_Shadow2ndNormalStrength", normalStrength);

        var receiveShadows = target.F("_Set_SystemShadowsToBase");
        target.Set("_ShadowReceive", receiveShadows);
        target.Set("_Shadow2ndReceive", receiveShadows);

        target.Colors["_ShadowBorderColor"] = Black;
        target.Floats["_ShadowMainStrength"] = 0f;

        MaterialTextureSlot? aoFirst;
        MaterialTextureSlot? aoSecond;
        // A shading grade map drives both shade layers through one texture, with the grade level
        // written into the AO shift. Otherwise the two position maps are used separately and
        // _ShadowPostAO is 1.
        if (variant.ShadingGradeMap) {
            aoFirst = target.Tex("_ShadingGradeMap");
            aoSecond = aoFirst;
            var gradeLevel = target.F("_Tweak_ShadingGradeMapLevel") ?? 0f;
            target.Colors["_ShadowAOShift"] = new MaterialColor(1f, gradeLevel, 1f, gradeLevel);
            target.Floats["_ShadowPostAO"] = 0f;
        } else {
            aoFirst = target.Tex("_Set_1st_ShadePosition");
            aoSecond = target.Tex("_Set_2nd_ShadePosition");
            target.Floats["_ShadowPostAO"] = 1f;
            var hasFirst = Assigned(aoFirst);
            var hasSecond = Assigned(aoSecond);
            // The AO shift depends on which position maps are assigned. Both assigned and neither
            // assigned fall to the same final case.
            if (hasFirst && !hasSecond)
                target.Colors["_ShadowAOShift"] = new MaterialColor(1f, 0f, 0f, 1f);
            else if (!hasFirst && hasSecond)
                target.Colors["_ShadowAOShift"] = new MaterialColor(0f, 1f, 1f, 0f);
            else
                target.Colors["_ShadowAOShift"] = new MaterialColor(1f, 0f, 1f, 0f);
        }

        // A negative lower edge is clamped to zero; the clipped part fades the
        // shade colour toward the next brighter layer.
        if (lower1 < 0f) {
            // Example: step 0.1 and feather 0.3 give a lower edge of -0.2, so t = 0.2 / 0.3 ≈ 0.67
            // and h1 moves two thirds of the way toward white. This must run before the second
            // layer, which fades toward the already adjusted h1.
            h1 = Lerp(h1, White, -lower1 / (step1 - lower1));
            lower1 = 0f;
        }
        if (lower2 < 0f) {
            h2 = Lerp(h2, h1, -lower2 / (step2 - lower2));
            lower2 = 0f;
        }

        // A shade map whose reference matches the main texture is dropped. This runs after the
        // second layer may have copied the first map, so a copied duplicate is dropped as well.
        if (Assigned(mainTexture)) {
            if (Assigned(shade1Map) && SameTexture(mainTexture, shade1Map))
                shade1Map = null;
            if (Assigned(shade2Map) && SameTexture(mainTexture, shade2Map))
                shade2Map = null;
        }

        target.Colors["_ShadowColor"] = h1;
        target.Set("_ShadowColorTex", shade1Map);
        // Step 0.5 and lower 0.25 give border 0.375 and blur 0.25.
        target.BorderAndBlur("_ShadowBorder", "_ShadowBlur", step1, lower1);

        target.Colors["_Shadow2ndColor"] = h2;
        target.Set("_Shadow2ndColorTex", shade2Map);
        target.BorderAndBlur("_Shadow2ndBorder", "_Shadow2ndBlur", step2, lower2);

        target.Set("_ShadowBorderMask", AOMask(aoFirst, aoSecond));

        // Toon/Mask
        var normalMap = target.Tex("_NormalMap");
        target.Set("_BumpMap", normalMap);
        target.Set("_BumpScale", target.F("_BumpScale"));
        target.Floats["_UseBumpMap"] = Assigned(normalMap) ? 1f : 0f;

        var highColor = target.ColorNA("_HighColor");
        var highColorMap = target.Tex("_HighColor_Tex");
        // Tex can return null or a slot that isn't assigned; either one makes the highlight mask
        // the fallback.
        if (!Assigned(highColorMap))
            highColorMap = target.Tex("_Set_HighColorMask");
        target.Set("_ReflectionColor", highColor);
        target.Set("_ReflectionColorTex", highColorMap);
        // Reflection is off when the highlight colour is absent or its RGB is all zero.
        target.Floats["_UseReflection"] = IsBlack(highColor) ? 0f : 1f;
        var specNormalStrength = target.F("_Is_NormalMapToHighColor");
        target.Set("_SpecularNormalStrength", specNormalStrength);

        var highColorPower = target.F("_HighColor_Power") ?? 0;
        target.Floats["_SpecularToon"] = 1f;
        if (target.Toggle("_Is_SpecularToHighColor")) {
            // Power 0 gives 0.969; the result is clamped to 0..1. The spec border and blur then
            // come from max 1 and min 0, i.e. 0.5 and 1.
            var smoothness =
                0.969f - 0.136f * highColorPower + 0.0387f * highColorPower * highColorPower - 0.725f * highColorPower * highColorPower * highColorPower;
            target.Floats["_Smoothness"] = Clamp01(smoothness);
            target.BorderAndBlur("_SpecularBorder", "_SpecularBlur", 1f, 0f);
        } else {
            // Power 0.5 gives 1 - 2 × 0.03125 = 0.9375; power 1 gives -1, clamped to 0. Max and
            // min are equal, so blur is 0.
            var specularWidth = Clamp01(1f - MathF.Pow(highColorPower, 5f) * 2f);
            target.BorderAndBlur("_SpecularBorder", "_SpecularBlur", specularWidth, specularWidth);
            target.Floats["_Smoothness"] = 0f;
        }

        // MatCap
        float? matCapSampler0 = target.F("_MatCap");
        MaterialTextureSlot? matCapTextureSample = target.Tex("_MatCap_Sampler");
        target.Set("_MatCapColor", target.ColorNA("_MatCapColor"));
        target.Set("_MatCapEnableLighting", target.F("_Is_LightColor_MatCap"));
        target.Set("_MatCapLod", target.F("_BlurLevelMatcap"));
        target.Floats["_MatCapBlendMode"] = target.Toggle("_Is_BlendAddToMatCap") ? 1f : 3f;
        if (matCapTextureSample != null) {
            // A tweak of exactly 0.5 has no finite tiling; 999999 stands in for it.
            var tweak = target.F("_Tweak_MatCapUV") ?? 0f;
            // A tweak of 0.25 gives a factor of 0.5 / 0.25 = 2, which doubles the MatCap tiling.
            var factor = tweak == 0.5f ? 999999f : 0.5f / (0.5f - tweak);
            matCapTextureSample = Retile(matCapTextureSample, factor);
        }

        // Without an assigned sampler, _UseMatCap is forced to 0 even if the source enabled it.
        // This also steers the angel ring into the first slot below.
        if (!Assigned(matCapTextureSample))
            matCapSampler0 = 0f;

        target.Set("_UseMatCap", matCapSampler0);
        target.Set("_MatCapTex", matCapTextureSample);
        // When the toggle is set, the shadow mask is 1 minus the tweak, and an absent tweak gives
        // 0.
        target.Floats["_MatCapShadowMask"] = target.Toggle("_Is_UseTweakMatCapOnShadow")
            ? 1f - (target.F("_TweakMatCapOnShadow") ?? 1f)
            : 0f;
        target.Set("_MatCapBlendMask", target.Tex("_Set_MatcapMask"));
        target.Floats["_MatCapPerspective"] = target.Toggle("_Is_Ortho") ? 0f : 1f;
        target.Set("_MatCapZRotCancel", target.F("_CameraRolling_Stabilizer"));
        target.Floats["_MatCapNormalStrength"] = 0f;
        target.Set("_MatCapCustomNormal", target.F("_Is_NormalMapForMatCap"));
        target.Set("_MatCapBumpMap", target.Tex("_NormalMapForMatCap"));
        target.Set("_MatCapBumpScale", target.F("_BumpScaleMatcap"));

        if (variant.AngelRing) {
            // When the main MatCap is on (exactly 1), the angel ring goes into the second MatCap
            // slot. Otherwise it takes the first slot and overwrites the values written above,
            // where its own values exist.
            var matCap = matCapSampler0 == 1f ? "_MatCap2nd" : "_MatCap";
            var useMatCap = matCapSampler0 == 1f ? "_UseMatCap2nd" : "_UseMatCap";

            target.Set(useMatCap, target.F("_AngelRing"));
            target.Set(matCap + "Color", target.ColorNA("_AngelRing_Color"));
            MaterialTextureSlot? angelSample = target.Tex("_AngelRing_Sampler");
            if (angelSample != null)
                angelSample = Retile(angelSample, 1f - (target.F("_AR_OffsetU") ?? 0f));
            target.Set(matCap + "Tex", angelSample);
            target.Set(matCap + "EnableLighting", target.F("_Is_LightColor_AR"));
            target.Floats[matCap + "Lod"] = 0f;
            target.Floats[matCap + "BlendMode"] = target.Toggle("_ARSampler_AlphaOn") ? 0f : 1f;
            target.Colors[matCap + "BlendUV1"] =
                new MaterialColor(0f, 1f - (target.F("_AR_OffsetV") ?? 1f), 0f, 0f);

            target.Floats[matCap + "ShadowMask"] = 0f;
            // Removing the blend mask matters when the ring reuses the first slot, since
            // _MatCapBlendMask may have been set above.
            target.Textures.Remove(matCap + "BlendMask");
            target.Floats[matCap + "Perspective"] = 0f;
            target.Floats[matCap + "ZRotCancel"] = 1f;
            target.Floats[matCap + "NormalStrength"] = 0f;
            target.Floats[matCap + "CustomNormal"] = 0f;
        }

        // Rimlight
        var rimPower = target.F("_RimLight_Power") ?? 1f;
        // A tweak of 0 gives 1. Lerp clamps this level, so larger tweaks can't push the rim colour
        // past the source colour.
        var rimMaskLevel = MathF.Pow(1f + (target.F("_Tweak_RimLightMaskLevel") ?? 0f), 0.45f);
        var directionMaskLevel = target.F("_Tweak_LightDirection_MaskLevel") ?? 0f;
        var insideMask = target.F("_RimLight_InsideMask") ?? 0f;

        target.Set("_UseRim", target.F("_RimLight"));
        var rimLightColor = target.ColorNA("_RimLightColor") ?? Black;
        target.Set("_RimColorTex", target.Tex("_Set_RimLightMask"));
        target.Set("_RimEnableLighting", target.F("_Is_LightColor_RimLight"));
        target.Set("_RimNormalStrength", target.F("_Is_NormalMapToRimLight"));

        // Power 1 gives 1, power 0.5 gives about 2.83, and power 0 gives 8.
        target.Floats["_RimFresnelPower"] = MathF.Pow(2f, 3f - 3f * rimPower);
        var pivot = target.F("_LightDirection_MaskOn");
        target.Set("_RimDirStrength", pivot);
        // An absent pivot fails the comparison, so the direction level becomes 0. An enabled pivot
        // adds 0.2 to the source level.
        directionMaskLevel = pivot > 0.5f ? directionMaskLevel + 0.2f : 0f;
        target.Floats["_RimDirRange"] = 0f;
        target.Floats["_RimIndirRange"] = 0f;

        var rimFeatherOff = target.F("_RimLight_FeatherOff") == 1f;
        var apRimFeatherOff = target.F("_Ap_RimLight_FeatherOff") == 1f;
        // Combines the two masks as a + b - ab, so 0.5 and 0.5 give 0.75, and neither input alone
        // can push it above 1 when both are in 0..1.
        var rimMask = directionMaskLevel + insideMask - directionMaskLevel * insideMask;
        // With feathering off, max equals min, so the border sits at the mask and the blur is 0.
        // With it on, the band spans from the mask up to 1.
        var rimMax = rimFeatherOff ? rimMask : 1f;
        var apRimMax = apRimFeatherOff ? rimMask : 1f;
        var antipodeanRimLight = target.F("_Add_Antipodean_RimLight");
        var apRimLightColor = target.ColorNA("_Ap_RimLightColor") ?? Black;
        // The antipodean colour is used only when the flag is exactly 1; otherwise the indirect
        // rim is black.
        var apRimColor = antipodeanRimLight == 1f ? apRimLightColor : Black;

        target.Colors["_RimColor"] = Lerp(Black, rimLightColor, rimMaskLevel);
        target.Colors["_RimIndirColor"] = Lerp(Black, apRimColor, rimMaskLevel);
        target.BorderAndBlur("_RimBorder", "_RimBlur", rimMax, rimMask);
        target.BorderAndBlur("_RimIndirBorder", "_RimIndirBlur", apRimMax, rimMask);

        // Emission
        var emissiveColor = target.ColorNA("_Emissive_Color");
        var emissiveMap = target.Tex("_Emissive_Tex");
        target.Set("_EmissionMap", emissiveMap);
        target.Set("_EmissionColor", emissiveColor);
        target.Floats["_UseEmission"] = IsBlack(emissiveColor) ? 0f : 1f;

        // The keyword must match exactly, since the comparison is ordinal.
        if (source.Keywords.Contains("_EMISSIVE_ANIMATION", StringComparer.Ordinal)) {
            var baseSpeed = target.F("_Base_Speed") ?? 0f;
            var rotate = target.F("_Rotate_EmissiveUV") ?? 0f;
            var scrollU = target.F("_Scroll_EmissiveU") ?? 0f;
            var scrollV = target.F("_Scroll_EmissiveV") ?? 0f;
            // Scroll and rotation are negated and scaled by the base speed, and rotation is also
            // scaled by pi. Speed 2 with scroll U 0.5 gives -1.
            target.Colors["_EmissionMap_ScrollRotate"] = new MaterialColor(
                -baseSpeed * scrollU,
                -baseSpeed * scrollV,
                0f,
                -baseSpeed * rotate * 3.1415927f);
        }

        // Outline
        if (outline) {
            target.Floats["_OutlineFixWidth"] = 0f;
            // A UTS width of 5 becomes 0.5.
            target.Floats["_OutlineWidth"] = 0.1f * (target.F("_Outline_Width") ?? 0f);
            target.Set("_OutlineWidthMask", target.Tex("_Outline_Sampler"));
            target.Set("_OutlineColor", target.ColorNA("_Outline_Color"));
            // An explicit outline texture takes precedence; otherwise the main texture is used
            // when base-colour blending is on. With neither, _OutlineTex stays unset.
            if (target.Toggle("_Is_OutlineTex")) {
                target.Set("_OutlineTex", target.Tex("_OutlineTex"));
            } else if (target.Toggle("_Is_BlendBaseColor")) {
                target.Set("_OutlineTex", mainTexture);
            }

            if (target.Toggle("_Is_BakedNormal"))
                target.Set("_OutlineVectorTex", target.Tex("_BakedNormal"));
        }

        // Stencil: the mask variant writes its reference, the out variant tests against it.
        var stencil = variant.StencilMask || variant.StencilOut;
        if (stencil) {
            var stencilNo = target.F("_StencilNo");
            var stencilStyle = variant.StencilMask ? CompareAlways : CompareNotEqual;
            var stencilOp = variant.StencilMask ? StencilReplace : StencilKeep;

            // The "_" prefix yields _StencilRef and the others; "_Outline" yields
            // _OutlineStencilRef and so on. The reference is written only when _StencilNo exists.
            foreach (var prefix in new[] { "_", "_Outline" }) {
                target.Set(prefix + "StencilRef", stencilNo);
                target.Floats[prefix + "StencilComp"] = stencilStyle;
                target.Floats[prefix + "StencilPass"] = stencilOp;
                target.Floats[prefix + "StencilFail"] = stencilOp;
            }
        }

        // Built-in light direction override.
        if (target.Toggle("_Is_BLD")) {
            // The X and Y offsets are scaled by 1000; Z is fixed at 100, or -100 when inverted.
            target.Colors["_LightDirectionOverride"] = new MaterialColor(
                (target.F("_Offset_X_Axis_BLD") ?? 0f) * 1000f,
                (target.F("_Offset_Y_Axis_BLD") ?? 0f) * 1000f,
                target.Toggle("_Inverse_Z_Axis_BLD") ? -100f : 100f,
                1f);
        }

        // Passes the shader's asset GUID, an empty keyword list, null for the third argument, and
        // Target's own dictionaries.
        return new MaterialRewrite(
            shader.AssetGuid,
            Array.Empty<string>(),
            null,
            target.Textures,
            target.Floats,
            target.Colors);
    }

    /// <summary>
    /// Only _DstBlend depends on transparency and only _AlphaToMask on cutout; all other blend
    /// values are fixed.
    /// </summary>
    private static void BlendState(Target target, bool transparent, bool cutout) {
        target.Floats["_SrcBlend"] = 1f;
        target.Floats["_DstBlend"] = transparent ? 10f : 0f;
        target.Floats["_SrcBlendAlpha"] = 1f;
        target.Floats["_DstBlendAlpha"] = 10f;
        target.Floats["_BlendOp"] = 0f;
        target.Floats["_BlendOpAlpha"] = 0f;
        target.Floats["_SrcBlendFA"] = 1f;
        target.Floats["_DstBlendFA"] = 1f;
        target.Floats["_SrcBlendAlphaFA"] = 0f;
        target.Floats["_DstBlendAlphaFA"] = 1f;
        target.Floats["_BlendOpFA"] = 4f;
        target.Floats["_BlendOpAlphaFA"] = 4f;
        target.Floats["_AlphaToMask"] = cutout ? 1f : 0f;
    }

    // When both shade layers name the same map, keep a single mask.
    private static MaterialTextureSlot? AOMask(MaterialTextureSlot? first, MaterialTextureSlot? second) {
        // Both null gives null. Matching references collapse to the first map. An assigned second
        // map with an absent or unassigned first wins. Every other case returns the first, which
        // may be an unassigned slot.
        if (first == null && second == null) return null;
        if (first != null && second != null && SameTexture(first, second)) return first;
        if (Assigned(second) && !Assigned(first)) return second;
        return first;
    }

    /// <summary>
    /// Offsets move by the old scale minus one before the scale is multiplied. Scale 1, offset 0
    /// and factor 2 give offset 0 and scale 2.
    /// </summary>
    private static MaterialTextureSlot Retile(MaterialTextureSlot slot, float factor) {
        return slot with {
            OffsetX = slot.OffsetX + slot.ScaleX - 1f,
            OffsetY = slot.OffsetY + slot.ScaleY - 1f,
            ScaleX = slot.ScaleX * factor,
            ScaleY = slot.ScaleY * factor,
        };
    }

    /// <summary>
    /// A slot that is present but not assigned counts as unassigned.
    /// </summary>
    private static bool Assigned(MaterialTextureSlot? slot) => slot is { IsAssigned: true };

    /// <summary>
    /// The comparison is ordinal on Reference, so two null references count as the same texture.
    /// </summary>
    private static bool SameTexture(MaterialTextureSlot a, MaterialTextureSlot b) =>
        string.Equals(a.Reference, b.Reference, StringComparison.Ordinal);

    /// <summary>
    /// True for null, or when R, G and B are all zero; alpha is ignored.
    /// </summary>
    private static bool IsBlack(MaterialColor? color)
        => color is not { R: not 0f } and not { G: not 0f } and not { B: not 0f };

    /// <summary>
    /// Channel-wise division that keeps the numerator's channel wherever the divisor's channel is
    /// zero, so it never divides by zero.
    /// </summary>
    private static MaterialColor Div(MaterialColor a, MaterialColor b) => new(
        b.R == 0f ? a.R : a.R / b.R,
        b.G == 0f ? a.G : a.G / b.G,
        b.B == 0f ? a.B : a.B / b.B,
        b.A == 0f ? a.A : a.A / b.A);

    /// <summary>
    /// t is clamped to 0..1, so the result always lies between a and b.
    /// </summary>
    private static MaterialColor Lerp(MaterialColor a, MaterialColor b, float t) {
        t = Clamp01(t);
        return new MaterialColor(
            a.R + ((b.R - a.R) * t),
            a.G + ((b.G - a.G) * t),
            a.B + ((b.B - a.B) * t),
            a.A + ((b.A - a.A) * t));
    }

    private static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

    /// <summary>
    /// Reads from the source material and collects output in ordinal, case-sensitive dictionaries
    /// that start empty.
    /// </summary>
    private sealed class Target {
        private readonly UnityMaterialText _source;

        public Target(UnityMaterialText source) {
            _source = source;
        }

        public Dictionary<string, MaterialTextureSlot> Textures { get; } = new(StringComparer.Ordinal);

        public Dictionary<string, float> Floats { get; } = new(StringComparer.Ordinal);

        public Dictionary<string, MaterialColor> Colors { get; } = new(StringComparer.Ordinal);

        public float? F(string name) =>
            _source.Floats.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// Only exactly 1 counts as on; an absent property reads as 0.
        /// </summary>
        public bool Toggle(string name) => F(name).GetValueOrDefault() == 1f;

        public MaterialTextureSlot? Tex(string name) => _source.Textures.GetValueOrDefault(name);

        // Source colour with its alpha forced to opaque.
        public MaterialColor? ColorNA(string name) =>
            _source.Colors.TryGetValue(name, out var value) ? value with { A = 1f } : null;

        /// <summary>
        /// The Set overloads write only present values, so an absent source value leaves any
        /// earlier write to that key in place.
        /// </summary>
        public void Set(string name, float? value) {
            if (value.HasValue)
                Floats[name] = value.Value;
        }

        public void Set(string name, MaterialColor? value) {
            if (value.HasValue)
                Colors[name] = value.Value;
        }

        public void Set(string name, MaterialTextureSlot? value) {
            if (value != null)
                Textures[name] = value;
        }

        /// <summary>
        /// Converts a band's upper and lower edges into its midpoint (border) and its width (blur).
        /// </summary>
        public void BorderAndBlur(string borderName, string blurName, float max, float min) {
            Floats[borderName] = (max + min) * 0.5f;
            Floats[blurName] = max - min;
        }
    }
}
