namespace TELNELIN.Core.Import;

// Values match Unity's `BoothMetadata.ArchiveKind`.
// Classification by magic bytes is "Unity-free" per the regression plan, but extraction availability (which
// external command exists) stays in the host.
public static class ArchiveFormat
{
    /// <summary>
    /// The values must stay in step with the Unity side's archive kinds.
    /// </summary>
    public const string Zip = "zip";

    public const string SevenZip = "7z";

    public const string Rar = "rar";

    /// <summary>
    /// Unknown means the magic bytes matched none of the three formats.
    /// </summary>
    public const string Unknown = "unknown";
}
