namespace TELNELIN.Core.Domain;

/// <summary>
/// A saved set of material edits: module control picks plus color, float, vector and texture
/// tiling values.
/// </summary>
public sealed class MaterialPreset : IFormatStamped {
    public Guid Id { get; set; } = Guid.NewGuid();
    public int Format { get; set; }
    /// <summary>User-facing label. Normalized to empty on assignment, so serializer round-trip is stable.</summary>
    public string Name { get => name; set => name = value ?? string.Empty; }

    public TELNELIN.Core.Customization.ShaderFamily SourceFamily { get; set; }

    /// <summary>
    /// Colors, floats, vectors and tilings are separate lists; TextureTilings reuses the vector
    /// entry type.
    /// </summary>
    public IList<MaterialPresetControlValue> Controls { get; set; } = new List<MaterialPresetControlValue>();
    public IList<MaterialColorEntry> Colors { get; set; } = new List<MaterialColorEntry>();
    public IList<MaterialFloatEntry> Floats { get; set; } = new List<MaterialFloatEntry>();
    public IList<MaterialVectorEntry> Vectors { get; set; } = new List<MaterialVectorEntry>();
    public IList<MaterialVectorEntry> TextureTilings { get; set; } = new List<MaterialVectorEntry>();
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    private string name = string.Empty;

    /// <summary>
    /// Format stamp for this record's stored shape.
    /// </summary>
    int IFormatStamped.CurrentFormat => 1;
}
