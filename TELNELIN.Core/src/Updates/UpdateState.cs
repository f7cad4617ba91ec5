namespace TELNELIN.Core.Updates;

/// <summary>What an update check, download or switch came to.</summary>
public enum UpdateState
{
    /// <summary>The channel followed has nothing newer.</summary>
    UpToDate,

    /// <summary>A newer release is on the channel followed and not yet downloaded.</summary>
    Available,

    /// <summary>A release is downloaded and is applied when the program exits.</summary>
    Staged,

    /// <summary>This copy does not run from an installed package, so it cannot update.</summary>
    NotInstalled,

    /// <summary>The feed could not be read, or the download did not complete.</summary>
    Failed,
}
