/*
 * Collects the package ids a Unity project already holds into one case-insensitive set, built from
 * the Packages subfolders and then the two manifests. An unreadable folder or file, or a malformed
 * manifest, makes the whole result null rather than a partial set.
 */
using System.Text.Json;

namespace TELNELIN.Core.Import;

public static class ProjectPackages
{
    /// <summary>
    /// Ids listed under either of these vpm-manifest blocks count as held.
    /// </summary>
    private static readonly string[] VpmBlocks = ["dependencies", "locked"];

    /// <summary>
    /// A project's packages, read from manifest.json, vpm-manifest.json and
    /// Packages: every installed package's folder name, its declared
    /// name, and every id the two manifests list.
    /// 
    /// Null unless the project is readable in full: the caller declines rather
    /// than adopt against a view that cannot see what is here.
    /// </summary>
    public static IReadOnlySet<string>? Held(string? projectPath)
    {
        if (projectPath is null || !Directory.Exists(projectPath)) return null;
        var held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var packagesDir = Path.Combine(projectPath, "Packages");
        try
        {
            if (Directory.Exists(packagesDir))
                foreach (var dir in Directory.EnumerateDirectories(packagesDir))
                {
                    var pkgJson = Path.Combine(dir, "package.json");
                    if (!File.Exists(pkgJson)) continue;
                    // The folder name counts even when package.json declares no usable name.
                    held.Add(Path.GetFileName(dir));
                    var name = DeclaredName(pkgJson);
                    if (name is not null) held.Add(name);
                }
            // Both manifests must read successfully; && skips the vpm manifest once manifest.json
            // fails.
            return Listed(Path.Combine(packagesDir, "manifest.json"), ["dependencies"], held) &&
                   Listed(Path.Combine(packagesDir, "vpm-manifest.json"), VpmBlocks, held)
                ? held : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// Malformed JSON only drops the declared name, but an I/O error still reaches Held and makes
    /// the result null.
    /// </summary>
    private static string? DeclaredName(string manifest)
    {
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(manifest));
            return doc.RootElement.ValueKind == JsonValueKind.Object &&
                   doc.RootElement.TryGetProperty("name", out var n) && n.ValueKind == JsonValueKind.String &&
                   n.GetString() is { Length: > 0 } name
                ? name
                : null;
        }
        catch (JsonException) { return null; }
    }

    private static bool Listed(string manifest, string[] blocks, HashSet<string> held)
    {
        // A missing manifest adds no ids but is not a failure.
        if (!File.Exists(manifest)) return true;
        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(manifest));
            // A non-object root fails the read, while a missing or non-object block is just
            // skipped.
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return false;
            foreach (var block in blocks)
                if (doc.RootElement.TryGetProperty(block, out var deps) &&
                    deps.ValueKind == JsonValueKind.Object)
                    foreach (var dep in deps.EnumerateObject()) held.Add(dep.Name);
            return true;
        }
        catch (JsonException) { return false; }
    }
}
