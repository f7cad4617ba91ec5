using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.News;

/// <summary>Shipped with the launcher, refreshed when a fetch succeeds, and sticky across launches.</summary>
public sealed class NewsFeed : INewsFeed
{
    /// <summary>The <c>schema</c> this parser reads; another value keeps the last good feed rather than guessing.</summary>
    public const int SupportedSchema = 1;

    /// <summary>The whole request, body included, gets this long.</summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    /// <summary>The whole file is parsed in memory; this only bounds a hostile or broken feed, never a real one.</summary>
    private const long MaxFeedBytes = 4L * 1024 * 1024;

    /// <summary>One image in a post, capped so that a misbehaving feed cannot blow out the cache.</summary>
    private const long MaxImageBytes = 5L * 1024 * 1024;

    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".webp", ".gif"];

    private readonly HttpClient _http;
    private readonly AppPaths _paths;
    private readonly NewsFeedOptions _options;
    private readonly Lock _gate = new();

    // One load per locale for this session, guarded by _gate.
    private readonly Dictionary<NewsLocale, Task<Loaded>> _session = [];

    public NewsFeed(AppPaths paths, NewsFeedOptions options)
        : this(new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false }), paths, options) { }

    public NewsFeed(HttpClient http, AppPaths paths, NewsFeedOptions options)
    {
        _http = http;
        _paths = paths;
        _options = options;
    }

    public async Task<IReadOnlyList<NewsPost>> GetPostsAsync(
        NewsLocale locale, bool includeBeta, CancellationToken cancellationToken = default)
    {
        Task<Loaded>? load;
        lock (_gate)
        {
            if (!_session.TryGetValue(locale, out load))
            {
                // The load takes no caller token, so one caller cancelling can never fault the
                // task that every caller of this locale shares.
                load = LoadAsync(locale);
                _session[locale] = load;
            }
        }
        // WaitAsync abandons only this caller's wait. The shared load keeps running and stays in
        // the session map for the other callers.
        var loaded = await load.WaitAsync(cancellationToken).ConfigureAwait(false);

        // Failures are never sticky, so the next open retries the network first. A half-failed load —
        // live fetch down but a feed already served from disk — is still a failure: pinning it would
        // leave Live false and pay a second copy of the disk parse on every open until restart.
        if (!loaded.Live)
        {
            // Remove only if the entry is still this load, so a newer load that another caller has
            // already started is not evicted.
            lock (_gate)
                if (_session.TryGetValue(locale, out var pinned) && ReferenceEquals(pinned, load))
                    _session.Remove(locale);
        }

        // The session keeps every post, beta included. The beta filter runs per call, so callers
        // asking for and without beta share one load.
        return includeBeta ? loaded.Posts : [.. loaded.Posts.Where(p => !p.BetaOnly)];
    }

    private async Task<Loaded> LoadAsync(NewsLocale locale)
    {
        // Fetch first, then try the cache only if the fetch came back empty. Reading the file up
        // front cost a disk round trip and a tokeniser pass on every open that already had the feed
        // in hand — at 4 MB that is a measurable stretch of the main thread, all to discard the
        // result. The cache exists to paint something while the fetch is in flight or offline, so
        // it belongs on the offline branch alone.
        var live = await FetchLiveAsync(locale).ConfigureAwait(false);
        // The cache is read only when live is null. A live feed that parses to zero posts still
        // wins over a fuller cache.
        var newer = live ?? Parse(TryReadFile(CacheFile(locale)), "cache");
        var bundled = Parse(TryReadFile(Path.Combine(_options.BundledDirectory, BundledFileName(locale))), "bundle");

        // Bundle underneath, live feed on top: a board that is switched off online never goes blank.
        return new Loaded(Merge(newer, bundled), Live: live is not null);
    }

    private sealed record Loaded(IReadOnlyList<NewsPost> Posts, bool Live);

    /// <summary>One copy per id, the primary list winning over the fallback, newest order key first.</summary>
    internal static IReadOnlyList<NewsPost> Merge(IReadOnlyList<NewsPost> primary, IReadOnlyList<NewsPost> fallback)
    {
        var byId = new Dictionary<string, NewsPost>(StringComparer.Ordinal);
        // Primary comes first and TryAdd keeps the first copy, so a live or cached post replaces a
        // bundled post with the same id.
        foreach (var post in primary.Concat(fallback))
            byId.TryAdd(post.Id, post);
        return [.. byId.Values.OrderByDescending(p => p.OrderKey, StringComparer.Ordinal)];
    }

    private async Task<IReadOnlyList<NewsPost>?> FetchLiveAsync(NewsLocale locale)
    {
        // Japanese lives in a subfolder of the feed, while the cache and bundle use a flat
        // news.ja.json name.
        var file = locale == NewsLocale.Japanese ? "ja/news.json" : "news.json";

        // Remote https by default; an absolute path is the whole of dev/test mode (Development.md).
        string? raw;
        if (Uri.TryCreate(_options.FeedBase, UriKind.Absolute, out var feed)
            && feed.Scheme == Uri.UriSchemeHttps)
        {
            raw = await GetTextAsync(new Uri(WithSlash(feed), file)).ConfigureAwait(false);
        }
        else
        {
            // A relative path or a non-https URL gives no live feed at all, so the cache and
            // bundle serve alone.
            raw = Path.IsPathFullyQualified(_options.FeedBase)
                ? TryReadFile(Path.Combine(_options.FeedBase, file.Replace('/', Path.DirectorySeparatorChar)))
                : null;
        }

        if (raw is null || ParseFeed(raw, "live") is not { } posts) return null;

        // Cache only parseable bytes so a proxy splash page can never be
        // served as the network that the next open falls back to.
        TryWriteAtomic(CacheFile(locale), Encoding.UTF8.GetBytes(raw));
        return posts;
    }

    private async Task<string?> GetTextAsync(Uri url)
    {
        try
        {
            using var cts = new CancellationTokenSource(Timeout);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                .ConfigureAwait(false);
            // The feed is a static file. A redirect anywhere in it is off-pattern and refused.
            if (!response.IsSuccessStatusCode) return null;

            // The declared length is an early exit only. A chunked or lying response is still
            // stopped by ReadCappedAsync.
            if (response.Content.Headers.ContentLength is { } declared && declared > MaxFeedBytes) return null;

            var bytes = await ReadCappedAsync(response.Content, MaxFeedBytes, cts.Token).ConfigureAwait(false);
            return bytes is null ? null : Encoding.UTF8.GetString(bytes);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// One cached image for a post, fetched only over https from the feed's own host and stored
    /// under the user's news cache; anything else gets null.
    /// </summary>
    public async Task<string?> GetImageAsync(Uri source, CancellationToken cancellationToken = default)
    {
        if (!IsOwnHost(source))
            return null;

        var extension = Path.GetExtension(source.AbsolutePath).ToLowerInvariant();
        if (!ImageExtensions.Contains(extension)) return null;

        // Keyed by the whole URL, not just the last path segment, so a maintainer may republish
        // the same filename under a new URL without the user's cache serving stale bytes.
        var cached = Path.Combine(ImagesDirectory, ImageKey(source) + extension);
        // The same URL always hashes to the same file, so a hit skips the network entirely.
        if (File.Exists(cached)) return cached;

        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(Timeout);
            using var response = await _http.GetAsync(source, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;
            if (response.Content.Headers.ContentLength is { } declared && declared > MaxImageBytes) return null;

            var bytes = await ReadCappedAsync(response.Content, MaxImageBytes, cts.Token).ConfigureAwait(false);
            return bytes is not null && TryWriteAtomic(cached, bytes) ? cached : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException
                                   || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            return null;
        }
    }

    private bool IsOwnHost(Uri source)
    {
        // When FeedBase is a local folder or not https, images still come only from the default
        // feed's host.
        var ownHost = Uri.TryCreate(_options.FeedBase, UriKind.Absolute, out var feed)
                      && feed.Scheme == Uri.UriSchemeHttps
            ? feed.Host
            : NewsFeedOptions.DefaultFeedBase.Host;
        return source.Scheme == Uri.UriSchemeHttps
               && string.Equals(source.Host, ownHost, StringComparison.OrdinalIgnoreCase);
    }

    private string ImagesDirectory => Directory.CreateDirectory(
        Path.Combine(_paths.NewsCacheDirectory, "images")).FullName;

    /// <summary>
    /// 32 hex characters are the first 128 bits of the SHA-256 digest, enough to keep distinct URLs
    /// apart in file names.
    /// </summary>
    private static string ImageKey(Uri source) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(source.AbsoluteUri))).Substring(0, 32);

    private string CacheFile(NewsLocale locale) =>
        Path.Combine(_paths.NewsCacheDirectory, BundledFileName(locale));

    private static string BundledFileName(NewsLocale locale) =>
        locale == NewsLocale.Japanese ? "news.ja.json" : "news.en.json";

    private static Uri WithSlash(Uri uri) =>
        uri.AbsoluteUri.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/");

    private static async Task<byte[]?> ReadCappedAsync(HttpContent content, long max, CancellationToken cancellationToken)
    {
        await using var stream = await content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        // 81920 bytes stays under the 85000-byte large object heap threshold.
        var chunk = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(chunk, cancellationToken).ConfigureAwait(false)) > 0)
        {
            // This rejects as soon as the running total would pass the cap, so at most max plus
            // one chunk is ever requested.
            if (buffer.Length + read > max) return null;
            buffer.Write(chunk, 0, read);
        }
        return buffer.ToArray();
    }

    private static string? TryReadFile(string path)
    {
        try { return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    private static bool TryWriteAtomic(string path, byte[] bytes)
    {
        // The temp file sits beside the target, so the Move is a rename in one directory, and
        // readers never see a half-written feed or image.
        var tmp = path + ".tmp";
        try
        {
            File.WriteAllBytes(tmp, bytes);
            File.Move(tmp, path, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    // -- parsing ---------------------------------------------------------------------------

    private static IReadOnlyList<NewsPost> Parse(string? json, string source)
        => json is null ? [] : ParseFeed(json, source) ?? (IReadOnlyList<NewsPost>)[];

    /// <summary>
    /// The whole feed or nothing: one malformed post is skipped without failing the rest, but a feed
    /// whose own envelope is wrong keeps whatever the launcher already has rather than guessing.
    /// </summary>
    internal static IReadOnlyList<NewsPost>? ParseFeed(string json, string source)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind is not JsonValueKind.Object
                || !root.TryGetProperty("schema", out var schema) || schema.ValueKind is not JsonValueKind.Number
                || !root.TryGetProperty("posts", out var items) || items.ValueKind is not JsonValueKind.Array)
                return null;
            // A non-integer or out-of-range schema fails TryGetInt32 and is treated like an
            // unknown version.
            if (!schema.TryGetInt32(out var version) || version != SupportedSchema) return null;

            var posts = new List<NewsPost>();
            foreach (var item in items.EnumerateArray())
                if (ReadPost(item) is { } post) posts.Add(post);
            return posts;
        }
        catch (Exception ex) when (ex is JsonException or FormatException or InvalidOperationException) { return null; }
    }

    private static NewsPost? ReadPost(JsonElement post)
    {
        if (post.ValueKind is not JsonValueKind.Object) return null;

        var id = Prop(post, "id");
        var title = Prop(post, "title");
        var summary = Prop(post, "summary");
        var date = Prop(post, "date");
        // A summary may be empty but must be present. Id and title must be non-empty, and the date
        // must be exact yyyy-MM-dd.
        if (id is not { Length: > 0 } || title is not { Length: > 0 } || summary is null
            || !DateOnly.TryParseExact(date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var day)
            || !post.TryGetProperty("blocks", out var blocksElement) || blocksElement.ValueKind is not JsonValueKind.Array)
            return null;

        var kind = Prop(post, "kind") switch
        {
            "release" => NewsPostKind.Release,
            "announcement" => NewsPostKind.Announcement,
            _ => (NewsPostKind?)null,
        };
        if (kind is null) return null;    // an unknown kind has no styling (schema rule)

        var cover = Https(Prop(post, "cover"));
        // Alt text is kept only when the cover passed the https check, so a post never carries alt
        // text for a missing image.
        return new NewsPost(id, kind.Value, Prop(post, "version"), Prop(post, "channel") == "beta",
            day, title, summary, cover, cover is null ? null : Prop(post, "coverAlt"),
            [.. blocksElement.EnumerateArray().Select(ReadBlock).OfType<NewsBlock>()]);
    }

    /// <summary>An unknown or malformed block vanishes on its own, not its siblings (schema rule).</summary>
    private static NewsBlock? ReadBlock(JsonElement block)
    {
        if (block.ValueKind is not JsonValueKind.Object) return null;

        switch (Prop(block, "t"))
        {
            case "h":
                return new NewsHeading(
                    block.TryGetProperty("level", out var level) && level.TryGetInt32(out var value)
                        ? Math.Clamp(value, 2, 3) : 2,
                    Runs(block, "runs"));
            case "p":
                return new NewsParagraph(Runs(block, "runs"));
            case "ul":
            case "ol":
                if (!block.TryGetProperty("items", out var items) || items.ValueKind is not JsonValueKind.Array)
                    return null;
                return new NewsList(Prop(block, "t") == "ol",
                    [.. items.EnumerateArray().Select(RunList)]);
            case "img":
                Uri? src = Https(Prop(block, "src"));
                // A non-https or unparseable src drops the image block. Missing alt text becomes
                // an empty string.
                return src is null ? null : new NewsImage(src, Prop(block, "alt") ?? "");
            default:
                return null;   // an unknown type is skipped, and the rest of the post flows on
        }
    }

    private static IReadOnlyList<NewsRun> Runs(JsonElement parent, string property) =>
        parent.TryGetProperty(property, out var runs) ? RunList(runs) : [];

    private static IReadOnlyList<NewsRun> RunList(JsonElement runs)
    {
        if (runs.ValueKind is not JsonValueKind.Array) return [];

        var list = new List<NewsRun>();
        foreach (var run in runs.EnumerateArray())
        {
            if (run.ValueKind is not JsonValueKind.Object) continue;
            var text = Prop(run, "text");
            if (text is not null)
                list.Add(new NewsRun(text, Flag(run, "b"), Flag(run, "i"), Https(Prop(run, "href"))));
        }
        return list;
    }

    private static string? Prop(JsonElement element, string property) =>
        element.TryGetProperty(property, out var value) && value.ValueKind is JsonValueKind.String
            ? value.GetString() : null;

    private static bool Flag(JsonElement element, string property) =>
        element.TryGetProperty(property, out var value) && value.ValueKind is JsonValueKind.True;

    private static Uri? Https(string? value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps ? uri : null;
}
