/*
 * Builds and runs a modal texture chooser. ShowAsync gathers sources from the customize panel,
 * passes them to PickAsync, and applies whichever kind of pick comes back to the material before
 * refreshing the studio texture. PickAsync fills two single-selection grids from cached tile lists
 * that the search box refilters, keeps at most one selection across both grids, and reopens the
 * dialog until a grid pick, a disk file or a cancel ends it. Cell builds each tile and stores its
 * payload in Tag: a path string for project tiles and a library row for library tiles, which is
 * how the result type is told apart.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.Views;

/// <summary>
/// Lets the user pick a texture for a material slot. The material's texture
/// candidates, the project's texture assets and the user's library are shown as
/// thumbnail grids (project textures lead the list), with a search box above them
/// that filters both grids. The import button picks an image from disk instead.
/// Library cells carry a context menu that removes the entry; project cells carry
/// one that saves the texture to the library.
/// </summary>
internal static class TexturePickerDialog
{
    /// <summary>File-picker filter for importing a texture from disk.</summary>
    internal static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".tga", ".psd", ".tif", ".tiff", ".bmp"];

    /// <summary>
    /// Opens the picker for one texture property of a material and applies the result; a null
    /// result from cancelling matches no case in the switch and changes nothing.
    /// </summary>
    internal static async Task ShowAsync(
        XamlRoot xamlRoot,
        ILocalizedStrings strings,
        CustomizePanelViewModel panel,
        CustomizeMaterialViewModel material,
        string property,
        string currentAssetPath)
    {
        // The material's variant asset paths become the ranked seeds, so they are listed right
        // after the current texture.
        var result = await PickAsync(
            xamlRoot,
            strings,
            new TexturePickerSources(
                panel.GetProjectTexturesAsync,
                panel.GetProjectThumbnailAsync,
                [.. material.Variants.Select(v => v.AssetPath)],
                panel.Library,
                panel.Thumbnails,
                panel.SaveTextureToLibraryAsync),
            currentAssetPath);
        switch (result)
        {
            case TexturePick.ProjectAsset chosen:
                // Picking the texture already in use does nothing, compared ignoring case, so no
                // property is written and the studio is not refreshed.
                if (!string.Equals(chosen.AssetPath, currentAssetPath, StringComparison.OrdinalIgnoreCase))
                {
                    material.SetTextureProp(property, chosen.AssetPath);
                    panel.RefreshStudioTexture();
                }
                break;
            // Library and disk picks are applied through the panel and awaited, so the studio
            // refresh only runs after the apply has finished.
            case TexturePick.FromLibrary picked:
                await panel.ApplyLibraryTextureAsync(material, picked.Texture, property);
                panel.RefreshStudioTexture();
                break;
            case TexturePick.FromDisk picked:
                await panel.ApplyRetextureAsync(material, picked.Path, property);
                panel.RefreshStudioTexture();
                break;
        }
    }

    /// <summary>
    /// Returns the pick, or null when the dialog ends any other way; a file picker cancelled after
    /// Import reopens the dialog instead of returning.
    /// </summary>
    internal static async Task<TexturePick?> PickAsync(
        XamlRoot xamlRoot,
        ILocalizedStrings strings,
        TexturePickerSources sources,
        string currentAssetPath)
    {
        var library = sources.Library;
        var projectGrid = NewGrid(maxHeight: 300);
        var libraryGrid = NewGrid(maxHeight: 220);
        // Together these two handlers keep one selection across both grids: selecting in one grid
        // clears the other, and the null checks stop the cleared grid's own SelectionChanged from
        // clearing back.
        projectGrid.SelectionChanged += (_, _) =>
        {
            if (projectGrid.SelectedItem is not null) libraryGrid.SelectedItem = null;
        };
        libraryGrid.SelectionChanged += (_, _) =>
        {
            if (libraryGrid.SelectedItem is not null) projectGrid.SelectedItem = null;
        };
        var libraryEmpty = new TextBlock
        {
            Text = strings["Library_TextureEmpty"],
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            TextWrapping = TextWrapping.Wrap,
        };
        var searchBox = new TextBox { PlaceholderText = strings["Studio_TexturePickerSearchPlaceholder"] };
        // Each cell paired with the text the search matches against.
        List<(FrameworkElement Cell, string Text)> projectCells = [];
        List<(FrameworkElement Cell, string Text)> libraryCells = [];
        searchBox.TextChanged += (_, _) => Refilter();

        // The selected tile is captured before the item sources are replaced and selected again if
        // it passes the filter, so a search keeps the pick while the tile stays visible.
        void Refilter()
        {
            // Surrounding spaces are trimmed, so a query of only spaces shows every tile.
            var query = searchBox.Text.Trim();
            var anchor = (projectGrid.SelectedItem ?? libraryGrid.SelectedItem) as FrameworkElement;
            var visibleProject = Filter(projectCells, query);
            var visibleLibrary = Filter(libraryCells, query);
            projectGrid.ItemsSource = visibleProject;
            libraryGrid.ItemsSource = visibleLibrary;
            if (anchor is not null && visibleProject.Contains(anchor)) projectGrid.SelectedItem = anchor;
            else if (anchor is not null && visibleLibrary.Contains(anchor)) libraryGrid.SelectedItem = anchor;
        }

        // Rebuilds the library tiles from the library's current rows and then refilters; it runs
        // at start and again after each remove or save. Without a library it does nothing, and the
        // library section is never added.
        void RefillLibrary()
        {
            if (library is null) return;
            var rows = library.GetAll();
            // The empty hint shows only when the library has zero rows.
            libraryEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            libraryCells.Clear();
            foreach (var row in rows)
            {
                var path = library.FilePath(row);
                // Library tiles show the display name, match searches on name plus source hint,
                // and carry the row itself as Tag, which later becomes a FromLibrary result. With
                // no thumbnail service the loader yields null and the square stays empty.
                var cell = Cell(
                    row.DisplayName,
                    row.DisplayName + "\n" + row.SourceHint,
                    () => sources.Thumbnails is { } thumbnails
                        ? thumbnails.GetFileThumbnailAsync(path, 72)
                        : Task.FromResult<string?>(null),
                    row);
                var remove = new MenuFlyoutItem { Text = strings["Studio_TexturePickerRemoveFromLibrary"] };
                // Removing an entry rebuilds every library tile through RefillLibrary, this one
                // included.
                remove.Click += (_, _) =>
                {
                    library.Remove(row.Id);
                    RefillLibrary();
                };
                cell.ContextFlyout = new MenuFlyout { Items = { remove } };
                libraryCells.Add((cell, row.DisplayName + " " + row.SourceHint));
            }
            Refilter();
        }

        var projectTextures = await sources.ProjectTextures();
        // The current texture leads, then the material's ranked candidates, then the
        // project's other textures; each path appears once.
        HashSet<string> added = new(StringComparer.OrdinalIgnoreCase);
        List<string> ordered = [];
        // An empty current path is skipped. Example: current "A.png", seeds ["a.png", "B.png"],
        // project ["B.png", "C.png"] gives A.png, B.png, C.png, because "a.png" matches "A.png"
        // when case is ignored.
        if (currentAssetPath.Length > 0 && added.Add(currentAssetPath)) ordered.Add(currentAssetPath);
        foreach (var path in sources.RankedSeeds) if (added.Add(path)) ordered.Add(path);
        foreach (var path in projectTextures) if (added.Add(path)) ordered.Add(path);
        foreach (var path in ordered)
        {
            // Project tiles show only the file name but match searches on the full path, and their
            // Tag is the path string, which is returned as a ProjectAsset.
            var cell = Cell(Path.GetFileName(path), path, () => sources.ProjectThumbnail(path), path);
            // Save to library is offered only when both a library and a save callback exist.
            if (library is not null)
            {
                var saveToLibrary = sources.SaveToLibrary;
                if (saveToLibrary is not null)
                {
                    var save = new MenuFlyoutItem { Text = strings["Studio_TexturePickerSaveToLibrary"] };
                    save.Click += async (_, _) =>
                    {
                        // A failed save of these three kinds is swallowed and leaves the library
                        // tiles unchanged; other exception types are not caught here.
                        try { await saveToLibrary(path); } catch (Exception ex) when (ex is CustomizationException or IOException or UnauthorizedAccessException) { return; }
                        RefillLibrary();
                    };
                    cell.ContextFlyout = new MenuFlyout { Items = { save } };
                }
            }
            projectCells.Add((cell, path));
        }

        // The library is filled and both grids are filtered before the preselection, because a
        // selected item must already be among the grid's items.
        RefillLibrary();
        Refilter();
        // Preselects the project tile whose path equals the current texture, ignoring case; if no
        // tile matches, the grid starts unselected.
        projectGrid.SelectedItem = projectCells.Select(c => c.Cell).FirstOrDefault(c => c.Tag is string p && string.Equals(p, currentAssetPath, StringComparison.OrdinalIgnoreCase));

        var content = new StackPanel { Spacing = 8 };
        // The search box leads, above both grids.
        content.Children.Add(searchBox);
        content.Children.Add(Header(strings["Studio_TexturePickerProjectHeader"]));
        content.Children.Add(projectGrid);
        // The library header, empty hint and grid are added only when a library exists.
        if (library is not null)
        {
            content.Children.Add(Header(strings["Studio_TexturePickerLibraryHeader"]));
            content.Children.Add(libraryEmpty);
            content.Children.Add(libraryGrid);
        }

        var dialog = new ContentDialog
        {
            Tag = "TexturePicker",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings["Studio_TexturePickerTitle"],
            Content = content,
            PrimaryButtonText = strings["Studio_TexturePickerUseButton"],
            SecondaryButtonText = strings["Studio_TexturePickerImportButton"],
            CloseButtonText = strings["Studio_TexturePickerCancelButton"],
            DefaultButton = ContentDialogButton.Primary,
        };
        // The grids run wider than the default dialog width cap.
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        // The same dialog object is shown on every pass, so grid contents, search text and
        // selection carry over when it reopens.
        while (true)
        {
            var client = await DialogGate.TryShowAsync(dialog);
            if (client is ContentDialogResult.Primary)
            {
                // A selection in the project grid wins; with no selection the dialog reopens.
                if (projectGrid.SelectedItem is FrameworkElement { Tag: string picked })
                    return new TexturePick.ProjectAsset(picked);
                if (libraryGrid.SelectedItem is FrameworkElement { Tag: LibraryTexture row })
                    return new TexturePick.FromLibrary(row);
                continue;
            }
            // Any result other than Use or Import, including Cancel, leaves the loop and returns
            // null.
            if (client is not ContentDialogResult.Secondary) break;
            // When the file picker is cancelled it returns null here, and the loop reopens the
            // dialog.
            if (Win32FileDialogs.PickFile(ImageExtensions) is { } disk)
                return new TexturePick.FromDisk(disk);
        }
        return null;
    }

    /// <summary>
    /// Each grid allows one selection at a time; the fixed 920 width fits inside the 1000 width cap
    /// that PickAsync sets on the dialog.
    /// </summary>
    private static GridView NewGrid(double maxHeight) => new()
    {
        SelectionMode = ListViewSelectionMode.Single,
        MaxHeight = maxHeight,
        Width = 920d,
    };

    private static TextBlock Header(string text) => new()
    {
        Text = text,
        Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
    };

    /// <summary>
    /// A thumbnail tile: the texture image (filling the square) above its file name,
    /// with a tooltip. The thumbnail loads once, when the tile is first loaded.
    /// </summary>
    internal static StackPanel Cell(string display, string tooltip, Func<Task<string?>> loadThumbnail, object tag)
    {
        var square = new Border
        {
            Width = 72,
            Height = 72,
            CornerRadius = new CornerRadius(4),
            BorderThickness = new Thickness(1),
            BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["ControlStrokeColorDefaultBrush"],
        };
        // The flag limits each tile to one thumbnail load, since Loaded can fire again when a tile
        // re-enters the tree, for example after a refilter.
        bool requested = false;
        square.Loaded += async (_, _) =>
        {
            if (requested) return;
            requested = true;
            var path = await loadThumbnail();
            // A null result leaves the bordered square empty; otherwise the returned string is
            // used as the URI of the image source.
            if (path is not null) square.Child = new Image
            {
                Source = new BitmapImage(new Uri(path)),
                Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
            };
        };

        // Tag holds the payload that PickAsync reads back from the selected item to choose the
        // result type.
        var cell = new StackPanel { Spacing = 2, Width = 84, Tag = tag };
        cell.Children.Add(square);
        cell.Children.Add(new TextBlock
        {
            Text = display,
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        ToolTipService.SetToolTip(cell, tooltip);
        return cell;
    }

    /// <summary>
    /// Cells whose display text contains the query (case-insensitive). An empty
    /// query shows every cell — the search refines the two grids, it does not
    /// replace them.
    /// </summary>
    internal static List<FrameworkElement> Filter(List<(FrameworkElement Cell, string Text)> cells, string query) =>
        cells.Where(c => query.Length == 0 || c.Text.Contains(query, StringComparison.OrdinalIgnoreCase))
             .Select(c => c.Cell)
             .ToList();
}
