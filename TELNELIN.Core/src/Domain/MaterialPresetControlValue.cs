namespace TELNELIN.Core.Domain;

/// <summary>
/// One module control's value in a material preset.
/// </summary>
public sealed class MaterialPresetControlValue {
    /// <summary>
    /// Both ids are normalized to empty so lookups never meet null.
    /// </summary>
    public string ModuleId { get => moduleId; set => moduleId = value ?? string.Empty; }
    public string ControlId { get => controlId; set => controlId = value ?? string.Empty; }

    /// <summary>
    /// A control carries either a number or a hex color; either may be null.
    /// </summary>
    public double? Value { get; set; }

    public string Hex { get; set; }
    private string moduleId = string.Empty;
    private string controlId = string.Empty;
}
