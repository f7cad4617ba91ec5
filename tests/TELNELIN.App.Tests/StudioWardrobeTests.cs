using TELNELIN.App.ViewModels;
using TELNELIN.App.Views;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Tests.Core.Unity;
using TELNELIN.Tests.Detection;
using Xunit;
using Xunit.Abstractions;

namespace TELNELIN.App.Tests;

/// <summary>
/// The Studio's wardrobe over what the Library imported: Core and Detection joined as the App joins them, the
/// Unity Editor stand-in, and the rows picked by the wardrobe view model's and the Studio page's own filters
/// (their WinUI objects can't be built here).
/// </summary>
[Collection(UnityEditorStandInCollection.Name)]
public sealed class StudioWardrobeTests(ITestOutputHelper output)
{
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(2);

    [Fact]
    public async Task An_imported_base_and_outfit_are_listed_worn_and_taken_off_and_the_base_outlives_an_editor_restart()
    {
        await using var unity = StandInEditor.Create();
        var downloads = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(unity.ProjectPath))!, "downloads");
        var body = await ImportAsync(unity, Path.Combine(downloads, "Kitsune.unitypackage"), "Kitsune", avatar: true,
            ["Armature", "Hips", "Spine", "Head", "LeftUpperLeg", "RightUpperLeg", "LeftUpperArm", "RightUpperArm"]);
        var dress = await ImportAsync(unity, Path.Combine(downloads, "Summer Dress.unitypackage"), "SummerDress", avatar: false,
            ["Armature", "Hips", "Spine", "LeftUpperLeg", "RightUpperLeg", "Skirt_1"]);

        var rows = unity.Get<IAssetRepository>().GetAll().Where(a => WardrobeLibraryViewModel.Lists(a.Category)).ToList();
        var bases = rows.Where(a => StudioPage.ListsAsBase(a.Category)).Select(a => a.Name).ToList();
        var grid = rows.Where(a => StudioPage.ListsInWardrobe(a.Category)).Select(a => a.Name).ToList();
        output.WriteLine($"library rows: [{string.Join(", ", rows.Select(a => $"{a.Name} ({a.Category})"))}]; base list: [{string.Join(", ", bases)}]; wardrobe grid: [{string.Join(", ", grid)}]");
        Assert.Equal([body.Name], bases);
        Assert.Equal([dress.Name], grid);

        var wardrobe = unity.Get<IWardrobeService>();
        await wardrobe.ApplyBaseAsync(unity.Project.Id, body.Id).WaitAsync(Patience);
        await wardrobe.ApplyOutfitAsync(unity.Project.Id, dress.Id).WaitAsync(Patience);
        await wardrobe.RemoveOutfitAsync(unity.Project.Id, dress.Id).WaitAsync(Patience);
        Assert.Empty(unity.Stored().AppliedOutfits);

        // A new editor opens the project from its saved scene: wearing again finds the base there.
        unity.Get<IUnityEditorHost>().StopTrackedEditors();
        await wardrobe.ApplyOutfitAsync(unity.Project.Id, dress.Id).WaitAsync(Patience);

        output.WriteLine(unity.BridgeLog());
        Assert.Contains(unity.Stored().AppliedOutfits, o => o.AssetId == dress.Id);
    }

    /// <summary>The Library's import of a picked file, to its end: a package of one skinned model and its prefab.</summary>
    private static async Task<Asset> ImportAsync(StandInEditor unity, string file, string name, bool avatar, string[] bones)
    {
        var fbx = $"Assets/{name}/{name}.fbx";
        TestPackages.Write(file, new Dictionary<string, byte[]>
        {
            [fbx] = TestPackages.Fbx(bones, [], skinned: true),
            [$"Assets/{name}/{name}.prefab"] = TestPackages.Prefab(name, TestPackages.GuidOf(fbx), avatar),
        });
        var intake = unity.Get<IImportIntakeService>();
        var items = unity.Get<IImportItemRepository>();
        var settled = new TaskCompletionSource<ImportItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        intake.ItemActivityChanged += (_, e) =>
        {
            if (e.Activity == ImportActivity.None && items.Find(e.ItemId) is { Status: ImportStatus.Ready or ImportStatus.Failed } done)
                settled.TrySetResult(done);
        };
        intake.RecordManualImport(file);
        var item = await settled.Task.WaitAsync(Patience);
        Assert.Equal(ImportStatus.Ready, item.Status);
        return unity.Get<IAssetRepository>().Find(item.AssetId!.Value)!;
    }
}
