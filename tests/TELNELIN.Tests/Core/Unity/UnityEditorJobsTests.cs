/*
 * Runs each Unity-facing Core service end to end against the editor that StandInEditor starts.
 * Each test builds a fresh StandInEditor and resolves its service with Get. It runs one job under
 * the shared Patience limit, then checks the project that Stored returns and the bridge method
 * names that BridgeMethods recorded. The bridge log goes to the test output before any assertion,
 * so a failing run still shows what the editor was asked. Tests that need an avatar in the scene
 * pass WithBase to Create.
 */
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Wardrobe;
using Xunit;
using Xunit.Abstractions;

namespace TELNELIN.Tests.Core.Unity;

/// <summary>
/// The Unity-side jobs, each from its Core service as AddTelnelinCore joins it, against the Unity Editor
/// stand-in found through the settings' editor path. Each test writes the bridge requests the stand-in
/// answered to the test output.
/// </summary>
[Collection(UnityEditorStandInCollection.Name)]
public sealed class UnityEditorJobsTests(ITestOutputHelper output)
{
    /// <summary>
    /// Every awaited job is bounded with WaitAsync, so a hung editor or bridge fails the test with
    /// a TimeoutException after two minutes instead of stalling the run.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(2);

    [Fact]
    public async Task Opening_a_project_starts_the_editor_and_its_bridge_answers_for_it()
    {
        // await using disposes the StandInEditor when the test ends, even when an assertion
        // throws.
        await using var unity = StandInEditor.Create();

        var session = await unity.Get<IUnityEditorHost>().StartAsync(unity.ProjectPath)
            .WaitAsync(Patience);
        var hello = await unity.Get<IUnityBridgeClient>().HelloAsync();

        output.WriteLine(unity.BridgeLog());
        // Matching the process id from StartAsync with the one that Hello reports shows that the
        // bridge answering is the editor this host started.
        Assert.Equal(session.ProcessId, hello.ProcessId);
        Assert.Equal(unity.Project.Name, hello.ProjectName);
        Assert.Equal(unity.Get<KnownGoodVersions>().Unity.Version, hello.UnityVersion);
        Assert.True(unity.Get<IUnityEditorHost>().IsTrackedEditorAlive(unity.ProjectPath));
    }

    [Fact]
    public async Task Wearing_an_outfit_on_a_project_that_does_not_exist_is_refused_before_the_editor_starts()
    {
        await using var unity = StandInEditor.Create();

        // Fresh GUIDs name a project and an asset that nobody created, so the wardrobe must refuse
        // before doing any Unity work.
        var refusal = await Assert.ThrowsAsync<WardrobeException>(() =>
            unity.Get<IWardrobeService>().ApplyOutfitAsync(Guid.NewGuid(), Guid.NewGuid()));

        output.WriteLine(refusal.Message);
        Assert.Equal(WardrobeError.ProjectNotProvisioned, refusal.Error);
        // Neither a tracked editor nor any bridge call may be left behind, which shows the check
        // runs before the editor would start.
        Assert.False(unity.Get<IUnityEditorHost>().IsTrackedEditorAlive(unity.ProjectPath));
        Assert.Empty(unity.BridgeMethods());
    }

    [Fact]
    public async Task Wearing_a_base_and_then_an_outfit_from_the_library_imports_each_and_places_it_in_the_scene()
    {
        await using var unity = StandInEditor.Create();
        var body = unity.AddToLibrary("Body", AssetCategory.Base);
        var jacket = unity.AddToLibrary("Jacket", AssetCategory.Outfit);
        var wardrobe = unity.Get<IWardrobeService>();

        // The base is applied first and the outfit second; each apply imports one package, hence
        // the count of two importPackage calls below.
        await wardrobe.ApplyBaseAsync(unity.Project.Id, body.Id).WaitAsync(Patience);
        var worn = await wardrobe.ApplyOutfitAsync(unity.Project.Id, jacket.Id).WaitAsync(Patience);

        output.WriteLine(unity.BridgeLog());
        Assert.True(File.Exists(Path.Combine(unity.ProjectPath, "Assets", "Jacket", "Jacket.prefab")));
        var stored = unity.Stored();
        Assert.Equal("Body", stored.BaseInstanceName);
        Assert.Contains(stored.AppliedOutfits, a => a.AssetId == jacket.Id);
        Assert.Equal(2, unity.BridgeMethods().Count(m => m == "importPackage"));
        Assert.NotNull(worn);
    }

