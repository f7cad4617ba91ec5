/*
 * Immutable record describing one material slot on a renderer, with its material, shader family,
 * lock state, color, hue and main-texture views, and an optional customization id.
 */
using System;
using System.Collections.Generic;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Parameters after CustomizationId are optional. The live and override dictionaries and the
/// override entry stay null when omitted, while RendererActive and Linked default to true.
/// </summary>
public sealed record MaterialSlotView(
    string RendererPath,
    string RendererName,
    int Slot,
    string MaterialName,
    string? OriginalPath,
    ShaderFamily Family,
    bool Locked,
    IReadOnlyList<MaterialColorView> Colors,
    MaterialHueView Hue,
    MaterialTextureView MainTexture,
    Guid? CustomizationId,
    bool RendererActive = true,
    IReadOnlyDictionary<string, string>? LiveColors = null,
    IReadOnlyDictionary<string, double>? LiveFloats = null,
    IReadOnlyDictionary<string, string>? LiveTextures = null,
    IReadOnlyDictionary<string, string>? OverrideColors = null,
    IReadOnlyDictionary<string, double>? OverrideFloats = null,
    MaterialOverrideSet? OverrideEntry = null,
    string? OutfitName = null,
    string? ShaderName = null,
    bool Linked = true);
