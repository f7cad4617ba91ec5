namespace TELNELIN.Core.News;

/// <summary>
/// Where the news feed is fetched from at runtime. Resolution order:
/// <see cref="OverrideVariable"/> environment variable, then <see cref="DefaultFeedBase"/>.
/// </summary>
public sealed record NewsFeedOptions
{
  /// <summary>
  /// Built-in default feed root.
  /// </summary>
  public static readonly Uri DefaultFeedBase = new("https://news-feed.example/");

  /// <summary>
  /// Environment variable that, when set and non-empty, overrides the feed root at runtime.
  /// </summary>
  public const string OverrideVariable = "TELNELIN_NEWS_FEED";

  public NewsFeedOptions()
  {
    string? overrideValue = Environment.GetEnvironmentVariable(OverrideVariable);
    // An empty variable counts as unset and falls back to the default; any non-empty value is used
    // as given, without checking it is a URI.
    FeedBase = overrideValue is { Length: > 0 } ? overrideValue : DefaultFeedBase.AbsoluteUri;
    // Resolved against the application's base directory, not the working directory, so bundled
    // news is found wherever the process is started from.
    BundledDirectory = Path.Combine(AppContext.BaseDirectory, "Assets", "News");
  }

  /// <summary>
  /// Absolute URI of the feed root.
  /// </summary>
  public string FeedBase { get; init; }

  /// <summary>
  /// Directory of bundled news documents shipped with the application.
  /// </summary>
  public string BundledDirectory { get; init; }
}
