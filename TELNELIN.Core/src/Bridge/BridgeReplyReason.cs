namespace TELNELIN.Core.Bridge;

/// <summary>
/// What was wrong with a reply that did not come back whole: it was cut off on the wire, or it
/// was not the reply the client asked for.
/// </summary>
public static class BridgeReplyReason
{
    public const string Truncated = "truncated";

    public const string BadResult = "badResult";

    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal) { Truncated, BadResult };
}

/// <summary>
/// The size bucket of a cut-off reply, so a report says how far the reply got without its text.
/// </summary>
public static class BridgeReplyLength
{
    private static readonly (int Below, string Name)[] Buckets =
        [(1_024, "under1k"), (16_384, "under16k"), (262_144, "under256k"), (4_194_304, "under4m")];

    private const string Largest = "4mOrMore";

    public static IReadOnlySet<string> All { get; } =
        new HashSet<string>(Buckets.Select(b => b.Name).Append(Largest), StringComparer.Ordinal);

    /// <summary>The bucket of <paramref name="length"/> characters; 20000 is "under256k".</summary>
    public static string Bucket(int length)
    {
        foreach (var (below, name) in Buckets)
        {
            if (length < below)
                return name;
        }
        return Largest;
    }
}
