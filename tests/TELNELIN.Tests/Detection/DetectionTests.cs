/*
 * Checks the detection services on .unitypackage files written by TestPackages into a temporary
 * root. The constructor lays a one-file fingerprint catalog under the app paths and builds a
 * provider, and each test resolves a detection service from it. The base tests use the same
 * BaseBones and BaseShapes both in the catalog entry and in the package's FBX, so the base package
 * matches its entry name for name. Other tests vary from that set to reach an unknown base, an
 * outfit, a broken file, material pairing and payload scanning. xUnit makes a new instance per
 * test, so every test gets its own root and provider.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Detection;
using Xunit;

namespace TELNELIN.Tests.Detection;

/// <summary>
/// The detection jobs on small packages the tests build, joined as the App joins them
/// (AddTelnelinCore, then AddTelnelinDetection), with a fingerprint catalog laid in the
/// fingerprints directory.
/// </summary>
public sealed class DetectionTests : IDisposable
{
    /// <summary>
    /// 26 named humanoid bones, 30 finger bones generated as side × finger × joint (2 × 5 × 3, e.g.
    /// LeftThumb1 to RightLittle3) and 6 body-specific bones, 62 names in all.
    /// </summary>
    private static readonly string[] BaseBones =
    [
        "Armature", "Hips", "Spine", "Chest", "UpperChest", "Neck", "Head", "LeftEye", "RightEye", "Jaw",
        "LeftUpperLeg", "LeftLowerLeg", "LeftFoot", "LeftToes", "RightUpperLeg", "RightLowerLeg", "RightFoot", "RightToes",
        "LeftShoulder", "LeftUpperArm", "LeftLowerArm", "LeftHand", "RightShoulder", "RightUpperArm", "RightLowerArm", "RightHand",
        .. new[] { "Left", "Right" }.SelectMany(side => new[] { "Thumb", "Index", "Middle", "Ring", "Little" }
            .SelectMany(finger => new[] { 1, 2, 3 }.Select(n => $"{side}{finger}{n}"))),
        "Kitsune_Ear_L", "Kitsune_Ear_R", "Kitsune_Tail_1", "Kitsune_Tail_2", "Hair_Front", "Hair_Back",
    ];

    private static readonly string[] BaseShapes = ["vrc.blink", "vrc.v_aa", "vrc.v_oh", "mouth_smile", "Kitsune_EarDown"];

    /// <summary>
    /// Deleted with everything under it in Dispose.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-detection-").FullName;
    private readonly ServiceProvider _services;

    public DetectionTests()
    {
        // The catalog holds two bases but gives bone and blend-shape names only to kitsune;
        // kitsune-lite has aliases alone, and one family groups both slugs.
        var paths = new AppPaths(Path.Combine(_root, "app"));
        // One catalog file: the base the packages below are made for, in its body family.
        File.WriteAllText(Path.Combine(paths.FingerprintsDirectory, "catalog.json"), JsonSerializer.Serialize(new
        {
            bases = new object[]
            {
                new { slug = "kitsune", displayName = "Kitsune", aliases = new[] { "Kitsune" }, boneNames = BaseBones, blendShapeNames = BaseShapes },
                new { slug = "kitsune-lite", displayName = "Kitsune Lite", aliases = new[] { "Kitsune Lite" } },
            },
            families = new[] { new { slug = "kitsune-family", displayName = "Kitsune", aliases = new[] { "Kitsune" }, members = new[] { "kitsune", "kitsune-lite" } } },
        }));

        // The registered AppPaths is the one the catalog was written under, so the services built
        // here point at the same fingerprints directory.
        var services = new ServiceCollection();
        services.AddSingleton(paths);
        services.AddTelnelinCore();
        services.AddTelnelinDetection();
        _services = services.BuildServiceProvider();
    }

    /// <summary>
    /// The provider is disposed before the temporary tree is deleted.
    /// </summary>
    public void Dispose()
    {
        _services.Dispose();
        Directory.Delete(_root, recursive: true);
    }

    /// <summary>
    /// The path may be a folder holding packages or a single package file; both forms are used
    /// below.
    /// </summary>
    private Task<DetectionResult> AnalyzeAsync(string path, string displayName)
        => _services.GetRequiredService<IAssetAnalyzer>().AnalyzeAsync(new AnalysisRequest { Path = path, DisplayName = displayName });

    /// <summary>
    /// Writes a package whose FBX carries every catalog bone and shape with a skin. Its prefab's
    /// mesh refers to the FBX by the GUID that TestPackages gives that path, and the prefab carries
    /// an avatar descriptor.
    /// </summary>
    private string BasePackage()
    {
        var fbx = "Assets/Kitsune/Kitsune.fbx";
        return TestPackages.Write(Path.Combine(_root, "base", "Kitsune_v1.0.unitypackage"), new Dictionary<string, byte[]>
        {
            [fbx] = TestPackages.Fbx(BaseBones, BaseShapes, skinned: true),
            ["Assets/Kitsune/Kitsune.prefab"] = TestPackages.Prefab("Kitsune", TestPackages.GuidOf(fbx), avatarDescriptor: true),
        });
    }

    [Fact]
    public async Task AnAvatarBasePackageIsClassifiedAsABaseOfItsBodyFamily()
    {
        // The folder is analysed, not the file, and the display name equals the catalog alias.
        var result = await AnalyzeAsync(Path.GetDirectoryName(BasePackage())!, "Kitsune");

        Assert.Equal(AssetCategory.Base, result.Category);
        Assert.Equal("kitsune", result.TargetBase);
        Assert.False(result.BaseUnknown);
        Assert.Equal("Assets/Kitsune/Kitsune.prefab", result.MainPrefabPath);
        // The family comes from the catalog source, not from the result, so this also checks that
        // kitsune belongs to kitsune-family.
        Assert.Equal("kitsune-family", _services.GetRequiredService<IBaseFingerprintSource>().Current.FamilyOf(result.TargetBase)?.Slug);
    }

    [Fact]
    public async Task AnUnknownBaseRegisteredByTheUserIsRecognisedOnTheNextAnalysis()
    {
        // The same humanoid rig with its own ears, tail and hair: too far from Kitsune's names to be that body.
        string[] bones = [.. BaseBones.Where(b => !b.StartsWith("Kitsune_", StringComparison.Ordinal) && !b.StartsWith("Hair_", StringComparison.Ordinal)),
            "Tanuki_Ear_L", "Tanuki_Ear_R", "Tanuki_Tail_1", "Tanuki_Tail_2", "Tanuki_Hair", "Tanuki_Leaf"];
        var fbx = "Assets/Tanuki/Tanuki.fbx";
        // Of 62 bones, 56 are shared with Kitsune and 6 are its own, and the FBX shares three of
        // Kitsune's five shape names.
        var folder = Path.GetDirectoryName(TestPackages.Write(Path.Combine(_root, "unknown", "Tanuki.unitypackage"), new Dictionary<string, byte[]>
        {
            [fbx] = TestPackages.Fbx(bones, ["vrc.blink", "vrc.v_aa", "mouth_smile", "Tanuki_Cheek"], skinned: true),
            ["Assets/Tanuki/Tanuki.prefab"] = TestPackages.Prefab("Tanuki", TestPackages.GuidOf(fbx), avatarDescriptor: true),
        }))!;

        // The package still reads as a base, because the prefab has an avatar descriptor, but no
        // catalog entry matches it, so TargetBase stays null.
        var unknown = await AnalyzeAsync(folder, "Tanuki");
        Assert.Equal(AssetCategory.Base, unknown.Category);
        Assert.True(unknown.BaseUnknown);
        Assert.Null(unknown.TargetBase);

        var registrar = _services.GetRequiredService<IBaseRegistrar>();
        // Registering uses the suggestion from the first analysis and the same folder; the second
        // analysis of that folder must then resolve to the new slug.
        var slug = registrar.Register(unknown.SuggestedBaseName!, folder);

        Assert.Equal("tanuki", slug);
        Assert.True(registrar.IsUserRegistered(slug));
        // A catalog base is not user-registered; only the slug registered here is.
        Assert.False(registrar.IsUserRegistered("kitsune"));
        var known = await AnalyzeAsync(folder, "Tanuki");
        Assert.Equal(slug, known.TargetBase);
        Assert.False(known.BaseUnknown);
    }

    [Fact]
    public async Task AnOutfitPackageIsClassifiedAsAnOutfitForThatBase()
    {
        // The only ties to the base are 13 of its humanoid bone names and the word Kitsune in the
        // display name. The prefab has no avatar descriptor and the FBX has no blend shapes.
        var fbx = "Assets/SummerSet/SummerSet.fbx";
        var package = TestPackages.Write(Path.Combine(_root, "outfit", "SummerSet.unitypackage"), new Dictionary<string, byte[]>
        {
            [fbx] = TestPackages.Fbx(
                ["Armature", "Hips", "Spine", "Chest", "Neck", "LeftUpperLeg", "RightUpperLeg", "LeftLowerLeg", "RightLowerLeg",
                 "LeftUpperArm", "RightUpperArm", "LeftLowerArm", "RightLowerArm", "Skirt_1", "Skirt_2", "Top_Mesh"],
                [], skinned: true),
            ["Assets/SummerSet/SummerSet.prefab"] = TestPackages.Prefab("SummerSet", TestPackages.GuidOf(fbx), avatarDescriptor: false),
        });

        var result = await AnalyzeAsync(Path.GetDirectoryName(package)!, "Summer Set for Kitsune");

        Assert.Equal(AssetCategory.Outfit, result.Category);
        Assert.Equal("kitsune", result.TargetBase);
    }

    [Fact]
    public async Task AFileThatIsNoPackageIsLeftUnknownForManualReview()
    {
        // Plain text under a .unitypackage name, so opening it as gzip fails.
        var file = Path.Combine(_root, "broken", "Download.unitypackage");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "this is not a gzipped tar");

        var result = await AnalyzeAsync(file, "Download");

        Assert.Equal(AssetCategory.Unknown, result.Category);
        Assert.True(result.RoutesToManualFallback());
        Assert.Null(result.TargetBase);
        // The payload scanner must also come back empty for the same file instead of throwing.
        Assert.Empty(_services.GetRequiredService<IPayloadPackageScanner>()
            .Scan([new PayloadPackageFile(file, "Download.unitypackage")]).PackageIds);
    }

    [Fact]
    public void AMeshItemIsPairedWithTheMaterialPackageThatShipsItsMissingMaterial()
    {
        var material = "Assets/Kitsune/Materials/Body.mat";
        var materials = TestPackages.Write(Path.Combine(_root, "materials", "Kitsune_Materials.unitypackage"), new Dictionary<string, byte[]>
        {
            [material] = "%YAML 1.1\n"u8.ToArray(),
            ["Assets/Kitsune/Textures/Body.png"] = [0x89, 0x50, 0x4E, 0x47],
        });
        // The mesh reports as missing the GUID that TestPackages gives the .mat path, and that
        // path is inside the materials package, so the two can meet only through that GUID.
        var mesh = new PairingItem
        {
            AssetId = Guid.NewGuid(), Path = BasePackage(),
            Detection = new DetectionResult { Category = AssetCategory.Base, MissingMaterialGuids = [TestPackages.GuidOf(material)] },
        };
        var materialItem = new PairingItem
        {
            AssetId = Guid.NewGuid(), Path = materials,
            Detection = new DetectionResult { Category = AssetCategory.Material },
        };

        var pair = Assert.Single(_services.GetRequiredService<ICompanionPairing>().FindPairs(mesh, [materialItem]));

        Assert.Equal((mesh.AssetId, materialItem.AssetId), (pair.MeshAssetId, pair.MaterialAssetId));
        var companion = Assert.Single(pair.Companions);
        // The companion names the package by file name only, not by its full path.
        Assert.Equal("Kitsune_Materials.unitypackage", companion.PackagePath);
        Assert.Equal(material, companion.ProbeAsset);
        Assert.StartsWith("guid-match", companion.Signal);
    }

    [Fact]
    public void ThePayloadScanListsThePackagesItsPrefabsReferenceByPath()
    {
        // The prefab refers to an icon under Packages/com.example.gizmos, so the scan must take
        // the package id from that path segment.
        var package = TestPackages.Write(Path.Combine(_root, "payload", "Tool.unitypackage"), new Dictionary<string, byte[]>
        {
            ["Assets/Tool/Tool.prefab"] = "%YAML 1.1\n--- !u!1 &1\nGameObject:\n  m_Name: Tool\n  m_Icon: Packages/com.example.gizmos/Icons/tool.png\n"u8.ToArray(),
        });

        var scan = _services.GetRequiredService<IPayloadPackageScanner>()
            .Scan([new PayloadPackageFile(package, "Tool.unitypackage")]);

        Assert.Equal(["com.example.gizmos"], scan.PackageIds);
    }

    [Fact]
    public void TheSuggestedBaseNameKeepsAWordThatEndsInVerBeforeItsNumber()
    {
        // With a null first argument the name comes from the file name alone. A trailing number is
        // cut while the "ver" ending of Silver stays, and a "ver1.0" suffix is cut whole.
        Assert.Equal("Silver", BaseNameSuggester.Suggest(null, ["Silver2.unitypackage"]));
        Assert.Equal("ルーシュ", BaseNameSuggester.Suggest(null, ["ルーシュver1.0.unitypackage"]));
    }
}
