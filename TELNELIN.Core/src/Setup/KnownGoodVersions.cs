using System.Text.Json;
using System.Text.Json.Nodes;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The versions TELNELIN is known to work with: the Unity editor (with its changeset and, when
/// recorded, its download and installed sizes), where Unity Hub and vrc-get come from, the bridge
/// package, the VPM repositories and the required and optional VPM packages. Read from the
/// known-good.json shipped inside TELNELIN.Core.
/// </summary>
public sealed record KnownGoodVersions
{
    private const string ResourceName = "TELNELIN.Core.Setup.known-good.json";

    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    public required UnityVersionInfo Unity { get; init; }

    public required UnityHubInfo UnityHub { get; init; }

    public required VrcGetInfo VrcGet { get; init; }

    public required UnityBridgeInfo UnityBridge { get; init; }

    /// <summary>The VPM repositories the required packages are installed from.</summary>
    public IReadOnlyList<Uri> VpmRepositories { get; init; } = [];

    /// <summary>Every avatar project carries these, at these versions, keyed by package id.</summary>
    public IReadOnlyDictionary<string, string> VpmPackages { get; init; } = new Dictionary<string, string>();

    /// <summary>Packages a project carries only when a job needs them, keyed by package id.</summary>
    public IReadOnlyDictionary<string, OptionalVpmPackage> OptionalVpmPackages { get; init; } = new Dictionary<string, OptionalVpmPackage>();

    /// <summary>The template of a project's Packages/manifest.json, as its JSON text.</summary>
    public JsonObject? UnityManifest { get; init; }

    /// <summary>Reads the shipped pins.</summary>
    public static KnownGoodVersions Load()
    {
        using var stream = typeof(KnownGoodVersions).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException($"{ResourceName} is not embedded in TELNELIN.Core");
        return JsonSerializer.Deserialize<KnownGoodVersions>(stream, SerializerOptions)
            ?? throw new InvalidOperationException($"{ResourceName} holds no pins");
    }

    /// <summary>The shipped Packages/manifest.json template, as JSON text.</summary>
    public static string LoadUnityManifestTemplate() =>
        (Load().UnityManifest ?? throw new InvalidOperationException($"{ResourceName} holds no unityManifest")).ToJsonString();

    /// <summary>One editor version and its changeset; Sizes when its download and install were measured.</summary>
    public sealed record UnityVersionInfo
    {
        public required string Version { get; init; }

        public required string Revision { get; init; }

        public UnityEditorSizes? Sizes { get; init; }
    }

    /// <summary>How many bytes the editor's download and its installed folder take, for Version.</summary>
    public sealed record UnityEditorSizes
    {
        public required string Version { get; init; }

        public long DownloadBytes { get; init; }

        public long InstalledBytes { get; init; }
    }

    public sealed record UnityHubInfo
    {
        public required Uri WindowsInstallerUrl { get; init; }
    }

    /// <summary>Where vrc-get is downloaded from; Sha256, when pinned, is the hash the download must have.</summary>
    public sealed record VrcGetInfo
    {
        public required Uri WindowsX64Url { get; init; }

        public string? Sha256 { get; init; }
    }

    public sealed record UnityBridgeInfo
    {
        public required string Version { get; init; }
    }

    /// <summary>
    /// An optional package: its pinned version, the repository that serves it, and the script
    /// assembly GUIDs it supplies, so a payload referencing one of them gets it installed.
    /// </summary>
    public sealed record OptionalVpmPackage
    {
        public required string Version { get; init; }

        public required Uri Repository { get; init; }

        public IReadOnlyList<string> SuppliesAssemblyGuids { get; init; } = [];
    }
}
