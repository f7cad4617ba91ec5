/*
 * Builds and shows a modal picker that replaces one material, offering avatar choices in groups
 * and, after a low-disk preflight, project materials that load in the background. Local functions
 * share the lists grids, cells and captions. Grid registers each grid, Cell builds a tile, and
 * SyncVisibility rebuilds every grid's items from cells, filtered by the search text. At most one
 * grid holds a selection at a time. Pressing Replace with a tile selected passes that choice to
 * ReplaceMaterial, and the finally block cancels the token that was handed to the preflight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>Material-centric replacement picker.</summary>
internal static class MaterialReplaceDialog
{
    internal static async Task ShowAsync(XamlRoot xamlRoot, ILocalizedStrings strings, CustomizePanelViewModel panel,
        CustomizeMaterialViewModel material)
    {
        // Cancelled in finally, so the background preflight's token signals that the dialog has
        // closed.
        using var closed = new CancellationTokenSource();
        try
        {
            var lowDisk = new LowDiskPreflightBar();
            // An applied override wins over the original path, and project materials whose path
            // matches this exactly are badged as current.
            var current = material.SwapOverride ?? material.View.OriginalPath;
            var grids = new List<GridView>();
            // This is the master list of tiles, each with its owning grid and search text (name, a
            // space, then path). Grids get their items only by rebuilding from this list, so tiles
            // must be added here.
            var cells = new List<(GridView Grid, FrameworkElement Element, string Text)>();
            var captions = new List<(TextBlock Caption, GridView Grid)>();
            var searchBox = new TextBox { PlaceholderText = strings["MaterialReplace_SearchPlaceholder"] };
            AutomationProperties.SetAutomationId(searchBox, "MaterialReplaceSearchBox");
            searchBox.TextChanged += (_, _) => SyncVisibility();

            // Each grid is single-select and registered in grids. When it gains a selection, it
            // clears the selection in every other grid, which keeps the Replace loop's first
            // selected item unambiguous.
            GridView Grid(string automationId, double? maxHeight)
            {
                var grid = new GridView { SelectionMode = ListViewSelectionMode.Single, Width = 620 };
                if (maxHeight is { } h) grid.MaxHeight = h;
                AutomationProperties.SetAutomationId(grid, automationId);
                grid.SelectionChanged += (_, _) =>
                {
                    // Clearing the other grids raises their SelectionChanged with no selection,
                    // and this return keeps those events from clearing anything in turn.
                    if (grid.SelectedItem is null) return;
                    foreach (var g in grids.Where(g => g != grid)) g.SelectedItem = null;
                };
                grids.Add(grid);
                return grid;
            }

            // Badges are joined with a middle dot, so a tile that is both current and locked shows
            // both captions on one line. Tiles that are neither get no badge line.
            FrameworkElement Cell(MaterialReplaceChoice choice)
            {
                var cell = TexturePickerDialog.Cell(choice.Name, choice.Path,
                    () => panel.GetMaterialThumbnailAsync(choice.Path, choice.TexturePath), choice);
                var badges = new List<string>();
                if (choice.Current) badges.Add(strings["MaterialReplace_CurrentBadge"]);
                if (choice.Locked) badges.Add(strings["MaterialReplace_LockedBadge"]);
                if (badges.Count > 0)
                    cell.Children.Add(new TextBlock
                    {
                        Text = string.Join(" · ", badges),
                        Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["CaptionTextBlockStyle"],
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                AutomationProperties.SetAutomationId(cell, "MaterialReplaceItem");
                AutomationProperties.SetName(cell, choice.Name);
                return cell;
            }

            void SyncVisibility()
            {
                // A blank or whitespace-only query shows every tile. Otherwise a tile is kept when
                // the query appears anywhere in its name or path, ignoring case.
                var query = searchBox.Text.Trim();
                foreach (var grid in grids)
                {
                    // The selection is read before ItemsSource is replaced and restored only if
                    // that tile is still visible. A tile hidden by the filter therefore loses its
                    // selection.
                    var selection = grid.SelectedItem;
                    var visible = cells.Where(c => c.Grid == grid && (query.Length == 0
                        || c.Text.Contains(query, StringComparison.OrdinalIgnoreCase))).Select(c => c.Element).ToList();
                    grid.ItemsSource = visible;
                    if (selection is FrameworkElement { } element && visible.Contains(element))
                        grid.SelectedItem = element;
                }

                // A group caption collapses when its grid has no visible tiles, so a search that
                // empties a group also hides that group's header.
                foreach (var (caption, grid) in captions)
                    caption.Visibility = grid.ItemsSource is List<FrameworkElement> { Count: > 0 }
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }

            var avatarColumn = new StackPanel { Spacing = 4 };
            // One caption and grid are built per group, and all of these grids share one
            // automation id.
            foreach (var group in panel.AvatarReplaceChoices(material))
            {
                var caption = Caption(group.Header);
                var grid = Grid("MaterialReplaceAvatarGrid", null);
                foreach (var choice in group.Choices) cells.Add((grid, Cell(choice), choice.Name + " " + choice.Path));
                captions.Add((caption, grid));
                avatarColumn.Children.Add(caption);
                avatarColumn.Children.Add(grid);
            }

            var projectHeader = Header(strings["MaterialReplace_ProjectHeader"]);
            var projectStatus = Caption(strings["MaterialReplace_ProjectLoading"]);
            var projectGrid = Grid("MaterialReplaceProjectGrid", 200);

            // Unlinked materials count as one. The scope box is added only when more than one
            // member shares the material, where index 0 means all members and index 1 means only
            // this one.
            var shared = material.IsLinked ? panel.LinkedMemberCount(material) : 1;
            var scopeBox = new ScrollSafeComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemsSource = new List<string>
                {
                    strings.Format("Preview_RetexScopeAllFormat", shared),
                    strings["Preview_RetexScopeOnly"]
                },
                SelectedIndex = 0
            };
            AutomationProperties.SetAutomationId(scopeBox, "MaterialReplaceScopeBox");

            var column = new StackPanel { Spacing = 8 };
            column.Children.Add(new TextBlock
            {
                Text = strings.Format("MaterialReplace_IntroFormat", material.PickerLabel),
                TextWrapping = TextWrapping.Wrap
            });
            column.Children.Add(searchBox);
            column.Children.Add(Header(strings["MaterialReplace_AvatarHeader"]));
            column.Children.Add(new ScrollViewer { Content = avatarColumn, MaxHeight = 260 });
            column.Children.Add(projectHeader);
            column.Children.Add(lowDisk);
            column.Children.Add(projectStatus);
            column.Children.Add(projectGrid);
            if (shared > 1)
            {
                column.Children.Add(Caption(strings["Preview_RetexScopeLabel"]));
                column.Children.Add(scopeBox);
            }

            // The first fill shows only avatar tiles, because project tiles arrive later from
            // LoadProjectChoicesAsync.
            SyncVisibility();

            async Task LoadProjectChoicesAsync()
            {
                // Project materials are fetched only after the preflight accepts. A refusal or a
                // null result collapses the header, status and grid of the project section.
                var preflightAccepted = await lowDisk.ConfirmAsync(
                    panel.UnityProjectPath, "materialReplace", closed.Token);
                IReadOnlyList<BridgeProjectMaterial>? materials = null;
                if (preflightAccepted)
                {
                    materials = await panel.GetElsewhereMaterialsAsync();
                }
                if (!preflightAccepted || materials is null)
                {
                    projectHeader.Visibility = projectStatus.Visibility = projectGrid.Visibility =
                        Visibility.Collapsed;
                    return;
                }

                foreach (var item in materials)
                {
                    // An empty name falls back to the file name without extension, so
                    // "Assets/Skin.mat" shows as "Skin".
                    var choice = new MaterialReplaceChoice(item.Path,
                        item.Name.Length > 0 ? item.Name : Path.GetFileNameWithoutExtension(item.Path),
                        item.MainTexturePath, item.Locked,
                        string.Equals(item.Path, current, StringComparison.Ordinal));
                    cells.Add((projectGrid, Cell(choice), choice.Name + " " + choice.Path));
                }

                // The loading text becomes the empty message, and it stays visible only when no
                // project materials came back.
                projectStatus.Text = strings["MaterialReplace_ProjectEmpty"];
                projectStatus.Visibility = materials.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                // Resyncing shows the new tiles under whatever query the user has already typed.
                SyncVisibility();
            }
            // The load is not awaited, so the dialog opens at once while project materials load.
            FireAndForgetExtensions.FireAndForget(LoadProjectChoicesAsync(),
                "replace picker project materials");

            var dialog = new ContentDialog
            {
                Tag = "MaterialReplaceDialog",
                RequestedTheme = ThemeSettings.EffectiveElementTheme,
                XamlRoot = xamlRoot,
                Title = strings["MaterialReplace_Title"],
                Content = column,
                PrimaryButtonText = strings["MaterialReplace_ReplaceButton"],
                CloseButtonText = strings["MaterialReplace_CancelButton"],
                DefaultButton = ContentDialogButton.Primary
            };
            // The dialog's maximum width is raised so the 620-wide grids fit inside it.
            dialog.Resources["ContentDialogMaxWidth"] = 700.0;
            // Pressing Replace with no tile selected, or with a selected tile whose Tag is not a
            // choice, shows the dialog again. Any other result leaves the loop without making a
            // change.
            while (await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary)
            {
                var selected = grids.Select(g => g.SelectedItem)
                    .OfType<FrameworkElement>().FirstOrDefault();
                if (selected?.Tag is not MaterialReplaceChoice choice) continue;
                // The third argument is true only when the scope box was shown and "only this" is
                // selected.
                panel.ReplaceMaterial(material, choice.Path, shared > 1 && scopeBox.SelectedIndex == 1);
                return;
            }
        }
        finally
        {
            closed.Cancel();
        }
    }

    /// <summary>
    /// Bold section header using the app's BodyStrong style.
    /// </summary>
    private static TextBlock Header(string text) => new()
        { Text = text, Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["BodyStrongTextBlockStyle"] };

    /// <summary>
    /// Wrapping caption used for group headers, status text and the scope label.
    /// </summary>
    private static TextBlock Caption(string text) => new()
    {
        Text = text,
        Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["CaptionTextBlockStyle"],
        TextWrapping = TextWrapping.Wrap
    };
}
