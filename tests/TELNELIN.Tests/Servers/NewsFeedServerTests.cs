using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.News;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Servers;

/// <summary>
/// The news overlay's feed, joined as AddTelnelinCore joins it. The feed is read live only over
/// https or from a local folder (its dev/test mode); the folder stands in for the feed server here.
/// </summary>
public sealed class NewsFeedServerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-news-").FullName;

    private string FeedFolder => Directory.CreateDirectory(Path.Combine(_root, "feed")).FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private ServiceProvider Start(string feedBase)
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
        services.AddSingleton(new NewsFeedOptions
        {
            FeedBase = feedBase,
            BundledDirectory = Directory.CreateDirectory(Path.Combine(_root, "bundle")).FullName,
        });
        services.AddTelnelinCore();
        return services.BuildServiceProvider();
    }

    private const string GoodFeed = """
        {"schema":1,"posts":[
          {"id":"r1","kind":"release","version":"1.1.0","date":"2026-11-02","title":"1.1","summary":"Released","blocks":[]},
          {"id":"b1","kind":"release","version":"1.2.0-beta","channel":"beta","date":"2026-12-01","title":"1.2 beta","summary":"","blocks":[{"t":"p","runs":[{"text":"Try it"}]}]}
        ]}
        """;

    [Fact]
    public async Task Posts_are_read_from_the_feed_and_kept_for_a_start_without_it()
    {
        File.WriteAllText(Path.Combine(FeedFolder, "news.json"), GoodFeed);
        using (var first = Start(FeedFolder))
        {
            var feed = first.GetRequiredService<INewsFeed>();
            Assert.Equal(["r1"], (await feed.GetPostsAsync(NewsLocale.English, includeBeta: false)).Select(p => p.Id));
            Assert.Equal(["b1", "r1"], (await feed.GetPostsAsync(NewsLocale.English, includeBeta: true)).Select(p => p.Id));
        }

        // The next start cannot reach the feed: the posts come from the cache the first start wrote.
        using var offline = Start(Path.Combine(_root, "gone"));
        var cached = await offline.GetRequiredService<INewsFeed>().GetPostsAsync(NewsLocale.English, includeBeta: true);
        Assert.Equal(["b1", "r1"], cached.Select(p => p.Id));
    }

    [Fact]
    public async Task A_feed_that_does_not_parse_keeps_the_last_good_posts()
    {
        var live = Path.Combine(FeedFolder, "news.json");
        File.WriteAllText(live, GoodFeed);
        using (var first = Start(FeedFolder))
        {
            await first.GetRequiredService<INewsFeed>().GetPostsAsync(NewsLocale.English, includeBeta: true);
        }

        File.WriteAllText(live, "<html>captive portal</html>");
        using var broken = Start(FeedFolder);
        var posts = await broken.GetRequiredService<INewsFeed>().GetPostsAsync(NewsLocale.English, includeBeta: true);
        Assert.Equal(["b1", "r1"], posts.Select(p => p.Id));
        // The page was not cached over the good feed.
        Assert.Equal(GoodFeed, File.ReadAllText(
            Path.Combine(broken.GetRequiredService<AppPaths>().NewsCacheDirectory, "news.en.json")));
    }

    [Fact]
    public async Task An_image_the_feed_host_does_not_answer_for_is_null()
    {
        // Nothing listens on port 1, so the image fetch fails as it does offline.
        using var offline = Start("https://127.0.0.1:1/");
        Assert.Null(await offline.GetRequiredService<INewsFeed>().GetImageAsync(new Uri("https://127.0.0.1:1/img/cover.png")));
    }
}
