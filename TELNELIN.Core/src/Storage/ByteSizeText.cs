namespace TELNELIN.Core.Storage;

using System.Globalization;

/// <summary>
/// Human-readable byte sizes in binary units (1 MB = 1048576 bytes), one decimal,
/// in the current culture. <see cref="Format"/> rounds; <see cref="FormatDown"/>
/// truncates, so a value just under a threshold never reads as the threshold itself.
/// </summary>
public static class ByteSizeText
{
    private const long KiB = 1024;
    private const long MiB = 1024 * KiB;
    private const long GiB = 1024 * MiB;

    /// <summary>One decimal, rounded, in GB or MB; whole KB (at least 1) below 1 MB.</summary>
    public static string Format(long bytes) =>
        bytes >= GiB ? string.Create(CultureInfo.CurrentCulture, $"{bytes / (double)GiB:0.0} GB") :
        bytes >= MiB ? string.Create(CultureInfo.CurrentCulture, $"{bytes / (double)MiB:0.0} MB") :
        string.Create(CultureInfo.CurrentCulture, $"{(bytes <= 0 ? 0 : Math.Max(1, bytes / KiB))} KB");

    /// <summary>
    /// Like <see cref="Format"/>, but GB and MB values are truncated to one decimal
    /// instead of rounded; values below 1 MB read as <see cref="Format"/> renders them.
    /// </summary>
    public static string FormatDown(long bytes) =>
        bytes >= GiB ? string.Create(CultureInfo.CurrentCulture, $"{Math.Floor(bytes * 10D / GiB) / 10D:0.0} GB") :
        bytes >= MiB ? string.Create(CultureInfo.CurrentCulture, $"{Math.Floor(bytes * 10D / MiB) / 10D:0.0} MB") :
        Format(bytes);
}
