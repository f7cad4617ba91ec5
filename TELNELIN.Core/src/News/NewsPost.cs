using System.Globalization;

namespace TELNELIN.Core.News;

/// <summary>What a post announces; it decides the post's styling.</summary>
public enum NewsPostKind
{
    Release,
    Announcement,
}

/// <summary>One post of the feed. <see cref="Cover"/> is https, set after validation.</summary>
public sealed record NewsPost(
    string Id,
    NewsPostKind Kind,
    string? Version,
    bool BetaOnly,
    DateOnly Date,
    string Title,
    string Summary,
    Uri? Cover,
    string? CoverAlt,
    IReadOnlyList<NewsBlock> Blocks)
{
    /// <summary>Sort key, newest first when sorted descending: the date, then the id.</summary>
    public string OrderKey => Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + Id;
}

/// <summary>A paragraph of runs.</summary>
public sealed record NewsParagraph(IReadOnlyList<NewsRun> Runs) : NewsBlock;

/// <summary>A bulleted or numbered list; each item is a list of runs.</summary>
public sealed record NewsList(bool Ordered, IReadOnlyList<IReadOnlyList<NewsRun>> Items) : NewsBlock;

/// <summary>An https image with its alt text.</summary>
public sealed record NewsImage(Uri Source, string Alt) : NewsBlock;
