using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>
/// Reads a store page's title ("Product - Shop - BOOTH", "Product | Gumroad") for the product
/// name in it.
/// </summary>
public static partial class StorePageTitle
{
    /// <summary>The product part, one or two segments, then the store's name.</summary>
    [GeneratedRegex(@"^\s*(?<product>.+?)\s+[-|–—]\s+(?:.+?\s+[-|–—]\s+)?(?:BOOTH|Jinxxy|Gumroad|Payhip|Sellfy)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PageTitlePattern();

    /// <summary>Whether the name is a store page's title rather than a product or file name.</summary>
    public static bool IsPageTitle(string? name)
        => !string.IsNullOrWhiteSpace(name) && PageTitlePattern().IsMatch(name);

    /// <summary>
    /// The product name a page title carries; any other name, trimmed; empty for none.
    /// </summary>
    public static string ProductName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;
        var match = PageTitlePattern().Match(name);
        return match.Success ? match.Groups["product"].Value.Trim() : name.Trim();
    }
}
