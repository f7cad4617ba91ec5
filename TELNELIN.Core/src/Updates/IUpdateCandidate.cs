namespace TELNELIN.Core.Updates;

/// <summary>A newer release that a check found: it can be downloaded, then applied once the program exits.</summary>
public interface IUpdateCandidate
{
    /// <summary>The release's version.</summary>
    string Version { get; }

    /// <summary>Downloads the release so that it is staged for the next exit.</summary>
    Task DownloadAsync(CancellationToken cancellationToken);

    /// <summary>Hands the downloaded release to the updater, which applies it once this process has exited.</summary>
    /// <param name="restart">Whether the updated program is started again afterwards.</param>
    void WaitExitThenApply(bool restart);
}
