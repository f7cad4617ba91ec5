using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Stubs.LocalHttpStandIn;
using Xunit;

namespace TELNELIN.Tests.Servers;

/// <summary>A store page's product details, read by StoreMetadataFetcher as AddTelnelinCore joins it.</summary>
public sealed class StorePageServerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-store-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task A_product_page_gives_its_title_and_preview_image()
    {
        using var standIn = LocalHttpStandIn.Start(Path.Combine(_root, "server"));
        var page = Path.Combine(Directory.CreateDirectory(Path.Combine(standIn.FilesDirectory, "ja", "items")).FullName, "4242");
        File.WriteAllText(page, """
            <html><head><title>fallback</title>
            <meta property="og:title" content="Frill Dress &amp; Ribbon">
            <meta property="og:image" content="https://booth.pximg.net/c/4242/main.jpg">
            </head><body></body></html>
            """);
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
        services.AddSingleton(new HttpClient(new StoreStandInHandler(standIn.BaseUri)));
        services.AddTelnelinCore();
        using var sp = services.BuildServiceProvider();

        var preview = await sp.GetRequiredService<IStoreMetadataFetcher>()
            .FetchAsync(new Uri("https://booth.pm/ja/items/4242"));

        Assert.NotNull(preview);
        Assert.Equal(AssetStore.Booth, preview.Store);
        Assert.Equal("4242", preview.ProductId);
        Assert.Equal("Frill Dress & Ribbon", preview.Title);
        Assert.Equal(new Uri("https://booth.pximg.net/c/4242/main.jpg"), preview.ThumbnailUrl);
    }
}