    [Fact]
    public async Task Changing_a_material_colour_previews_it_on_the_live_material_then_commits_it_with_a_sync()
    {
        await using var unity = StandInEditor.Create(WithBase);
        var customization = unity.Get<ICustomizationService>();
        var red = new MaterialCustomization
        {
            RendererPath = "Body",
            RendererName = "Body",
            Slot = 0,
            OriginalMaterialPath = "Assets/Avatar/Body.mat",
            Colors = [new MaterialColorEntry { Name = "_Color", Hex = "#FF000080" }],
        };

        // The materials panel reads the avatar's materials first, which opens the project in the editor.
        await customization.GetMaterialsAsync(unity.Project.Id).WaitAsync(Patience);
        // The preview goes to the live material only, UpsertMaterialCustomization stores the
        // entry, and only SyncMaterialsAsync commits it through the bridge.
        var preview = await customization.PreviewMaterialsAsync(unity.Project.Id, [red]).WaitAsync(Patience);
        customization.UpsertMaterialCustomization(unity.Project.Id, red);
        var synced = await customization.SyncMaterialsAsync(unity.Project.Id).WaitAsync(Patience);

        output.WriteLine(unity.BridgeLog());
        Assert.Equal(MaterialPreviewOutcome.Applied, preview);
        // The colour must reach the bridge as JSON keyed by property name, with its hex including
        // the alpha byte.
        Assert.Contains("\"colors\":{\"_Color\":\"#FF000080\"}", unity.BridgeLog(), StringComparison.Ordinal);
        Assert.Contains("syncMaterialOverrides", unity.BridgeMethods());
        var stored = unity.Stored();
        // Equal revisions mean the sync marked the stored customizations as synced.
        Assert.Equal(stored.MaterialsRevision, stored.MaterialsSyncedRevision);
        // The stand-in's avatar lists no renderers, so the sync drops the entry as one on a slot the avatar lacks.
        Assert.Equal(["Body [0]"], synced.PrunedEntries);
    }

    [Fact]
    public async Task Adding_a_toggle_and_syncing_builds_it_into_the_avatar_menu()
    {
        await using var unity = StandInEditor.Create(WithBase);
        var toggles = unity.Get<IToggleService>();

        toggles.AddToggle(unity.Project.Id, new AbilityToggle
        {
            Name = "Smile",
            Kind = ToggleKind.Toggle,
            Blendshapes = [new AbilityBlendshape { Name = "Smile", Value = 100 }],
        });
        // AddToggle only stores the toggle and marks the abilities dirty; the sync below is what
        // clears the flag.
        Assert.True(unity.Stored().AbilitiesDirty);
        var result = await toggles.SyncAsync(unity.Project.Id).WaitAsync(Patience);

        output.WriteLine(unity.BridgeLog());
        Assert.Contains("syncToggles", unity.BridgeMethods());
        Assert.Contains("\"Smile\"", unity.BridgeLog(), StringComparison.Ordinal);
        Assert.False(unity.Stored().AbilitiesDirty);
        Assert.NotNull(result);
    }

    [Fact]
    public async Task Entering_and_leaving_the_avatar_test_starts_and_stops_the_editor_session()
    {
        await using var unity = StandInEditor.Create(WithBase);
        var test = unity.Get<IAvatarTestService>();
        var bridge = unity.Get<IUnityBridgeClient>();

        await test.StartAsync(unity.Project.Id).WaitAsync(Patience);
        var during = await bridge.GetAvatarTestStatusAsync();
        await test.StopAsync().WaitAsync(Patience);
        var after = await bridge.GetAvatarTestStatusAsync();

        output.WriteLine(unity.BridgeLog());
        Assert.Equal(BridgeTestState.Ready, during.State);
        Assert.Equal(BridgeTestState.Idle, after.State);
        // Where keeps the recorded order, so this checks that testStart came before testStop and
        // that each was sent exactly once.
        Assert.Equal(["testStart", "testStop"], unity.BridgeMethods().Where(m => m is "testStart" or "testStop"));
    }

    [Fact]
    public async Task A_first_upload_is_planned_as_a_full_build_and_the_build_and_upload_runs_to_its_end()
    {
        await using var unity = StandInEditor.Create(WithBase);
        var upload = unity.Get<IAvatarUploadService>();

        // The plan is taken before any upload, so the project has never been uploaded and a full
        // build is expected, not a details-only update.
        var plan = upload.PlanUpload(unity.Project.Id);
        var result = await upload.UploadAsync(unity.Project.Id,
            new AvatarUploadOptions(Name: "Avatar", CopyrightAttested: true)).WaitAsync(Patience);

        output.WriteLine(unity.BridgeLog());
        Assert.False(plan.DetailsOnly);
        Assert.Equal(UploadPlanReason.NeverUploaded, plan.Reason);
        Assert.Equal(AvatarUploadOutcome.Succeeded, result.Outcome);
        Assert.Contains("buildAndUpload", unity.BridgeMethods());
        Assert.False(upload.IsUploading);
    }

    /// <summary>The project as wearing its base leaves it: the avatar's instance is in the scene.</summary>
    private static void WithBase(AvatarProject project) => project.BaseInstanceName = "Avatar";
}
