using System.Text;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Import;

/// <summary>
/// Converts a project's UTS2 materials to lilToon.
///
/// A material is converted only when its shader is recognised as UTS2, so a
/// material already converted matches nothing and a later pass finds no work.
/// </summary>
public static class ProjectMaterialConverter
{
    /// <summary>
    /// The outcome of a conversion pass:
    /// Converted counts the materials swapped onto lilToon;
    /// Unreadable lists the paths the folder walk could not read.
    /// </summary>
    public sealed record Result(int Converted, IReadOnlyList<string> Unreadable);

    /// <summary>
    /// Materials larger than this are left as they are.
    /// </summary>
    private const int MaterialReadLimit = 8 * 1024 * 1024;

    /// <summary>
    /// Turns the project's UTS2 materials into lilToon. Best effort per
    /// material: one that cannot be read or written stays as it is.
    /// </summary>
    public static Result ConvertUtsMaterials(string unityProjectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(unityProjectPath);
        var assets = Path.Combine(unityProjectPath, "Assets");
        // A folder with no Assets directory is not a project to convert, so it yields zero
        // conversions rather than an error.
        if (!Directory.Exists(assets)) return new Result(0, Array.Empty<string>());
        var unreadable = new List<string>();
        var materials = new List<string>();
        var shaderMetas = new List<string>();
        // A single walk sorts the files into materials and shader metas; paths the walk cannot
        // read are collected instead of stopping the pass.
        foreach (var f in ProjectFolderWalk.Files(assets, "*", unreadable))
        {
            if (f.EndsWith(".mat", StringComparison.OrdinalIgnoreCase)) materials.Add(f);
            else if (f.EndsWith(".shader.meta", StringComparison.OrdinalIgnoreCase)) shaderMetas.Add(f);
        }
        // The GUID-to-path table for the shaders in the project: built once
        // and consulted by every material.
        var shippedShaders = ShippedShaders(shaderMetas);
        var converted = 0;
        foreach (var mat in materials)
        {
            // A material that cannot be read or written is skipped and goes uncounted; other
            // exceptions still propagate.
            try { if (TryConvert(mat, shippedShaders)) converted++; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return new Result(converted, unreadable);
    }

    /// <summary>
    /// Maps the GUID in each .shader.meta file to the path of its shader.
    /// A meta file that cannot be read or carries no valid GUID is skipped.
    /// </summary>
    private static Dictionary<string, string> ShippedShaders(IEnumerable<string> shaderMetas)
    {
        var byGuid = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var meta in shaderMetas)
        {
            try
            {
                var guid = File.ReadLines(meta)
                    .FirstOrDefault(l => l.StartsWith("guid: ", StringComparison.Ordinal))?[6..].Trim();
                // Only a 32-character GUID is accepted, so a truncated or malformed line never
                // enters the table.
                if (guid is not { Length: 32 }) continue;
                // The shader path is the meta path without ".meta", e.g. "X.shader.meta" becomes
                // "X.shader".
                byGuid[guid] = meta[..^".meta".Length];
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return byGuid;
    }

    private static bool TryConvert(string file, Dictionary<string, string> shippedShaders)
    {
        var info = new FileInfo(file);
        // Empty files and files over 8 MiB are skipped before they are read.
        if (info.Length is > MaterialReadLimit or 0) return false;
        var bytes = File.ReadAllBytes(file);
        if (UnityMaterialText.TryParse(Encoding.UTF8.GetString(bytes)) is not { ShaderGuid: { } guid } material)
            return false;
        // The known UTS2 shader GUIDs first, then the shaders found in the
        // project, recognised by their path.
        UtsVariant variant;
        // Built-in UTS2 GUIDs win; otherwise the shader's project path must parse as a UTS2
        // variant, so non-UTS2 and already converted materials fall through.
        if (UtsShaders.TryGet(guid, out var known)) variant = known.Variant;
        else if (!shippedShaders.TryGetValue(guid, out var path) || !UtsShaders.TryParse(path, out variant))
            return false;
        if (UtsToLilToon.Convert(material, variant) is not { } rewritten) return false;
        // The file is rewritten only once conversion has produced a result, so a failed conversion
        // leaves it untouched.
        File.WriteAllBytes(file, Encoding.UTF8.GetBytes(material.Write(rewritten)));
        return true;
    }
}
