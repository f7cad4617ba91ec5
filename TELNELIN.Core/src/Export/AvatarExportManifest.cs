using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Export;

/// <summary>
/// Content of <c>telnelin-avatar.json</c> at the root of a <c>.lasavatar</c> bundle.
/// </summary>
public sealed class AvatarExportManifest
{
    public const string FileName = "telnelin-avatar.json";

    /// <summary>Extension of the exported bundle archive.</summary>
    public const string BundleExtension = ".lasavatar";

    /// <summary>Folder inside the archive that holds the project thumbnails.</summary>
    public const string ThumbnailsFolder = "telnelin-thumbnails";

    public const int CurrentFormatVersion = 1;

    /// <summary>
    /// One shared options instance keeps ToJson and FromJson on the same camelCase names; changing
    /// the policy would stop older bundles from reading back.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };

    /// <summary>
    /// Readers compare this with CurrentFormatVersion, so raise the constant only when the layout
    /// changes incompatibly.
    /// </summary>
    public int FormatVersion { get; set; } = CurrentFormatVersion;
    public string AppVersion { get; set; } = string.Empty;
    public DateTimeOffset ExportedAt { get; set; }
    public AvatarProject Project { get; set; } = new();

    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);

    /// <summary>Deserializes a manifest; returns null when the payload is not a manifest.</summary>
    public static AvatarExportManifest? FromJson(string json)
    {
        // Only JsonException is caught. Malformed JSON gives null, and so does a payload of the
        // literal null.
        try { return JsonSerializer.Deserialize<AvatarExportManifest>(json, SerializerOptions); }
        catch (JsonException) { return null; }
    }
}
