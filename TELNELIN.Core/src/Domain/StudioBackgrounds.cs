namespace TELNELIN.Core.Domain;

/// <summary>
/// The Studio's backdrop swatch ids and the color spelling they accept.
/// </summary>
public static class StudioBackgrounds
{
    /// <summary>
    /// The stage backdrop.
    /// </summary>
    public const string StageNight = "stage-night";

    /// <summary>
    /// The flat studio (#26262E).
    /// </summary>
    public const string Studio = "studio";

    /// <summary>
    /// Neutral gray (#808080).
    /// </summary>
    public const string Gray = "gray";

    /// <summary>
    /// Sky blue (#87CEEB).
    /// </summary>
    public const string Sky = "sky";

    /// <summary>
    /// Studio green (#00B140).
    /// </summary>
    public const string GreenScreen = "green-screen";

    /// <returns>
    /// Whether <paramref name="value"/> is one of the five ids — case-sensitive, ordinal.
    /// </returns>
    public static bool IsSwatchId(string? value) =>
        value is not null && SwatchIds.Contains(value, StringComparer.Ordinal);

    /// <returns>
    /// Whether <paramref name="id"/> names a fixed-color swatch and <paramref name="r"/>/<paramref name="g"/>/<paramref name="b"/> are its color.
    /// </returns>
    public static bool TryGetFixedColor(string id, out byte r, out byte g, out byte b)
    {
        (r, g, b) = id switch
        {
            Studio => ((byte)0x26, (byte)0x26, (byte)0x2E),
            Gray => ((byte)0x80, (byte)0x80, (byte)0x80),
            Sky => ((byte)0x87, (byte)0xCE, (byte)0xEB),
            GreenScreen => ((byte)0x00, (byte)0xB1, (byte)0x40),
            _ => ((byte)0, (byte)0, (byte)0)
        };
        // An unknown id and StageNight both return false with a black triple; StageNight has no
        // fixed color.
        return id is Studio or Gray or Sky or GreenScreen;
    }

    /// <returns>
    /// Whether <paramref name="value"/> is a well-formed <c>#RRGGBB</c> — exactly seven characters, a leading '#' and six hex digits. <paramref name="r"/>/<paramref name="g"/>/<paramref name="b"/> are the parsed channels, zero when it isn't.
    /// </returns>
    public static bool TryParseLiteral(string? value, out byte r, out byte g, out byte b)
    {
        r = g = b = 0;
        // Short forms such as "#FFF" and any whitespace are rejected.
        if (value is null || value.Length != 7 || value[0] != '#')
            return false;
        for (var i = 1; i < 7; i++)
            if (!char.IsAsciiHexDigit(value[i]))
                return false;
        r = Convert.ToByte(value.Substring(1, 2), 16);
        g = Convert.ToByte(value.Substring(3, 2), 16);
        b = Convert.ToByte(value.Substring(5, 2), 16);
        return true;
    }

    /// <returns>
    /// The uppercase <c>#RRGGBB</c> spelling of a channel triple.
    /// </returns>
    public static string ToLiteral(byte r, byte g, byte b) => $"#{r:X2}{g:X2}{b:X2}";

    /// <returns>
    /// The canonical spelling of <paramref name="value"/> — its uppercase <c>#RRGGBB</c>, or a swatch id unchanged — or <c>null</c> where neither shape applies.
    /// </returns>
    public static string? Canonicalize(string? value)
    {
        // Blank input gives null, not an error.
        if (string.IsNullOrWhiteSpace(value))
            return null;
        // Ids are checked first and are exact-case, so "Gray" is neither an id nor a literal and
        // gives null.
        if (IsSwatchId(value))
            return value;
        return TryParseLiteral(value, out var r, out var g, out var b) ? ToLiteral(r, g, b) : null;
    }

    /// <summary>
    /// Every swatch id, in declaration order.
    /// </summary>
    public static IReadOnlyList<string> SwatchIds { get; } =
        [StageNight, Studio, Gray, Sky, GreenScreen];
}
