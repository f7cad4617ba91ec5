using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Core.Unity;

/// <summary>
/// The editor install of Unity setup (IUnityInstaller as AddTelnelinCore joins it) through the Unity Hub stand-in
/// (the editor stand-in's Hub mode) that the settings' Hub path names, installing where the Hub's user-data folder
/// (XDG_CONFIG_HOME/UnityHub) says.
/// </summary>
[Collection(UnityEditorStandInCollection.Name)]
public sealed class UnitySetupTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-setup-").FullName;
    private readonly string? _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Environment.SetEnvironmentVariable("TELNELIN_HUB_QUIET", null);
        Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public async Task A_Hub_that_goes_quiet_raises_a_stall_keep_waiting_waits_on_and_retry_installs_again()
    {
        var hubData = Directory.CreateDirectory(Path.Combine(_root, "config", "UnityHub")).FullName;
        File.WriteAllText(Path.Combine(hubData, "secondaryInstallPath.json"), JsonSerializer.Serialize(Path.Combine(_root, "Hub", "Editor")));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        // The stand-in's first run goes quiet for a minute half-way through its download.
        var quiet = Path.Combine(_root, "quiet");
        File.WriteAllText(quiet, "60");
        Environment.SetEnvironmentVariable("TELNELIN_HUB_QUIET", quiet);
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "app")));
        services.AddTelnelinCore();
        services.AddSingleton(new SetupRetry { StallTimeout = TimeSpan.FromSeconds(2) });
        await using var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IAppSettingsService>().Update(s => s with
        {
            UnityHubPath = Path.Combine(AppContext.BaseDirectory, "UnityEditorStandIn", UnityEditorExecutable.FileName),
        });
        var stalls = Channel.CreateUnbounded<EditorInstallStall>();
        var progress = new Progress<SetupProgress>(p =>
        {
            if (p.Editor?.Stall is { } stall)
                stalls.Writer.TryWrite(stall);
        });

        var install = provider.GetRequiredService<IUnityInstaller>().EnsureEditorInstalledAsync(progress);
        var first = await stalls.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromMinutes(1));
        first.KeepWaiting();
        // Still the quiet run: it is asked about again, not restarted (a second run would not go quiet).
        var second = await stalls.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromMinutes(1));
        Assert.False(install.IsCompleted);
        second.Retry();
        await install.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal((EditorInstallPhase.Downloading, true), (first.Phase, first.CanRetry));
        Assert.True(second.Quiet >= TimeSpan.FromSeconds(2));
        var versions = provider.GetRequiredService<KnownGoodVersions>();
        Assert.Equal(Path.Combine(_root, "Hub", "Editor", versions.Unity.Version, "Editor", UnityEditorExecutable.FileName),
            provider.GetRequiredService<IUnityLocator>().FindRequired(versions)?.EditorExecutable);
    }
}
