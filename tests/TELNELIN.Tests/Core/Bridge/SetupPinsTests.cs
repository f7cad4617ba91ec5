using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Core.Bridge;

/// <summary>
/// The known-good pins Core ships, and the editor the locator picks from Unity Hub's folders, as
/// AddTelnelinCore joins them with the Unity sandbox (<see cref="UnitySandbox"/>) pointing the Hub's
/// folders at a scratch directory the test lays out.
/// </summary>
public sealed class SetupPinsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-setup-").FullName;

    public void Dispose()
    {
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    private ServiceProvider Start()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "app")));
        services.AddTelnelinCore();
        UnitySandbox.Use(services, Path.Combine(_root, "sandbox"));
        return services.BuildServiceProvider();
    }

    private static string Editor(string root, string version)
    {
        var executable = Path.Combine(root, version, "Editor", "Unity.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(executable)!);
        File.WriteAllText(executable, "");
        return executable;
    }

    [Fact]
    public void The_shipped_pins_load_with_what_their_users_look_up()
    {
        using var provider = Start();

        var versions = provider.GetRequiredService<KnownGoodVersions>();

        Assert.Matches(@"^\d+\.\d+\.\d+f\d+$", versions.Unity.Version);
        Assert.NotEmpty(versions.Unity.Revision);
        Assert.NotEmpty(versions.UnityBridge.Version);
        Assert.NotEmpty(versions.VpmPackages);
        // The optional packages the studio installs by id must be curated, or those jobs throw.
        Assert.True(versions.OptionalVpmPackages.ContainsKey(GoGoLocoPackage.PackageId));
        Assert.True(versions.OptionalVpmPackages.ContainsKey(StandardSocketSpecLists.ConfiguratorPackageId));
        // The project doctor repairs a manifest from this template and checks for the test framework.
        var template = JsonNode.Parse(KnownGoodVersions.LoadUnityManifestTemplate())!;
        Assert.NotNull(template["dependencies"]?["com.unity.test-framework"]);
    }

    [Fact]
    public void The_locator_picks_the_pinned_editor_from_the_hub_folders()
    {
        using var provider = Start();
        var pinned = provider.GetRequiredService<KnownGoodVersions>().Unity.Version;
        var sandbox = Path.Combine(_root, "sandbox");
        var editors = UnitySandbox.EditorRoot(sandbox);
        // The Hub's own folder holds another version, and a folder of the pinned name without an editor in it.
        Editor(editors, "2021.3.1f1");
        Directory.CreateDirectory(Path.Combine(editors, pinned));
        // The pinned editor sits in the custom install root the Hub remembers.
        var custom = Path.Combine(_root, "custom-editors");
        var expected = Editor(custom, pinned);
        Directory.CreateDirectory(UnitySandbox.HubDataDirectory(sandbox));
        File.WriteAllText(Path.Combine(UnitySandbox.HubDataDirectory(sandbox), "secondaryInstallPath.json"),
            JsonValue.Create(custom).ToJsonString());

        var locator = provider.GetRequiredService<IUnityLocator>();
        var found = locator.FindRequired(provider.GetRequiredService<KnownGoodVersions>());

        Assert.NotNull(found);
        Assert.Equal(pinned, found!.Version);
        Assert.Equal(Path.GetFullPath(expected), Path.GetFullPath(found.EditorExecutable));
        Assert.Equal(2, locator.ListInstalled().Count);
    }
}
