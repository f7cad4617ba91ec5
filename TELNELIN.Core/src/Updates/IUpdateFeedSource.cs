namespace TELNELIN.Core.Updates;

/// <summary>Where updates come from: the installed package's channel, and a feed opened on a channel.</summary>
public interface IUpdateFeedSource
{
    /// <summary>The channel the installed package listens on; <c>null</c> when nothing is installed.</summary>
    string? InstalledChannel { get; }

    /// <summary>Opens the feed on the installed channel, or on <paramref name="explicitChannel"/> when one is given.</summary>
    IUpdateFeed Open(string? explicitChannel);
}
