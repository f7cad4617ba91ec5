namespace TELNELIN.Core.Customization;

/// <summary>The UTS2 keyword switches of a material.</summary>
public sealed record UtsVariant(
    bool Outline, bool Cutout, bool Transparent, bool ShadingGradeMap, bool AngelRing,
    bool StencilMask, bool StencilOut, bool Mobile, bool Tessellation,
    bool Light, bool OutlineObject);

/// <summary>One material asset that uses one of UTS2's shaders.</summary>
public sealed record UtsShader(string AssetGuid, string Name, UtsVariant Variant);
