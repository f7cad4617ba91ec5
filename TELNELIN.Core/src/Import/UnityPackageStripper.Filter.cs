namespace TELNELIN.Core.Import;

public static partial class UnityPackageStripper
{
    /// <summary>
    /// The shared pass behind <see cref="Strip"/>, <see cref="KeepOnly"/> and
    /// <see cref="KeepOnlyEntries"/>: one scan, the UTS2 material rewrites (unless
    /// <paramref name="keepMaterials"/>), the GUIDs <paramref name="strippedGuids"/> picks (none when
    /// <paramref name="nothingToStrip"/>), and one filtered copy written to
    /// <paramref name="cachePath"/>. A package that needs no change is imported as it is; a marker
    /// beside the cache path remembers that until the package changes.
    /// </summary>
    /// <returns>The cached copy, or <paramref name="packagePath"/> when nothing changed.</returns>
    private static string Filter(string packagePath, string cachePath, bool nothingToStrip,
        Func<PackageScan, HashSet<string>, HashSet<string>> strippedGuids, bool keepMaterials)
    {
        var source = new FileInfo(packagePath);
        if (IsFresh(cachePath, source))
        {
            return cachePath;
        }

        var unchanged = cachePath + UnchangedSuffix;
        if (IsFresh(unchanged, source))
        {
            return packagePath;
        }

        var scan = Scan(packagePath);
        var bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var rewrites = keepMaterials ? new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase) : PlanRewrites(scan, out bound);
        var stripped = nothingToStrip ? new HashSet<string>(StringComparer.OrdinalIgnoreCase) : strippedGuids(scan, bound);

        Directory.CreateDirectory(Path.GetDirectoryName(cachePath)!);
        if (stripped.Count == 0 && rewrites.Count == 0)
        {
            File.WriteAllText(unchanged, string.Empty);
            return packagePath;
        }

        // Written beside the cache name and moved into place, so a half-written copy is never
        // taken for a cached one.
        var partial = cachePath + ".partial";
        WriteFiltered(packagePath, partial, stripped, rewrites);
        File.Move(partial, cachePath, overwrite: true);
        return cachePath;
    }
}
