using System.Text.RegularExpressions;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>Finds Booth product pages for a search text.</summary>
public interface IBoothProductSearch
{
    /// <summary>The product pages Booth's search lists for <paramref name="query"/>, in its order;
    /// empty when none or when the search could not be read.</summary>
    Task<IReadOnlyList<Uri>> SearchAsync(string query, CancellationToken cancellationToken = default);
}

/// <summary>Reads Booth's search result page and collects the product links on it.</summary>
public sealed partial class BoothProductSearch(HttpClient http) : IBoothProductSearch
{
    private static readonly Uri SearchBase = new("https://booth.pm/ja/search/");

    /// <inheritdoc />
    public async Task<IReadOnlyList<Uri>> SearchAsync(string query, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return [];
        }

        string html;
        try
        {
            html = await http.GetStringAsync(new Uri(SearchBase, Uri.EscapeDataString(query.Trim())), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is HttpRequestException
            || error is TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            return [];
        }

        var found = new List<Uri>();
        foreach (Match link in ItemLink().Matches(html))
        {
            if (Uri.TryCreate(link.Value, UriKind.Absolute, out var page)
                && StoreUrls.TryParseProductPage(page, out var store, out _) && store == AssetStore.Booth
                && !found.Contains(page))
            {
                found.Add(page);
            }
        }

        return found;
    }

    [GeneratedRegex(@"https://[a-z0-9.-]*booth\.pm/(?:[a-z-]+/)?items/\d+")]
    private static partial Regex ItemLink();
}
