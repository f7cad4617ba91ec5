namespace TELNELIN.Core.Updates;

/// <summary>A newer build on the channel this copy does not follow.</summary>
/// <param name="Version">The other channel's newer version.</param>
/// <param name="IsBeta">Whether the other channel is the beta channel.</param>
public sealed record OtherChannelUpdate(string Version, bool IsBeta);
