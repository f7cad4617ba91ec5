namespace TELNELIN.Core.Domain;

// The host stamps it on every save and `Load` compares, so a value has to pass between the two.
public static class DataFormats
{
    /// <summary>
    /// Each constant is the format this build writes; a stored Format above it is newer than this
    /// build can read.
    /// </summary>
    public const int AvatarProject = 1;

    public const int Asset = 1;

    public const int ImportItem = 1;

    public const int LibraryTexture = 1;

    public const int LightingPreset = 1;

    public const int MaterialPreset = 1;

    public const int PipelineRun = 1;

}
