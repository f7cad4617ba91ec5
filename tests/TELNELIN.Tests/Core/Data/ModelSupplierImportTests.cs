using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Detection;
using TELNELIN.Tests.Detection;
using Xunit;

namespace TELNELIN.Tests.Core.Data;

/// <summary>
/// Store downloads of one product taken into the library, with Core and Detection joined as the
/// App joins them: the package whose prefab lacks its model, then the package that ships the model.
/// </summary>
public sealed class ModelSupplierImportTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own scratch folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-supply-").FullName;

    public void Dispose()
    {
        // Cleanup is best effort: a file still held open must not turn a passed test into a
        // failure.
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    [Fact]
    public async Task Importing_a_model_only_package_after_its_companion_stores_the_supplier()
    {
        const string model = "Assets/Hat/Hat.fbx";
        var prefabs = TestPackages.Write(Path.Combine(_root, "downloads", "Hat.unitypackage"), new Dictionary<string, byte[]>
        {
            ["Assets/Hat/Hat.prefab"] = TestPackages.Prefab("Hat", TestPackages.GuidOf(model), avatarDescriptor: false),
        });
        var models = TestPackages.Write(Path.Combine(_root, "downloads", "Hat_Model.unitypackage"), new Dictionary<string, byte[]>
        {
            [model] = TestPackages.Fbx(["Hat"], [], skinned: true),
        });

        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
        services.AddTelnelinCore();
        services.AddTelnelinDetection();
        using var provider = services.BuildServiceProvider();
        var intake = provider.GetRequiredService<IImportIntakeService>();
        var items = provider.GetRequiredService<IImportItemRepository>();
        var assets = provider.GetRequiredService<IAssetRepository>();

        // Order matters: the prefab package must already be in the library, recorded as missing
        // its model, when the model package arrives.
        var needy = await DownloadAsync(intake, items, prefabs);
        Assert.Equal(PrefabHealth.MissingModel, needy.Detection!.HealthFor("Assets/Hat/Hat.prefab"));
        var supplier = await DownloadAsync(intake, items, models);

        // Read back from the repository, since `needy` is the item as it stood when its own import
        // settled, before the supplier came in.
        var stored = assets.Find(needy.AssetId!.Value)!.Detection!;
        var link = Assert.Single(stored.LinkedCompanions);
        Assert.Equal(supplier.AssetId, link.AssetId);
        // The link keeps the package file name, not the full download path.
        Assert.Equal("Hat_Model.unitypackage", link.PackagePath);
        Assert.Equal(model, link.ProbeAsset);
        Assert.True(link.SuppliesModels);
        Assert.Equal(PrefabHealth.Ok, stored.HealthFor("Assets/Hat/Hat.prefab"));
    }

    /// <summary>A download from the product's store page, done when its import's activity ends.</summary>
    private static async Task<ImportItem> DownloadAsync(IImportIntakeService intake, IImportItemRepository items, string file)
    {
        var page = new StorePageMetadata { Store = AssetStore.Booth, ProductId = "4242", Url = new Uri("https://booth.pm/items/4242") };
        // Continuations run asynchronously, so the awaiting test does not resume inside the event
        // handler on the thread raising it.
        var settled = new TaskCompletionSource<ImportItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<ImportItemActivityEventArgs> onActivity = (_, e) =>
        {
            // Activity goes back to None at other points too; only a Ready or Failed item ends the
            // wait, and Failed also ends it so the assert below reports it instead of a timeout.
            if (e.Activity == ImportActivity.None && items.Find(e.ItemId) is { Status: ImportStatus.Ready or ImportStatus.Failed } done)
                settled.TrySetResult(done);
        };
        intake.ItemActivityChanged += onActivity;
        intake.BeginBrowserDownload(file, page);
        intake.CompleteBrowserDownload(file, page);
        // A hung import fails the test after a minute rather than stalling the run.
        var item = await settled.Task.WaitAsync(TimeSpan.FromSeconds(60));
        // Unsubscribe so this handler does not also watch the next download's items.
        intake.ItemActivityChanged -= onActivity;

        Assert.Equal(ImportStatus.Ready, item.Status);
        return item;
    }
}
