using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Declarative description of one shader property — what kind of control the property panel
/// renders for it, its valid range, and enum options. Loaded from the embedded catalog files
/// (<c>Customization/MaterialCatalog/catalog/*.json</c>).
/// </summary>
/// <remarks>
/// <paramref name="EnumValues"/> pairs with <paramref name="EnumOptions"/> by index when present;
/// without it an enum property's value is the option's index.
/// </remarks>
public sealed record ShaderCatalogProperty(
    string Name,
    string Control,
    string LabelEn,
    string LabelJa,
    bool Hdr,
    double? Min,
    double? Max,
    IReadOnlyList<string> EnumOptions,
    IReadOnlyList<double>? EnumValues = null,
    // Optional Japanese labels for EnumOptions, index-paired. Null when the catalog carries none.
    IReadOnlyList<string>? EnumOptionsJa = null);

/// <summary>One catalog section: a fixed label plus its properties.</summary>
public sealed record ShaderCatalogSection(
    string Id,
    string LabelEn,
    string LabelJa,
    string EnableProperty,
    IReadOnlyList<ShaderCatalogProperty> Properties,
    // Shader keyword (like _USE_SHADOW) to toggle instead of a float EnableProperty.
    string? EnableKeyword = null,
    // Parent section id.
    string? ParentId = null,
    // Display-only flag.
    bool Hidden = false);

public static class ShaderPropertyCatalog
{
    private const string ResourcePrefix = "TELNELIN.Core.Customization.MaterialCatalog.catalog.";

    /// <summary>
    /// Camel-case naming means the JSON keys are camelCase forms of the record members, e.g.
    /// "labelEn" for LabelEn.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    /// <summary>
    /// Caches a null result too, so a family with no catalog is looked up once and later calls
    /// return null without scanning resources again.
    /// </summary>
    private static readonly ConcurrentDictionary<ShaderFamily, ShaderCatalog?> Cache = new();

    /// <summary>
    /// The authored catalog for a family, or null when no catalog exists for it.
    /// </summary>
    public static ShaderCatalog? For(ShaderFamily family)
        => Cache.GetOrAdd(family, static f => Load(f));

    private static ShaderCatalog? Load(ShaderFamily family)
    {
        // Only these two families have catalogs; any other family maps to null and gets no
        // resource lookup.
        var marker = family switch
        {
            ShaderFamily.LilToon => ResourcePrefix + "liltoon.",
            ShaderFamily.Poiyomi => ResourcePrefix + "poiyomi.",
            _ => null,
        };
        if (marker is null)
        {
            return null;
        }

        var assembly = typeof(ShaderPropertyCatalog).Assembly;
        // SingleOrDefault throws if two embedded resources share the family prefix, so each family
        // must ship exactly one catalog file.
        var resourceName = assembly.GetManifestResourceNames().SingleOrDefault(n => n.StartsWith(marker, StringComparison.Ordinal));
        if (resourceName is null)
        {
            return null;
        }

        // The name came from GetManifestResourceNames, so the stream is expected to exist.
        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        // A resource holding the JSON literal null also yields null, which is cached like a
        // missing catalog.
        return JsonSerializer.Deserialize<ShaderCatalog>(stream, SerializerOptions);
    }
}
