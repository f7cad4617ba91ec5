namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Where the usage counter posts, and which channel and version this copy
/// reports in its pings.
/// </summary>
/// <param name="Endpoint">
/// Where pings go. <see langword="null"/> when there is no place to count at
/// all: the feature is simply not there.
/// </param>
/// <param name="Channel">
/// The channel this copy listens on, carried in the ping. A copy without an
/// installed channel reports <c>dev</c>.
/// </param>
/// <param name="Version">This build's version, for slicing only.</param>
public sealed record UsageOptions(Uri? Endpoint, string Channel, string Version)
{
    /// <summary>
    /// Where the ping goes, unless <see cref="OverrideVariable"/> names
    /// another endpoint.
    /// </summary>
    public static readonly Uri DefaultEndpoint =
        new("https://updates.example/usage/v1");

    /// <summary>The developer's override, e.g. for a counter of your own.</summary>
    public const string OverrideVariable = "TELNELIN_USAGE_ENDPOINT";

    /// <summary>Builds the options from the installed channel and the override variable.</summary>
    public static UsageOptions For(string? installedChannel, string version)
    {
        // The override wins whenever it parses as an absolute URI, even on a copy without an
        // installed channel; otherwise only an installed channel gets the default endpoint, and a
        // dev copy gets none.
        return new UsageOptions(
            Uri.TryCreate(
                Environment.GetEnvironmentVariable(OverrideVariable),
                UriKind.Absolute, out var custom)
                ? custom
                : installedChannel is null
                    ? null
                    : DefaultEndpoint,
            installedChannel ?? "dev",
            version);
    }
}
