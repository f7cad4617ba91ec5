using System.Text.Json;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The paper trail that distinguishes "a setup we shipped changed this" from "the user edited it",
/// and the answer to what a restore puts back. A stamp written at seed time would answer the first
/// question and not the second - a user edit would carry the same stamp - so the trail is the
/// comparison of what is installed against what we *ship*, and the restore is that same shipped
/// value, re-pinnable at any time because seeding makes it idempotent.
/// </summary>
public static class PinnedPackages
{
    /// <summary>
    /// Lazy so the shipped versions are loaded only when a lookup actually falls through to them -
    /// not at process start.
    /// </summary>
    private static readonly Lazy<KnownGoodVersions> Shipped = new(KnownGoodVersions.Load);

    /// <summary>Every pinned id either block names - reserved ids included, which no project declares.</summary>
    public static IReadOnlySet<string> IdsOf(KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);
        // The set is case-insensitive, so ids that differ only in letter case count once.
        var ids = new HashSet<string>(versions.VpmPackages.Keys, StringComparer.OrdinalIgnoreCase);
        ids.UnionWith(versions.OptionalVpmPackages.Keys);
        // The bridge is pinned through UnityBridge rather than either block, so it is added here
        // by hand.
        ids.Add("com.telnelin.unitybridge");
        return ids;
    }

    /// <summary>
    /// The shipped pin for <paramref name="id"/>, or null when it is not one we pin (a per-user
    /// package, or an id no build has heard of) - the caller treats null as "not restorable".
    /// </summary>
    public static string? PinOf(string id, KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);
        if (versions.VpmPackages.TryGetValue(id, out var pinned))
        {
            return pinned;
        }
        if (versions.OptionalVpmPackages.TryGetValue(id, out var optional))
        {
            return optional.Version;
        }
        // This check comes last, so an id listed in either block takes its pin from that block
        // instead of the bridge rule.
        return string.Equals(id, "com.telnelin.unitybridge", StringComparison.OrdinalIgnoreCase)
            ? versions.UnityBridge.Version
            : null;
    }

    /// <summary>
    /// True for a package that is seeded only when its host is authored - so it is dropped from the
    /// expectation (waiting for a package the app never writes would block every seed forever).
    /// </summary>
    public static bool IsOptional(string id, KnownGoodVersions? versions = null)
    {
        return (versions ?? Shipped.Value).OptionalVpmPackages.ContainsKey(id);
    }

    /// <summary>
    /// The declared id when <paramref name="root"/> is ours AND still at its shipped pin, else null.
    /// "At the pin" is checked against the package's own manifest version, so re-declaring an id at a
    /// user-chosen pin reads as a user change instead of being re-pinned under them. A read failure
    /// also reads as null: we do not know it is ours unmodified, and the safe side of that is to
    /// leave it alone.
    /// </summary>
    public static string? IdOfRoot(string root, string projectPath, KnownGoodVersions? versions = null)
    {
        if (root == null || !ProjectRoots.IsEmbeddedPackageRoot(root))
        {
            return null;
        }

        // This strips the "Packages/" prefix. For example, "Packages/com.telnelin.unitybridge" gives
        // "com.telnelin.unitybridge".
        var id = root["Packages/".Length..];
        var expected = PinOf(id, versions ?? Shipped.Value);
        if (expected == null)
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(projectPath, "Packages", id, "package.json")));
            // The compare is ordinal, so "1.2.0" and "1.2.00" differ; only the exact shipped
            // string counts as at the pin.
            return doc.RootElement.TryGetProperty("version", out var v) && v.ValueKind == JsonValueKind.String
                && string.Equals(v.GetString(), expected, StringComparison.Ordinal)
                // The bridge package is accepted as is; any other id must also be declared in the
                // project's VPM manifest.
                && (string.Equals(id, "com.telnelin.unitybridge", StringComparison.OrdinalIgnoreCase)
                    || DeclaredInVpmManifest(projectPath, id))
                ? id
                : null;
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or JsonException or ArgumentException)
        {
            return null;
        }
    }

    private static readonly string[] ManifestBlocks = ["dependencies", "locked"];

    /// <returns>True iff the project's VPM manifest declares the (case-insensitive) package id.</returns>
    private static bool DeclaredInVpmManifest(string projectPath, string id)
    {
        var manifest = Path.Combine(projectPath, "Packages", "vpm-manifest.json");
        if (!File.Exists(manifest))
        {
            return false;
        }
        // A parse failure here propagates to IdOfRoot's catch, which turns it into null.
        using var json = JsonDocument.Parse(File.ReadAllText(manifest));
        // A match in either block counts; a block that is not a JSON object is skipped.
        return ManifestBlocks.Any(block =>
            json.RootElement.TryGetProperty(block, out var b)
            && b.ValueKind == JsonValueKind.Object
            && b.EnumerateObject().Any(p => string.Equals(p.Name, id, StringComparison.OrdinalIgnoreCase)));
    }
}
