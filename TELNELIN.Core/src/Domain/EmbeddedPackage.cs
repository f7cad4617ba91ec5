namespace TELNELIN.Core.Domain;

/// <summary>
/// One package a scan read out of an archive: its id, where its root sits inside the archive,
/// and its assembly definition GUIDs.
/// </summary>
public sealed class EmbeddedPackage {
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Where the package's root folder sits inside the archive.
    /// </summary>
    public string PackagePath { get; set; } = string.Empty;

    public IList<string> AssemblyGuids { get; set; } = new List<string>();

    public IList<string> AssemblyReferenceGuids { get; set; } = new List<string>();
    public int EntryCount { get; set; }
    public int ScriptCount { get; set; }

    public bool HasAssemblyDefinition() {
        return AssemblyGuids.Count > 0;
    }

    /// <summary>
    /// The package root's project-relative path.
    /// </summary>
    public string RootPath() {
        // Derived from Id alone, not from PackagePath; an id "x" gives "Packages/x".
        return "Packages/" + Id;
    }
}

public static class GoGoLocoPackage {
    public const string PackageId = "gogoloco";

    public static IReadOnlyDictionary<string, string> Package(TELNELIN.Core.Setup.KnownGoodVersions versions) {
        ArgumentNullException.ThrowIfNull(versions);
        // Throws rather than returning an empty map, so a missing curated version surfaces at the
        // call site.
        if (!versions.OptionalVpmPackages.TryGetValue(PackageId, out var gogoLoco)) {
            throw new InvalidOperationException("known-good.json does not curate gogoloco");
        }
        return new Dictionary<string, string>(StringComparer.Ordinal) { [PackageId] = gogoLoco.Version };
    }

    public const string ShippedWire = "shipped";

    /// <summary>
    /// Unknown variants write "none" and unknown wire text reads as None, so the mapping never
    /// throws.
    /// </summary>
    public static string ToWire(GoGoLocoVariant variant) => variant switch {
        GoGoLocoVariant.All => "all",
        GoGoLocoVariant.Beyond => "beyond",
        _ => "none",
    };

    public static GoGoLocoVariant FromWire(string wire) => wire switch {
        "all" => GoGoLocoVariant.All,
        "beyond" => GoGoLocoVariant.Beyond,
        _ => GoGoLocoVariant.None,
    };
}
