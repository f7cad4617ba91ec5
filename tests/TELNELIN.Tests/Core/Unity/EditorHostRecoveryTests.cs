using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Core.Unity;

/// <summary>
/// What UnityEditorHost asks before it launches the editor: the Unity recovery for a missing or broken editor,
/// and the low-disk prompt for a drive with too little room. The host is built from Core's container as
/// AddTelnelinCore joins it, with the App's optional parts handed in as the App's container hands them.
/// </summary>
[Collection(UnityEditorStandInCollection.Name)]
public sealed class EditorHostRecoveryTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(2);

    [Fact]
    public async Task A_missing_editor_is_reinstalled_and_one_missing_its_package_manager_server_repaired_through_the_recovery()
    {
        await using var unity = StandInEditor.Create();
        var settings = unity.Get<IAppSettingsService>();
        var versionFolder = Path.GetDirectoryName(Path.GetDirectoryName(settings.Current.UnityEditorPath))!;
        // The Hub stand-in installs where the Hub's user-data folder says: where the editor was.
        var config = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(versionFolder)))!, "config");
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(config, "UnityHub")).FullName, "secondaryInstallPath.json"),
            JsonSerializer.Serialize(Path.GetDirectoryName(versionFolder)));
        var userConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        settings.Update(s => s with
        {
            UnityHubPath = Path.Combine(AppContext.BaseDirectory, "UnityEditorStandIn", UnityEditorExecutable.FileName),
        });
        Directory.Delete(versionFolder, recursive: true);
        var recovery = new Recovery(unity.Get<IUnityInstaller>());
        var host = ActivatorUtilities.CreateInstance<UnityEditorHost>(unity.Services, recovery);
        try
        {
            var refused = await Assert.ThrowsAsync<BridgeException>(() => host.StartAsync(unity.ProjectPath));
            Assert.Equal(EditorStartReason.UnityMissing, refused.Reason);
            Assert.Equal(["reinstall"], recovery.Asked);

            recovery.Reinstalls = true;
            var session = await host.StartAsync(unity.ProjectPath).WaitAsync(Patience);
            Assert.Equal(["reinstall", "reinstall"], recovery.Asked);
            Assert.Equal(session.ProcessId, (await unity.Get<IUnityBridgeClient>().HelloAsync()).ProcessId);
            host.StopTrackedEditor(unity.ProjectPath);

            var editor = unity.Get<IUnityLocator>().FindRequired(unity.Get<KnownGoodVersions>())!;
            File.Delete(UnityEditorIntegrity.PackageManagerServerPath(editor));
            await host.StartAsync(unity.ProjectPath).WaitAsync(Patience);
            Assert.Equal(["reinstall", "reinstall", UnityEditorIntegrity.PackageManagerServer], recovery.Asked);
            Assert.Null(UnityEditorIntegrity.MissingPart(editor));
        }
        finally
        {
            host.StopTrackedEditors();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userConfig);
        }
    }

    [Fact]
    public async Task Opening_a_project_on_a_drive_with_too_little_room_asks_and_each_answer_does_as_it_says()
    {
        await using var unity = StandInEditor.Create();
        const long tooLittle = 100L * 1024 * 1024;
        var room = new FreeSpace();
        var prompt = new Prompt();
        var host = ActivatorUtilities.CreateInstance<UnityEditorHost>(unity.Services,
            prompt, room);
        try
        {
            // Cancel: the start fails as lowDisk with the shortfall, and no editor starts.
            room.Readings.Enqueue(tooLittle);
            prompt.Answers.Enqueue(EditorLowDiskAnswer.Cancel);
            var refused = await Assert.ThrowsAsync<BridgeException>(() => host.StartAsync(unity.ProjectPath));
            Assert.Equal(EditorStartReason.LowDisk, refused.Reason);
            Assert.Equal(tooLittle, refused.LowDisk!.FreeBytes);
            Assert.Equal(EditorDiskCheck.NeededBytes(unity.ProjectPath), refused.LowDisk.NeededBytes);
            Assert.False(host.IsTrackedEditorAlive(unity.ProjectPath));

            // Try again while the drive is still short asks again; Open anyway opens the project.
            room.Readings.Enqueue(tooLittle);
            room.Readings.Enqueue(tooLittle);
            prompt.Answers.Enqueue(EditorLowDiskAnswer.TryAgain);
            prompt.Answers.Enqueue(EditorLowDiskAnswer.OpenAnyway);
            await host.StartAsync(unity.ProjectPath).WaitAsync(Patience);
            Assert.Equal(3, prompt.Asked);
            Assert.True(host.IsTrackedEditorAlive(unity.ProjectPath));
            host.StopTrackedEditor(unity.ProjectPath);

            // The App's dialog answers its Try again as ClearAndContinue; room freed meanwhile opens the project.
            room.Readings.Enqueue(tooLittle);
            room.Readings.Enqueue(100L * 1024 * 1024 * 1024);
            prompt.Answers.Enqueue(EditorLowDiskAnswer.ClearAndContinue);
            await host.StartAsync(unity.ProjectPath).WaitAsync(Patience);
            Assert.Equal(4, prompt.Asked);
            Assert.True(host.IsTrackedEditorAlive(unity.ProjectPath));
            Assert.Empty(room.Readings);
        }
        finally
        {
            host.StopTrackedEditors();
        }
    }

    /// <summary>Answers as the App's repair dialog does (UnityRepairSession): removes a broken editor first, then
    /// installs the pinned one through the installer; a reinstall only once told to.</summary>
    private sealed class Recovery(IUnityInstaller installer) : IUnityMissingRecovery
    {
        public List<string> Asked { get; } = [];

        public bool Reinstalls { get; set; }

        public async Task<bool> TryReinstallAsync(CancellationToken cancellationToken)
        {
            Asked.Add("reinstall");
            if (Reinstalls)
                await installer.EnsureEditorInstalledAsync(cancellationToken: cancellationToken);
            return Reinstalls;
        }

        public async Task<bool> TryRepairBrokenAsync(UnityInstallation editor, string missingPart, CancellationToken cancellationToken)
        {
            Asked.Add(missingPart);
            await installer.RemoveBrokenEditorAsync(editor, cancellationToken);
            await installer.EnsureEditorInstalledAsync(cancellationToken: cancellationToken);
            return true;
        }
    }

    /// <summary>The free bytes each reading reports, in turn.</summary>
    private sealed class FreeSpace : IFreeSpaceReader
    {
        public Queue<long> Readings { get; } = new();

        public long? FreeBytes(string path) => Readings.Dequeue();
    }

    private sealed class Prompt : IEditorLowDiskPrompt
    {
        public Queue<EditorLowDiskAnswer> Answers { get; } = new();

        public int Asked { get; private set; }

        public Task<EditorLowDiskAnswer> AskAsync(DiskShortfall shortfall, CancellationToken cancellationToken)
        {
            Asked++;
            return Task.FromResult(Answers.Dequeue());
        }
    }
}
