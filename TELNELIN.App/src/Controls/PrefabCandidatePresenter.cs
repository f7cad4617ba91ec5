/*
 * Builds the text and XAML elements that describe detected prefab candidates and their setup
 * packages from one DetectionResult. ComboLabel and ListItem share the same pieces: a display
 * name, a Suggested label when the path is the detection's main prefab, detail parts for mesh
 * count and source model, and a health warning. The combo form joins them with " · " into one
 * string, while the list form stacks them as separate text blocks coloured from the host's skin
 * brushes. PackageListItem reuses the name and detail pieces for a package row under a prefab's
 * setup.
 */
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELNELIN.App.Controls;

/// <summary>
/// How a detected prefab candidate reads wherever one is offered.
/// </summary>
internal static class PrefabCandidatePresenter
{
    /// <param name="isWearable">
    /// Only for a wearable is a full avatar prefab named as such.
    /// </param>
    public static string ComboLabel(ILocalizedStrings strings, DetectionResult detection, string path, bool isWearable)
    {
        // Order in the label is name, Suggested, details, then warning; a suggested prefab with 3
        // renderers, no source model and no warning reads as the name, the Suggested text and the
        // formatted mesh-parts text.
        var parts = new List<string> { DisplayName(strings, detection, path, isWearable) };
        if (IsSuggested(detection, path))
            parts.Add(strings["Wardrobe_PrefabSuggested"]);
        parts.AddRange(DetailParts(strings, detection, path));
        var warning = HealthWarning(strings, detection, path);
        if (warning is not null)
            parts.Add(warning);
        return string.Join(" · ", parts);
    }

    public static FrameworkElement ListItem(ILocalizedStrings strings, DetectionResult detection, string path, bool isWearable, ResourceDictionary hostResources)
    {
        var link = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        link.Children.Add(new TextBlock { Text = DisplayName(strings, detection, path, isWearable) });
        if (IsSuggested(detection, path))
        {
            link.Children.Add(new TextBlock
            {
                Text = strings["Wardrobe_PrefabSuggested"],
                Foreground = ThemeSettings.Skin<Microsoft.UI.Xaml.Media.Brush>(hostResources, "StudioAccentBrush"),
            });
        }

        var column = new StackPanel { Spacing = 2, Tag = path };
        column.Children.Add(link);
        var details = string.Join(" · ", DetailParts(strings, detection, path));
        // The details line is added only when at least one detail part exists, since an empty join
        // gives an empty string.
        if (details.Length > 0)
        {
            column.Children.Add(new TextBlock
            {
                Text = details,
                Opacity = 0.7,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
            });
        }

        var warning = HealthWarning(strings, detection, path);
        if (warning is not null)
        {
            column.Children.Add(new TextBlock
            {
                Text = warning,
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = ThemeSettings.Skin<Microsoft.UI.Xaml.Media.Brush>(hostResources, "StudioWarnBrush"),
            });
        }
        return column;
    }

    /// <summary>
    /// A package offered by a detected prefab's setup.
    ///
    /// The first package of the setup is named suggested only where the
    /// prefab itself would carry the Suggested badge, or where no prefab is given.
    /// </summary>
    public static FrameworkElement PackageListItem(
        ILocalizedStrings strings,
        DetectionResult detection,
        string? prefabPath,
        string package,
        bool isWearable,
        ResourceDictionary hostResources)
    {
        // A null prefabPath is passed to SetupPathFor as is; setup may be null and choices may be
        // empty.
        var setup = detection.SetupPathFor(prefabPath);
        var choices = detection.PackagesFor(setup);

        var link = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        link.Children.Add(new TextBlock { Text = PackageChoice.Label(package, choices) });
        if (choices.Count > 0 && string.Equals(choices[0], package, StringComparison.Ordinal)
            && (prefabPath is null || IsSuggested(detection, prefabPath)))
        {
            link.Children.Add(new TextBlock
            {
                Text = strings["Wardrobe_PrefabSuggested"],
                Foreground = ThemeSettings.Skin<Microsoft.UI.Xaml.Media.Brush>(hostResources, "StudioAccentBrush"),
            });
        }

        var column = new StackPanel { Spacing = 2 };
        column.Children.Add(link);
        // A null setup contributes an empty entry that the Where filter drops, so the details line
        // can be empty yet is still added, unlike in ListItem.
        var details = new List<string> { setup is null ? string.Empty : DisplayName(strings, detection, setup, isWearable) };
        if (prefabPath is not null)
            details.AddRange(DetailParts(strings, detection, prefabPath));

        column.Children.Add(new TextBlock
        {
            Text = string.Join(" · ", details.Where(d => d.Length > 0)),
            Opacity = 0.7,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        });
        return column;
    }

    /// <summary>
    /// Exact ordinal match against MainPrefabPath, so paths differing only in case or separators
    /// are not suggested.
    /// </summary>
    public static bool IsSuggested(DetectionResult detection, string path) =>
        string.Equals(detection.MainPrefabPath, path, StringComparison.Ordinal);

    private static string DisplayName(ILocalizedStrings strings, DetectionResult detection, string path, bool isWearable)
    {
        // The name is the file name without its extension, so Assets/Hat.prefab gives Hat; the
        // full-avatar format wraps it only for wearables.
        var name = Path.GetFileNameWithoutExtension(path);
        return isWearable && detection.IsFullAvatarPrefab(path)
            ? strings.Format("Wardrobe_PrefabFullAvatarFormat", name)
            : name;
    }

    private static IEnumerable<string> DetailParts(ILocalizedStrings strings, DetectionResult detection, string path)
    {
        // A null or zero renderer count yields no part, so a prefab with 0 renderers shows no mesh
        // line.
        if (detection.RendererCountFor(path) is { } renderers and > 0)
            yield return strings.Format("Wardrobe_PrefabMeshPartsFormat", renderers);

        if (detection.SourceModelFor(path) is { } model)
            yield return strings.Format("Wardrobe_PrefabFromModelFormat", model);
    }

    /// <summary>
    /// A null or unlisted health code gives no warning, and missing-materials is also silenced when
    /// the detection has material companions.
    /// </summary>
    private static string? HealthWarning(ILocalizedStrings strings, DetectionResult detection, string path) => detection.HealthFor(path) switch
    {
        "missing-model" => strings["Wardrobe_PrefabHealthMissingModel"],
        "no-visible-content" => strings["Wardrobe_PrefabHealthNoVisibleContent"],
        "missing-materials" when !detection.HasMaterialCompanions() => strings["Wardrobe_PrefabHealthMissingMaterials"],
        _ => null,
    };
}
