namespace TELNELIN.Core.News;

/// <summary>The news board's posts and their images.</summary>
public interface INewsFeed
{
    /// <summary>The posts for the locale, newest first; beta-only posts only when asked for.</summary>
    Task<IReadOnlyList<NewsPost>> GetPostsAsync(NewsLocale locale, bool includeBeta, CancellationToken cancellationToken = default);

    /// <summary>A local copy of a post image, or null when it could not be had.</summary>
    Task<string?> GetImageAsync(Uri source, CancellationToken cancellationToken = default);
}
