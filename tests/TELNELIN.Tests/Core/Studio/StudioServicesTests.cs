using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Wardrobe;
using Xunit;

namespace TELNELIN.Tests.Core.Studio;

/// <summary>
/// Core as AddTelnelinCore joins it, over a scratch data root: the container is whole, and the
/// rules the studio services decide on their own (wardrobe compatibility, toggle planning, upload
/// plan gates) hold without an editor.
/// </summary>
public sealed class StudioServicesTests : IDisposable
{
    /// <summary>
    /// The folder is not created here; Dispose deletes it if the services made it.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "telnelin-studio-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _services;

    /// <summary>The services AddTelnelinCore registers only on Windows.</summary>
    private static readonly Type[] WindowsOnly =
        [typeof(IAuthenticodeVerifier), typeof(IRecycleBin), typeof(IFolderLockInspector), typeof(ILockHolderCloser), typeof(IProjectLockProbe)];

    public StudioServicesTests()
    {
        // ValidateOnBuild checks at build time that every registration's constructor can be
        // satisfied. ValidateScopes rejects scoped services resolved from the root provider.
        _services = Core().BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
    }

    /// <summary>
    /// AddTelnelinCore over the scratch root. Off Windows, the services that take a Windows-only
    /// service as a required constructor argument are left out, as AddTelnelinCore says they can't be
    /// built there; everything else must build.
    /// </summary>
    private ServiceCollection Core()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(_root));
        services.AddTelnelinCore();
        // Dropping one service can strand another that takes it. For example, if A needs
        // IRecycleBin and B needs A, one pass drops A and the next drops B. The loop ends on the
        // first pass that drops nothing.
        if (!OperatingSystem.IsWindows())
        {
            var missing = new HashSet<Type>(WindowsOnly);
            bool dropped;
            do
            {
                // Only type registrations are judged; factory and instance registrations stay. A
                // type is dropped only when every constructor needs a missing type as a required
                // argument.
                var unbuildable = services.Where(d => d.ImplementationType is { } type
                    && type.GetConstructors().All(c => c.GetParameters().Any(p => !p.IsOptional && missing.Contains(p.ParameterType)))).ToList();
                foreach (var descriptor in unbuildable)
                {
                    services.Remove(descriptor);
                    missing.Add(descriptor.ServiceType);
                }

                dropped = unbuildable.Count > 0;
            }
            while (dropped);
        }

        return services;
    }

    public void Dispose()
    {
        _services.Dispose();
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    [Fact]
    public void EveryRegisteredServiceResolves()
    {
        var failures = new List<string>();
        // Core() is called again for the same descriptor list that built _services. Distinct is
        // needed because a service type can be registered more than once.
        foreach (var type in Core().Select(d => d.ServiceType).Distinct())
        {
            // Failures are collected rather than thrown, so one run lists every service that does
            // not resolve.
            try
            {
                Assert.NotNull(_services.GetRequiredService(type));
            }
            catch (Exception e)
            {
                failures.Add($"{type.Name}: {e.GetType().Name}: {e.Message}");
            }
        }

        Assert.Empty(failures);
    }

    [Fact]
    public void WardrobeJudgesAnOutfitAgainstTheBaseItWasMadeFor()
    {
        var wardrobe = _services.GetRequiredService<IWardrobeService>();
        var baseAsset = new Asset { Category = AssetCategory.Base, TargetBase = "rusk" };
        var fitting = new Asset { Category = AssetCategory.Outfit, TargetBase = "rusk" };
        var foreign = new Asset { Category = AssetCategory.Outfit, TargetBase = "manuka" };
        var unnamed = new Asset { Category = AssetCategory.Outfit };
        var universal = new Asset { Category = AssetCategory.Outfit, TargetBase = TargetBases.Universal };

        Assert.Equal(OutfitCompatibility.Compatible, wardrobe.EvaluateCompatibility(fitting, baseAsset));
        Assert.Equal(OutfitCompatibility.Incompatible, wardrobe.EvaluateCompatibility(foreign, baseAsset));
        // An outfit with no target base is Unknown, neither allowed nor refused.
        Assert.Equal(OutfitCompatibility.Unknown, wardrobe.EvaluateCompatibility(unnamed, baseAsset));
        // Universal fits even a base that names no target of its own.
        Assert.Equal(OutfitCompatibility.Compatible, wardrobe.EvaluateCompatibility(universal, new Asset { Category = AssetCategory.Base }));
    }

    [Fact]
    public void WardrobeFindsOnlySameCategoryOutfitsAsSlotConflicts()
    {
        var wardrobe = _services.GetRequiredService<IWardrobeService>();
        var assets = _services.GetRequiredService<IAssetRepository>();
        var worn = new Asset { Category = AssetCategory.Outfit, TargetBase = "rusk" };
        // Despite its name this asset is in the Base category, so it cannot share an outfit's
        // slot.
        var accessory = new Asset { Category = AssetCategory.Base, TargetBase = "rusk" };
        assets.Upsert(worn);
        assets.Upsert(accessory);
        var project = new AvatarProject { Name = "Slots" };
        project.AppliedOutfits.Add(new AppliedOutfit { AssetId = worn.Id });
        project.AppliedOutfits.Add(new AppliedOutfit { AssetId = accessory.Id });
        var candidate = new Asset { Category = AssetCategory.Outfit };

        var conflicts = wardrobe.FindSlotConflicts(project, candidate);

        Assert.Equal([worn.Id], conflicts.Select(a => a.Id));
        // A Base candidate finds no conflicts, even with that same asset already applied.
        Assert.Empty(wardrobe.FindSlotConflicts(project, accessory));
    }

    [Fact]
    public void ToggleServiceAddsAValidToggleAndRefusesBrokenOnes()
    {
        var toggles = _services.GetRequiredService<IToggleService>();
        var projects = _services.GetRequiredService<IAvatarProjectRepository>();
        var project = new AvatarProject { Name = "Abilities" };
        projects.Upsert(project);

        var smile = new AbilityToggle { Name = "Smile", Kind = ToggleKind.Toggle };
        smile.Blendshapes.Add(new AbilityBlendshape { Name = "mouth_smile" });
        toggles.AddToggle(project.Id, smile);
        Assert.Contains(projects.Find(project.Id)!.Toggles, t => t.Name == "Smile");

        var nothing = Assert.Throws<ToggleException>(() =>
            toggles.AddToggle(project.Id, new AbilityToggle { Name = "Empty", Kind = ToggleKind.Toggle }));
        Assert.Equal(ToggleError.NoActions, nothing.Error);

        var slashed = new AbilityToggle { Name = "A/B", Kind = ToggleKind.Toggle };
        slashed.Blendshapes.Add(new AbilityBlendshape { Name = "x" });
        Assert.Equal(ToggleError.InvalidName, Assert.Throws<ToggleException>(() => toggles.AddToggle(project.Id, slashed)).Error);

        // Differs from "Smile" only in case, so menu paths are compared without regard to case.
        var twin = new AbilityToggle { Name = "smile", Kind = ToggleKind.Toggle };
        twin.Blendshapes.Add(new AbilityBlendshape { Name = "mouth_smile" });
        Assert.Equal(ToggleError.DuplicateMenuPath, Assert.Throws<ToggleException>(() => toggles.AddToggle(project.Id, twin)).Error);

        // The target id is not among the project's applied outfits.
        var notWorn = new AbilityToggle { Name = "Hat", Kind = ToggleKind.Toggle };
        notWorn.TargetAssetIds.Add(Guid.NewGuid());
        Assert.Equal(ToggleError.TargetNotApplied, Assert.Throws<ToggleException>(() => toggles.AddToggle(project.Id, notWorn)).Error);
    }

    [Fact]
    public void PieceSwitchPlanTakesOverOnlyTheSwitchesHiddenAtTheirOwnPath()
    {
        var project = new AvatarProject { Name = "Pieces" };
        // Jacket is hidden at its own switch path; Accessories is hidden only as the folder above
        // Ring's switch.
        project.MenuOverrides.Add(new MenuOverride { Path = "Clothes/Jacket", Hide = true });
        project.MenuOverrides.Add(new MenuOverride { Path = "Accessories", Hide = true });
        var coverage = new Dictionary<string, PieceCoverage>(StringComparer.Ordinal)
        {
            ["Body/Jacket"] = new("Clothes/Jacket", "JacketOn", false),
            ["Body/Shoes"] = new("Clothes/Shoes", "ShoesOn", false),
            ["Body/Ring"] = new("Accessories/Ring", "RingOn", false),
        };
        PieceSwitchPiece[] pieces =
        [
            new("Body/Jacket", "Jacket"), new("Body/Shoes", "Shoes"), new("Body/Ring", "Ring"), new("Body/Hat", "Hat"),
        ];

        // Hat has no switch and is animated. Jacket's hidden switch is taken over through its
        // parameter and driven. Shoes is refused as visible, and Ring as hidden only by its
        // folder.
        var plan = PieceSwitchGate.Plan(project, pieces, coverage);

        Assert.Equal(["Body/Hat"], plan.Animated);
        Assert.Equal(["JacketOn"], plan.AdoptParameters);
        Assert.Equal(["Clothes/Jacket"], plan.DrivenSwitchPaths);
        Assert.Contains(plan.Blocked, b => b is { SwitchPath: "Clothes/Shoes", Block: PieceSwitchBlock.Visible });
        Assert.Contains(plan.Blocked, b => b is { SwitchPath: "Accessories/Ring", Block: PieceSwitchBlock.FolderOnly });

        // With JacketOn in the denied set, the jacket's parameter is not adopted and the jacket
        // falls back to being animated.
        var denied = PieceSwitchGate.Plan(project, pieces, coverage, new HashSet<string>(["JacketOn"]));
        Assert.Empty(denied.AdoptParameters);
        Assert.Contains("Body/Jacket", denied.Animated);
    }

    [Fact]
    public void UploadPlanGatesTheDetailsOnlyPath()
    {
        var upload = _services.GetRequiredService<IAvatarUploadService>();
        var projects = _services.GetRequiredService<IAvatarProjectRepository>();

        var missing = Assert.Throws<AvatarUploadException>(() => upload.PlanUpload(Guid.NewGuid()));
        Assert.Equal(AvatarUploadError.ProjectNotProvisioned, missing.Error);

        var fresh = new AvatarProject { Name = "Fresh" };
        projects.Upsert(fresh);
        var first = upload.PlanUpload(fresh.Id);
        Assert.False(first.DetailsOnly);
        Assert.Equal(UploadPlanReason.NeverUploaded, first.Reason);

        // A blueprint id alone does not make the upload details-only; without a stamp it plans a
        // full upload.
        var unstamped = new AvatarProject { Name = "Uploaded", BlueprintId = "avtr_00000000-0000-0000-0000-000000000001" };
        projects.Upsert(unstamped);
        var second = upload.PlanUpload(unstamped.Id);
        Assert.False(second.DetailsOnly);
        Assert.Equal(UploadPlanReason.NotStamped, second.Reason);
    }
}
