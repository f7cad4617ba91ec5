namespace TELNELIN.Core.News;

/// <summary>Which language's feed is read.</summary>
public enum NewsLocale
{
    English,
    Japanese,
}
