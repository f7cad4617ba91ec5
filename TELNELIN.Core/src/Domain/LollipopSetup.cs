namespace TELNELIN.Core.Domain;

/// <summary>
/// One recorded Lollipop setup import: the .lso that was prepared (colors + body wiring set,
/// optional Body material bound) for the scene and applied through the engine. Keyed by the
/// scene's .vpb hash (<see cref="SceneRecord.Id"/>), which survives the rename an export
/// produces. Deleting the row strips nothing from the scene.
/// </summary>
public sealed class LollipopSetup
{
    /// <summary>Generic setup: "Custom Setup" UI shown, per-channel custom values loaded.</summary>
    public const string ModeGeneric = "generic";

    /// <summary>Easy setup: custom values loaded, "Custom Setup" UI hidden.</summary>
    public const string ModeEasy = "easy";

    /// <summary>The scene's .vpb hash the setup was applied to; also the rename tracker.</summary>
    public int Id { get; set; }

    /// <summary>The registered .lso the setup came from.</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// <see cref="ModeEasy"/> / <see cref="ModeGeneric"/>; the first apply uses the
    /// Settings-tab default and later ones remember the last choice.
    /// </summary>
    public string Mode { get; set; } = ModeEasy;

    /// <summary>'#RRGGBBAA' colors as written into the file; empty was not set during apply.</summary>
    public string Base { get; set; } = string.Empty;
    /// <summary>
    /// Highlight, Shadow and Tip follow the same '#RRGGBBAA' rule as Base; an empty value means the
    /// slot was not set during apply, and HasColors then refuses the whole set.
    /// </summary>
    public string Highlight { get; set; } = string.Empty;
    public string Shadow { get; set; } = string.Empty;
    public string Tip { get; set; } = string.Empty;

    /// <summary>Body the setup was wired to; null when none was recorded.</summary>
    public string? BodyPath { get; set; }

    /// <summary>Body material the setup was built against; null when none was picked then.</summary>
    public int? BodyMaterialIndex { get; set; }

    /// <summary>True when the body wiring fell back instead of using a picked body.</summary>
    public bool BodyFallback { get; set; }

    /// <summary>UTC time the setup was applied.</summary>
    public DateTimeOffset AppliedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>True when <c>Mode</c> is the easy setup.</summary>
    public bool IsEasy => string.Equals(Mode, ModeEasy, StringComparison.Ordinal);

    /// <summary>
    /// True when all four slots carry a well-formed hex color value — the apply gate.
    /// An incomplete color set is a clear refusal, never a silent partial write.
    /// </summary>
    public bool HasColors => IsHexColor(Base) && IsHexColor(Highlight)
        && IsHexColor(Shadow) && IsHexColor(Tip);

    /// <summary>'#RRGGBB' or '#RRGGBBAA' with a single leading '#' and hex digits after.</summary>
    public static bool IsHexColor(string? text) =>
        text is not null && (text.Length == 7 || text.Length == 9) && text[0] == '#' &&
        text.AsSpan(1).ToArray().All(c => Uri.IsHexDigit(c));

    /// <summary>The recorded colors equal the requested ones as a set.</summary>
    public bool SameColors(string @base, string highlight, string shadow, string tip) =>
        string.Equals(Base, @base, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(Highlight, highlight, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(Shadow, shadow, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(Tip, tip, StringComparison.OrdinalIgnoreCase);

    /// <summary>Independent record copy so the record can live on a background thread safely.</summary>
    public LollipopSetup Clone() => new()
    {
        Id = Id, Path = Path, Mode = Mode,
        Base = Base, Highlight = Highlight, Shadow = Shadow, Tip = Tip,
        BodyPath = BodyPath, BodyMaterialIndex = BodyMaterialIndex, BodyFallback = BodyFallback,
        AppliedAt = AppliedAt,
    };
}
