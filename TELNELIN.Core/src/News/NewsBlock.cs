namespace TELNELIN.Core.News;

/// <summary>A block of post prose. New kinds must be safe for a launcher that has never heard of them.</summary>
public abstract record NewsBlock;

/// <summary>
/// From the feed, Level is always 2 or 3, after clamping.
/// </summary>
public sealed record NewsHeading(int Level, IReadOnlyList<NewsRun> Runs) : NewsBlock;
