namespace TELNELIN.Core.Storage;

/// <summary>Where an asset's payload file lives, as <see cref="LibraryStorage.Classify"/> reads it.</summary>
public enum PayloadLocation
{
    /// <summary>Inside the library or the app's own folders.</summary>
    AppOwned,

    /// <summary>In the download cache, staged before it is stored.</summary>
    DownloadCache,

    /// <summary>Anywhere else: the user's own file.</summary>
    External,
}
