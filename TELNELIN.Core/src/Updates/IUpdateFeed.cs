namespace TELNELIN.Core.Updates;

/// <summary>One opened update feed, on one channel.</summary>
public interface IUpdateFeed
{
    /// <summary>Whether this copy runs from an installed package; a copy that does not cannot update.</summary>
    bool IsInstalled { get; }

    /// <summary>The installed version, or <c>null</c> when nothing is installed.</summary>
    string? CurrentVersion { get; }

    /// <summary>The newer release on this feed's channel, or <c>null</c> when there is none.</summary>
    Task<IUpdateCandidate?> CheckAsync(CancellationToken cancellationToken);
}
