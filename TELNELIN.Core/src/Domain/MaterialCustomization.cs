namespace TELNELIN.Core.Domain;

public sealed class MaterialColorEntry
{
    public string Name { get; set; } = string.Empty;

    public string Hex { get; set; } = string.Empty;
}

public sealed class MaterialFloatEntry
{
    public string Name { get; set; } = string.Empty;

    public double Value { get; set; }
}

public sealed class MaterialTextureEntry
{
    public string Name { get; set; } = string.Empty;

    public string AssetPath { get; set; } = string.Empty;

    /// <summary>
    /// When set, the texture is cleared rather than assigned, and AssetPath is not what the edit
    /// puts in.
    /// </summary>
    public bool Clear { get; set; }

    /// <summary>
    /// A null scale or offset leaves that value as the material has it.
    /// </summary>
    public double? ScaleX { get; set; }

    public double? ScaleY { get; set; }

    public double? OffsetX { get; set; }

    public double? OffsetY { get; set; }

    /// <summary>True when all four scale and offset values are set.</summary>
    public bool HasTiling => ScaleX.HasValue && ScaleY.HasValue && OffsetX.HasValue && OffsetY.HasValue;
}

public sealed class MaterialVectorEntry
{
    public string Name { get; set; } = string.Empty;

    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }

    public double W { get; set; }
}

/// <summary>An edit to one material, whether it is a slot on one renderer or a group of materials across the whole avatar; everything the two have in common is here, and only the way the material is found differs.</summary>
public abstract class MaterialOverrideSet
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string OriginalMaterialPath { get; set; } = string.Empty;

    /// <summary>The library asset whose material this overrides, when it is known.</summary>
    public Guid? MaterialAssetId { get; set; }

    public string? ShaderName { get; set; }

    public string? SwapMaterialPath { get; set; }

    public int? RenderQueue { get; set; }

    public List<MaterialColorEntry> Colors { get; set; } = [];

    public List<MaterialFloatEntry> Floats { get; set; } = [];

    public List<MaterialVectorEntry> Vectors { get; set; } = [];

    public List<MaterialTextureEntry> Textures { get; set; } = [];

    public IList<string> KeywordsOn { get; set; } = [];

    public IList<string> KeywordsOff { get; set; } = [];

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed class MaterialCustomization : MaterialOverrideSet
{
    /// <summary>
    /// Paired with Slot to find one material on one renderer.
    /// </summary>
    public string RendererPath { get; set; } = string.Empty;

    public string RendererName { get; set; } = string.Empty;

    /// <summary>
    /// Index into the renderer's material list; no range check is made here.
    /// </summary>
    public int Slot { get; set; }
}

public sealed class MaterialGroupCustomization : MaterialOverrideSet
{
    /// <summary>
    /// Picks every material with this name across the avatar, not a single slot.
    /// </summary>
    public string MaterialName { get; set; } = string.Empty;
}
