using System.Text;
using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>
/// Finds the Udon (VRChat world scripting) files among a package's assets: UdonSharp scripts and
/// their program assets.
/// </summary>
internal static partial class UdonScan
{
    /// <summary>Files of each kind read per package.</summary>
    internal const int MaxFilesPerPackage = 64;

    /// <summary>Bytes read from the head of each file: enough for its usings and class line.</summary>
    private const int MaxBytes = 64 * 1024;

    [GeneratedRegex(@"\bclass\s+\w+\s*:\s*(?:UdonSharp\.)?UdonSharpBehaviour\b", RegexOptions.CultureInvariant)]
    private static partial Regex UdonSharpClassPattern();

    [GeneratedRegex(@"^\s*sourceCsScript:", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex ProgramAssetPattern();

    /// <summary>The GUIDs of the package's C# scripts, at most <see cref="MaxFilesPerPackage"/>.</summary>
    internal static IReadOnlySet<string> ScriptGuids(IReadOnlyDictionary<string, string> paths)
        => GuidsEndingWith(paths, ".cs");

    /// <summary>The GUIDs of the package's <c>.asset</c> files, where UdonSharp keeps program assets.</summary>
    internal static IReadOnlySet<string> ProgramAssetGuids(IReadOnlyDictionary<string, string> paths)
        => GuidsEndingWith(paths, ".asset");

    /// <summary>Whether the script declares an UdonSharpBehaviour.</summary>
    internal static bool IsUdonScript(Stream script) => UdonSharpClassPattern().IsMatch(ReadHead(script));

    /// <summary>Whether the asset is an UdonSharp program asset (it names its source script).</summary>
    internal static bool IsUdonSharpProgramAsset(Stream asset) => ProgramAssetPattern().IsMatch(ReadHead(asset));

    private static HashSet<string> GuidsEndingWith(IReadOnlyDictionary<string, string> paths, string extension)
        => paths.Where(kv => kv.Value.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            .Take(MaxFilesPerPackage)
            .Select(kv => kv.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    private static string ReadHead(Stream content)
    {
        ArgumentNullException.ThrowIfNull(content);
        var buffer = new byte[MaxBytes];
        var read = content.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
        return Encoding.UTF8.GetString(buffer, 0, read);
    }
}
