using TELNELIN.Core.News;

namespace TELNELIN.App.Services;

/// <summary>
/// The read state of the news: the settings keep the order key of the newest post the person has
/// seen (<c>NewsReadThrough</c>), and every post that sorts after it is unread.
/// </summary>
public static class NewsReadMarker
{
    /// <summary>Whether <paramref name="post"/> is newer than what was read; with nothing read, every post is.</summary>
    public static bool IsUnread(NewsPost post, string? readThrough) =>
        readThrough is null || string.CompareOrdinal(post.OrderKey, readThrough) > 0;

    /// <summary>The marker after <paramref name="post"/> was seen; it never moves back.</summary>
    public static string Advance(string? readThrough, NewsPost post) =>
        IsUnread(post, readThrough) ? post.OrderKey : readThrough!;
}
