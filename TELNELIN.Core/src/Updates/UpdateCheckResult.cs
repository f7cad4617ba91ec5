namespace TELNELIN.Core.Updates;

/// <summary>The outcome of a check, download or channel switch.</summary>
/// <param name="State">What it came to.</param>
/// <param name="Version">The release available or staged; <c>null</c> for the other states.</param>
/// <param name="OtherChannel">
/// A newer build on the other channel, looked for only when the channel followed is up to date.
/// </param>
public sealed record UpdateCheckResult(UpdateState State, string? Version = null, OtherChannelUpdate? OtherChannel = null);
