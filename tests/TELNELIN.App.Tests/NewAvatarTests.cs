/*
 * Creates two new avatars through ProjectsViewModel in the App's own container, starting on a
 * machine with no Unity editor. The settings point the Hub and vrc-get paths at executables copied
 * beside the tests, and a Hub config file under XDG_CONFIG_HOME says where editors get installed.
 * After provisioning, the test checks where the editor was installed, each project's health and
 * package versions, and that each project's editor answers the bridge hello with its own name and
 * process id. It then adds one standard socket to the first avatar. A finally block stops every
 * tracked editor whether the test passes or fails.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Xunit;
using Xunit.Abstractions;

namespace TELNELIN.App.Tests;

/// <summary>
/// Home's new avatar (HomePage.OnCreateDialogPrimaryClick -> RunProvisioningAsync -> ProjectsViewModel.CreateProjectAsync)
/// in the App's own container, on a machine with no Unity editor yet. Only the settings name the stand-ins: the Unity
/// Hub is the editor stand-in (its Hub mode) and vrc-get the vrc-get stand-in, both built beside the tests; the Hub's
/// user-data folder (XDG_CONFIG_HOME/UnityHub) names where it installs editors.
/// </summary>
[Collection(AppContainerTests.Collection)]
public sealed class NewAvatarTests(ITestOutputHelper output) : IDisposable
{
    /// <summary>
    /// Installing the editor and provisioning a project can take a long time, so every await here
    /// is capped at three minutes.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(3);

    private readonly string _home = Directory.CreateTempSubdirectory("telnelin-avatar-").FullName;

    /// <summary>
    /// An IOException is swallowed, so a file still in use under the folder does not fail a test
    /// that already passed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Directory.Delete(_home, recursive: true);
        }
        catch (IOException)
        {
        }
    }

    [Fact]
    public async Task New_avatars_install_the_editor_through_the_Hub_and_are_provisioned_listed_and_opened()
    {
        var hubData = Directory.CreateDirectory(Path.Combine(_home, "config", "UnityHub")).FullName;
        File.WriteAllText(Path.Combine(hubData, "secondaryInstallPath.json"), JsonSerializer.Serialize(Path.Combine(_home, "Hub", "Editor")));
        // Both variables must be set before the container is built below.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_home, "data")).FullName);
        using var services = (ServiceProvider)typeof(App)
            .GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, null)!;
        // The vrc-get file name depends on the OS: vrc-get.exe on Windows, and vrc-get with no
        // extension elsewhere.
        services.GetRequiredService<IAppSettingsService>().Update(s => s with
        {
            UnityHubPath = Path.Combine(AppContext.BaseDirectory, "UnityEditorStandIn", UnityEditorExecutable.FileName),
            VrcGetPath = Path.Combine(AppContext.BaseDirectory, "VrcGetStandIn", OperatingSystem.IsWindows() ? "vrc-get.exe" : "vrc-get"),
        });
        // Off Windows the ledger's recycle bin is not registered; the list reads nothing of it.
        var projects = OperatingSystem.IsWindows()
            ? services.GetRequiredService<ProjectsViewModel>()
            : ActivatorUtilities.CreateInstance<ProjectsViewModel>(services,
                ActivatorUtilities.CreateInstance<AssetLedgerService>(services, new NoRecycleBin()));
        // These known-good versions are the expected values for the editor path and for each
        // package version checked below.
        var versions = services.GetRequiredService<KnownGoodVersions>();
        var host = services.GetRequiredService<IUnityEditorHost>();
        // Each Hub checkpoint is recorded, and the callback returns a completed task, so
        // provisioning never waits for a person.
        var pauses = new List<UnityHubCheckpoint>();
        // The "0" format rounds the percent, so 42.7 is written as 43.
        var progress = new Progress<SetupProgress>(p => output.WriteLine($"{p.Stage} {p.Percent:0}"));
        // No editor is found before provisioning, which proves that the install below is what
        // provides one.
        Assert.Null(services.GetRequiredService<IEnvironmentService>().Check().Unity);

        try
        {
            foreach (var name in new[] { "Mika", "  Second Avatar  " })
            {
                await projects.CreateProjectAsync(name, projects.SuggestProjectPath(name), progress,
                    (checkpoint, _) => { pauses.Add(checkpoint); return Task.CompletedTask; }, CancellationToken.None).WaitAsync(Patience);
            }
            // ThrowsAnyAsync also accepts subclasses such as ArgumentNullException.
            await Assert.ThrowsAnyAsync<ArgumentException>(() =>
                projects.CreateProjectAsync("", projects.SuggestProjectPath(""), progress, (_, _) => Task.CompletedTask, CancellationToken.None));

            var editor = services.GetRequiredService<IUnityLocator>().FindRequired(versions);
            Assert.Equal(Path.Combine(_home, "Hub", "Editor", versions.Unity.Version, "Editor", UnityEditorExecutable.FileName), editor?.EditorExecutable);
            Assert.Null(UnityEditorIntegrity.MissingPart(editor!));
            // Order() sorts the names, so the check does not depend on the order the list holds
            // them in.
            Assert.Equal(["Mika", "Second Avatar"], projects.Projects.Select(p => p.Name).Order());
            foreach (var project in projects.Projects.Select(p => p.Project))
            {
                var path = project.UnityProjectPath!;
                Assert.True(services.GetRequiredService<IProjectDoctor>().Diagnose(path).IsHealthy);
                Assert.Equal(versions.VpmPackages["com.vrchat.avatars"], PackageVersion(path, "com.vrchat.avatars"));
                Assert.Equal(versions.UnityBridge.Version, PackageVersion(path, BridgePackageInstaller.PackageName));

                // Each project's editor is started, greeted and stopped before the next one
                // starts. The hello must carry the project's folder name and that session's
                // process id.
                var session = await host.StartAsync(path).WaitAsync(Patience);
                var hello = await services.GetRequiredService<IUnityBridgeClient>().HelloAsync();
                Assert.Equal((Path.GetFileName(path), session.ProcessId), (hello.ProjectName, hello.ProcessId));
                host.StopTrackedEditors();
            }

            // Standard sockets on the first avatar, once a base is on it: the configurator is installed through
            // vrc-get, then the editor is asked to add them.
            var repository = services.GetRequiredService<IAvatarProjectRepository>();
            // The avatar gets a base instance and is saved before sockets are requested, because
            // sockets go onto an avatar that has a base.
            var mika = repository.GetAll().Single(p => p.Name == "Mika");
            mika.BaseInstanceName = "Avatar";
            repository.Upsert(mika);
            // Only the first of AllNames is requested.
            var sockets = new StandardSocketSet { Names = [StandardSocketSet.AllNames[0]] };
            // The failure is captured instead of thrown, so that its message is logged and the
            // package and log checks still run before Assert.Null reports it.
            var failure = await Record.ExceptionAsync(() =>
                services.GetRequiredService<ICustomizationService>().AddStandardSocketsAsync(mika.Id, sockets).WaitAsync(Patience));

            output.WriteLine($"add standard sockets: {failure?.Message ?? "done"}");
            Assert.Equal(versions.OptionalVpmPackages["wholesomevr.sps-configurator"].Version, PackageVersion(mika.UnityProjectPath!, "wholesomevr.sps-configurator"));
            // The editor log must show an addStandardSockets request, which proves the call
            // reached the editor after the configurator package was installed.
            Assert.Contains("] <- addStandardSockets ", EditorLog(mika.UnityProjectPath!), StringComparison.Ordinal);
            Assert.Null(failure);
        }
        finally
        {
            // This runs even when an assertion fails, so no editor process is left running.
            host.StopTrackedEditors();
        }
    }

    /// <summary>
    /// This returns null when the package folder has no package.json. GetProperty throws
    /// KeyNotFoundException if the file has no version field.
    /// </summary>
    private static string? PackageVersion(string projectPath, string package)
    {
        var file = Path.Combine(projectPath, "Packages", package, "package.json");
        return File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("version").GetString() : null;
    }

    /// <summary>The editor stand-in's log: each bridge request it answered.</summary>
    private static string EditorLog(string projectPath) => string.Join('\n',
        Directory.GetFiles(Path.Combine(projectPath, "Logs"), "*.log").Select(file =>
        {
            // The shared read and delete access lets the log be read while the editor process may
            // still hold it open.
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd();
        }));

    /// <summary>
    /// This is used only off Windows, where the ledger's recycle bin is not registered. Any call to
    /// it throws.
    /// </summary>
    private sealed class NoRecycleBin : IRecycleBin
    {
        public void MoveToRecycleBin(string path) => throw new PlatformNotSupportedException();
    }
}
