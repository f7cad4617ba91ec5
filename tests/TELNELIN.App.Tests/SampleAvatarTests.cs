using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Samples;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.App.Tests;

/// <summary>
/// The first-run tour's samples, shipped beside the program as Assets/Sample, taken into the library
/// through the App's own container by the calls OnboardingTourController.StartAsync makes.
/// </summary>
[Collection(AppContainerTests.Collection)]
public sealed class SampleAvatarTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("telnelin-samples-").FullName;

    public SampleAvatarTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);

    public void Dispose() => Directory.Delete(_home, recursive: true);

    private static async Task<(Asset? Base, Asset? Outfit)> StartTourAsync(ISampleAvatarService samples) =>
        (await samples.EnsureBaseImportedAsync(), await samples.EnsureOutfitImportedAsync());

    [Fact]
    public async Task The_tour_imports_the_shipped_base_and_hat_once_with_their_thumbnails()
    {
        Guid[] first;
        using (var services = AppContainerTests.ConfigureServices())
        {
            Assert.True(services.GetRequiredService<ISampleAvatarService>().BaseAvailable);
            var (otto, hat) = await StartTourAsync(services.GetRequiredService<ISampleAvatarService>());
            Assert.Equal(("Otto", AssetCategory.Base), (otto!.Name, otto.Category));
            Assert.Equal(("Traffic Cone Hat", AssetCategory.Outfit), (hat!.Name, hat.Category));
            first = [otto.Id, hat.Id];

            // Each carries its prefab, so the Studio's cards offer Apply base and wear at once.
            Assert.Equal("Assets/otto_avatar/otto_avatar.prefab", otto.Detection!.MainPrefabPath);
            Assert.Equal("Assets/traffic_cone_hat/traffic_cone_hat.prefab", hat.Detection!.MainPrefabPath);
            var strings = services.GetRequiredService<ILocalizedStrings>();
            Assert.Equal(Visibility.Visible, new WardrobeAssetViewModel(otto, strings) { AvatarSelected = true }.ApplyBaseVisibility);
            Assert.Equal(Visibility.Visible, new WardrobeAssetViewModel(hat, strings) { AvatarSelected = true, AvatarHasBase = true }.ApplyVisibility);
        }

        // A second start (the App started again, the tour replayed) finds both and imports nothing.
        using (var services = AppContainerTests.ConfigureServices())
        {
            var (otto, hat) = await StartTourAsync(services.GetRequiredService<ISampleAvatarService>());
            Assert.Equal(first, new[] { otto!.Id, hat!.Id });
            var assets = services.GetRequiredService<IAssetRepository>().GetAll();
            Assert.Equal(first.ToHashSet(), assets.Select(a => a.Id).ToHashSet());
            Assert.All(assets, a => Assert.True(File.Exists(a.ThumbnailPath)));
            Assert.Equal(2, services.GetRequiredService<IImportItemRepository>().GetAll().Count);

            // An install without the files makes no offer and imports nothing.
            var missing = ActivatorUtilities.CreateInstance<SampleAvatarService>(services,
                new SampleAvatarBundleOptions { Directory = Path.Combine(_home, "no-samples") });
            Assert.False(missing.BaseAvailable);
            Assert.Null(await missing.EnsureBaseImportedAsync());
        }
    }
}
