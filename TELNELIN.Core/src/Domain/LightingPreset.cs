/*
 * Holds one lighting look as plain settings: a key light's direction, color, intensity and
 * shadows, three ambient colors, post-processing and grading values. Initializers give a new
 * preset a complete default look. The string setters turn null into empty text, so every color and
 * name always reads as non-null.
 */
namespace TELNELIN.Core.Domain;

/// <summary>
/// A captured or designed lighting look, kept independent of any one item.
/// </summary>
public sealed class LightingPreset : IFormatStamped {
    public Guid Id { get; set; } = Guid.NewGuid();
    public int Format { get; set; }
    /// <summary>User-facing label. Normalized to empty on assignment, so serializer round-trip is stable.</summary>
    public string Name { get => name; set => name = value ?? string.Empty; }

    public bool SceneLighting { get; set; }

    public LightingWorld World { get; set; }

    /// <summary>
    /// New presets start baked unless this is turned off.
    /// </summary>
    public bool Baked { get; set; } = true;

    public string Background { get; set; }

    /// <summary>
    /// Key light angles default to 30 yaw and 40 pitch.
    /// </summary>
    public double KeyYaw { get; set; } = 30;

    public double KeyPitch { get; set; } = 40;

    /// <summary>
    /// Clearing the color gives an empty string, not the hex default set on the backing field.
    /// </summary>
    public string KeyColor { get => keyColor; set => keyColor = value ?? string.Empty; }

    public double KeyIntensity { get; set; } = 1.0;
    public bool KeyShadows { get; set; } = true;

    public string AmbientSky { get => ambientSky; set => ambientSky = value ?? string.Empty; }

    public string AmbientEquator { get => ambientEquator; set => ambientEquator = value ?? string.Empty; }

    public string AmbientGround { get => ambientGround; set => ambientGround = value ?? string.Empty; }

    public double AmbientIntensity { get; set; } = 1.0;
    public double WorldLightsIntensity { get; set; } = 1.0;

    // ── Post-processing ─────────────────────────────────────────────────────
    public bool PostFxEnabled { get; set; }
    public double BloomIntensity { get; set; } = 0.5;
    public double BloomThreshold { get; set; } = 1.0;
    public LightingTone Tone { get; set; }

    // ── Color grading ──────────────────────────────────────────────────────────
    public double Saturation { get; set; }
    private string name = string.Empty;
    /// <summary>
    /// Hex color defaults hold only until a setter replaces them; assigning null afterwards leaves
    /// empty text, not these values.
    /// </summary>
    private string keyColor = "#FFF4E6";
    private string ambientSky = "#99A6BF";
    private string ambientEquator = "#666666";
    private string ambientGround = "#332E26";

    /// <summary>
    /// The current format stamp is 1, reported beside the stored Format value.
    /// </summary>
    int IFormatStamped.CurrentFormat => 1;

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}
