/*
 * Drives the wardrobe library screen: it loads the library and texture view models, then filters,
 * groups and sorts their rows into Groups, which feeds a grouped CollectionViewSource bound to
 * AssetList. Search text, base filter, sort field, sort direction, collection changes and Refresh
 * all go through ScheduleRebuildGroups, which merges bursts of requests into one RebuildGroups
 * call on the dispatcher. RebuildGroups refreshes the base filter options before it reads the
 * selected slug. A list/grid toggle swaps templates and panels and saves the choice, and
 * UpdateGridCells sizes tiles to the available width. The page also opens and closes two tour tips
 * and raises events so its host can follow the tour and back navigation.
 */
using System.Globalization;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Core.Import;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace TELNELIN.App.Views;

public sealed partial class LibraryPage : Page, ITitleBarHost
{
    private readonly ILocalizedStrings _strings;
    private readonly TELNELIN.Detection.IBaseFingerprintSource _fingerprints;
    private readonly InterfaceSettingsStore _interfaceStore;
    /// <summary>
    /// True while a rebuild is already posted to the dispatcher, so further requests return without
    /// posting duplicates until that callback runs.
    /// </summary>
    private bool _rebuildQueued;
    /// <summary>
    /// Set while RefreshBaseFilterOptions replaces the combo's items and selection, so
    /// OnBaseFilterChanged ignores the selection change this causes instead of scheduling another
    /// rebuild.
    /// </summary>
    private bool _syncingBaseFilter;
    private bool _sortAscending;
    /// <summary>
    /// Target tile width; UpdateGridCells picks the column count closest to it and widens or
    /// narrows tiles to fill the row exactly.
    /// </summary>
    private const double GridDesignCell = 188;
    private bool _gridView;

    internal BoundCollection<StudioWardrobeGroup> Groups { get; } = new();
    /// <summary>
    /// Each StudioWardrobeGroup acts as a header, and its Items property supplies the rows shown
    /// beneath it.
    /// </summary>
    private readonly CollectionViewSource _groupedAssets = new()
    {
        IsSourceGrouped = true,
        ItemsPath = new PropertyPath(nameof(StudioWardrobeGroup.Items)),
    };

    public LibraryPage()
    {
        Library = App.Services.GetRequiredService<WardrobeLibraryViewModel>();
        Intake = App.Services.GetRequiredService<WardrobeViewModel>();
        Textures = App.Services.GetRequiredService<LibraryTexturesViewModel>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _fingerprints = App.Services.GetRequiredService<TELNELIN.Detection.IBaseFingerprintSource>();
        _interfaceStore = new InterfaceSettingsStore(App.Services.GetRequiredService<TELNELIN.Core.Storage.AppPaths>());
        // Named XAML elements such as the tour tips and combos exist only after
        // InitializeComponent, so services are resolved first and controls are set up afterwards.
        InitializeComponent();
        DesignSystem.ThemeSettings.AttachSkin(Resources);
        TourImportTip.RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme;
        TourHomeTip.RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme;
        DesignSystem.ThemeSettings.Changed += (_, _) =>
        {
            TourImportTip.RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme;
            TourHomeTip.RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme;
        };
        // Index 0 sorts by name and any other index by import time (see SortRows), so with
        // _sortAscending starting false the page opens newest import first.
        SortByCombo.SelectedIndex = 1;
        UpdateSortDirectionLabel();
        // The saved list/grid choice is loaded and applied before AssetList receives its grouped
        // items.
        _gridView = _interfaceStore.Load().LibraryGridView;
        ApplyViewMode();
        _groupedAssets.Source = Groups;
        AssetList.ItemsSource = _groupedAssets.View;
        // Item changes schedule a rebuild instead of rebuilding at once, so a batch of changes
        // results in a single rebuild.
        Library.Items.CollectionChanged += (_, _) => ScheduleRebuildGroups();
        Refresh();
        Unloaded += (_, _) => HideTourTips();
    }

    public event EventHandler? BackRequested;

    public void SetBackTarget(bool toStudio)
        => BackLabel.Text = _strings[toStudio ? "Library_BackStudioText" : "Library_BackHomeText"];

    public event EventHandler? TourImportTipClosed;
    public event EventHandler? TourHomeTipClosed;

    public void ShowTourImportTip() => TourImportTip.IsOpen = true;
    public void ShowTourHomeTip() => TourHomeTip.IsOpen = true;

    /// <summary>
    /// Closes both tips, but only the home tip raises its closed event, and only when it was open,
    /// so repeated calls don't notify twice.
    /// </summary>
    public void HideTourTips()
    {
        TourImportTip.IsOpen = false;
        if (TourHomeTip.IsOpen)
        {
            TourHomeTip.IsOpen = false;
            TourHomeTipClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Closing the import tip also closes the home tip, raising TourHomeTipClosed first if it was
    /// open, and then raises TourImportTipClosed.
    /// </summary>
    private void OnTourImportTipClose(TeachingTip sender, object args)
    {
        HideTourTips();
        TourImportTipClosed?.Invoke(this, EventArgs.Empty);
    }

    private void OnTourHomeTipClose(TeachingTip sender, object args)
    {
        HideTourTips();
    }

    public WardrobeLibraryViewModel Library { get; }
    public WardrobeViewModel Intake { get; }
    public LibraryTexturesViewModel Textures { get; }

    public UIElement TitleBarDragRegion => TitleBarArea;

    /// <summary>
    /// Both view models reload synchronously; the grouping rebuild is only queued and runs later on
    /// the dispatcher.
    /// </summary>
    public void Refresh()
    {
        Library.Load();
        Textures.Load();
        ScheduleRebuildGroups();
    }

    private void OnHomeClick(object sender, RoutedEventArgs e) => BackRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Typing three characters quickly posts one callback: the first call sets the flag and posts,
    /// the next two return at once, and the flag is cleared just before RebuildGroups runs so later
    /// changes can post again.
    /// </summary>
    private void ScheduleRebuildGroups()
    {
        if (_rebuildQueued)
        {
            return;
        }

        _rebuildQueued = true;
        DispatcherQueue.TryEnqueue(() =>
        {
            _rebuildQueued = false;
            RebuildGroups();
        });
    }

    private void RebuildGroups()
    {
        // Returns without touching the UI once the app's UI lifetime reports ended for this key,
        // or while the search box is not available.
        if (UiLifetime.App.Ended("libraryGroups"))
        {
            return;
        }
        if (LibrarySearch == null)
        {
            return;
        }
        var filter = LibrarySearch.Text?.Trim() ?? string.Empty;
        // Options are refreshed first so the selection read next matches the current slug list; a
        // slug that has disappeared falls back to the All option, whose null slug turns the filter
        // off.
        RefreshBaseFilterOptions();
        var baseFilter = (BaseFilterCombo.SelectedItem as BaseFilterOption)?.Slug;
        Groups.Clear();

        // A row must match both the search text and the base filter; groups are ordered by the
        // numeric key from GroupKeyFor, and rows within a group by SortRows.
        foreach (var group in Library.Items.Where(i => i.MatchesSearch(filter) && MatchesBaseFilter(i, baseFilter))
                     .GroupBy(GroupKeyFor)
                     .OrderBy(g => g.Key.Sort))
        {
            var rows = SortRows(group).ToList();
            Groups.Add(new StudioWardrobeGroup(
                string.Format(CultureInfo.CurrentCulture, _strings["Studio_GroupCountFormat"],
                    _strings[group.Key.Label], rows.Count),
                rows));
        }

        LibraryEmpty.Visibility = Groups.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Textures show only when no base filter is chosen, and they get the same search text and
        // sort settings as the assets.
        TexturesSection.Visibility = baseFilter == null ? Visibility.Visible : Visibility.Collapsed;
        Textures.SetView(filter, SortByCombo.SelectedIndex == 0, _sortAscending);
    }

    /// <summary>
    /// Category groups sort at twice the enum value, so categories 5 and 6 get keys 10 and 12 and
    /// paired materials at 11 fall between them; the label is a resource key, such as
    /// Wardrobe_Category plus the category name, looked up in RebuildGroups.
    /// </summary>
    internal static (int Sort, string Label) GroupKeyFor(WardrobeAssetViewModel row) => row.IsPairedMaterial
        ? (11, "Wardrobe_GroupPairedMaterials")
        : ((int)row.Asset.Category * 2, "Wardrobe_Category" + row.Asset.Category);

    private void OnSearchChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args) => ScheduleRebuildGroups();

    /// <summary>
    /// Offer the library's own distinct slugs (plus base any) every time the
    /// page rebuilds, so an asset's slug never has a hard-coded entry.
    /// </summary>
    private void RefreshBaseFilterOptions()
    {
        // These slugs only decide whether the any-base option is offered.
        var slugs = Library.Items.Select(i => WardrobeCompatibility.BaseSlug(i.Asset)).ToList();
        var options = new List<BaseFilterOption>
        {
            new(null, _strings["Library_BaseFilterAll"]),
        };
        // The final order is All (null slug), then Any ("*") if some asset's slug is universal,
        // then Unknown (empty slug), then every distinct filing slug, deduplicated ignoring case
        // and sorted by display name.
        if (slugs.Any(s => s is not null && TargetBases.IsUniversal(s)))
        {
            options.Add(new("*", _strings["Wardrobe_BaseAny"]));
        }
        // An empty slug stands for assets whose base is not known.
        if (Library.Items.Any(i => WardrobeCompatibility.IsUnattributed(i.Asset)))
        {
            options.Add(new(string.Empty, _strings["Library_BaseFilterUnknown"]));
        }
        options.AddRange(Library.Items.SelectMany(i => WardrobeCompatibility.FilingSlugs(i.Asset)).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(s => new BaseFilterOption(s, _fingerprints.Current.DisplayNameFor(s)))
            .OrderBy(o => o.Label, StringComparer.CurrentCulture));

        // Rebuilding identical options would clobber the selection on every change.
        if (BaseFilterCombo.ItemsSource is List<BaseFilterOption> current
            && current.Count == options.Count
            && current.Zip(options).All(p => string.Equals(p.First.Slug, p.Second.Slug, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }
        var selected = (BaseFilterCombo.SelectedItem as BaseFilterOption)?.Slug;
        _syncingBaseFilter = true;
        BaseFilterCombo.ItemsSource = options;
        // The previous slug is restored if it is still offered; otherwise, or when All was
        // selected, the first option is chosen, since the null slug is excluded from matching.
        BaseFilterCombo.SelectedItem = options.FirstOrDefault(o => o.Slug is not null
            && string.Equals(o.Slug, selected, StringComparison.OrdinalIgnoreCase))
            ?? options[0];
        _syncingBaseFilter = false;
    }

    /// <summary>
    /// A null selection passes every row; a slug TargetBases treats as universal passes rows whose
    /// own base slug is universal; any other non-empty slug passes rows filed under it; the empty
    /// slug passes unattributed rows. The universal check must come before the length check.
    /// </summary>
    private static bool MatchesBaseFilter(WardrobeAssetViewModel row, string? selected)
    {
        if (selected is null)
        {
            return true;
        }
        var slug = WardrobeCompatibility.BaseSlug(row.Asset);
        if (TargetBases.IsUniversal(selected))
        {
            return slug is not null && TargetBases.IsUniversal(slug);
        }
        if (selected.Length > 0)
        {
            return WardrobeCompatibility.FilingSlugs(row.Asset).Contains(selected, StringComparer.OrdinalIgnoreCase);
        }
        return WardrobeCompatibility.IsUnattributed(row.Asset);
    }

    private void OnBaseFilterChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncingBaseFilter)
        {
            return;
        }
        ScheduleRebuildGroups();
    }

    /// <summary>
    /// Index 0 sorts by name using current-culture comparison that ignores case; every other index
    /// sorts by ImportedAt. The LINQ ordering is stable, so rows with equal keys keep their library
    /// order.
    /// </summary>
    private IEnumerable<WardrobeAssetViewModel> SortRows(IEnumerable<WardrobeAssetViewModel> rows) => (SortByCombo.SelectedIndex == 0, _sortAscending) switch
    {
        (true, true) => rows.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase),
        (true, false) => rows.OrderByDescending(r => r.Name, StringComparer.CurrentCultureIgnoreCase),
        (false, true) => rows.OrderBy(r => r.Asset.ImportedAt),
        (false, false) => rows.OrderByDescending(r => r.Asset.ImportedAt),
    };

    private void OnSortChanged(object sender, SelectionChangedEventArgs e) => ScheduleRebuildGroups();

    private void OnSortDirectionClicked(object sender, RoutedEventArgs e)
    {
        _sortAscending = !_sortAscending;
        SortDirectionIcon.Glyph = _sortAscending ? "\uE74A" : "\uE74B";
        UpdateSortDirectionLabel();
        ScheduleRebuildGroups();
    }

    /// <summary>
    /// The same localized text serves as the accessible name and the tooltip, so both describe the
    /// current direction.
    /// </summary>
    private void UpdateSortDirectionLabel()
    {
        var name = _strings[_sortAscending ? "Library_SortAscending" : "Library_SortDescending"];
        AutomationProperties.SetName(SortDirectionButton, name);
        ToolTipService.SetToolTip(SortDirectionButton, name);
    }

    private void OnListViewClicked(object sender, RoutedEventArgs e) => SetViewMode(false);

    private void OnGridViewClicked(object sender, RoutedEventArgs e) => SetViewMode(true);

    /// <summary>
    /// Only an actual change is saved, and the stored settings are reloaded and copied with the new
    /// flag so other saved interface settings are kept.
    /// </summary>
    private void SetViewMode(bool grid)
    {
        var changed = grid != _gridView;
        _gridView = grid;
        ApplyViewMode();
        if (changed)
        {
            _interfaceStore.Save(_interfaceStore.Load() with { LibraryGridView = grid });
        }
    }

    private void ApplyViewMode()
    {
        ListViewToggle.IsChecked = !_gridView;
        GridViewToggle.IsChecked = _gridView;
        AssetList.ItemContainerStyle = (Style)Resources[_gridView ? "AssetTileContainerStyle" : "AssetRowContainerStyle"];
        AssetList.ItemsPanel = (ItemsPanelTemplate)Resources[_gridView ? "AssetGridPanel" : "AssetListPanel"];
        AssetList.ItemTemplate = (DataTemplate)Resources[_gridView ? "AssetTileTemplate" : "AssetRowTemplate"];
        TextureItems.ItemsPanel = (ItemsPanelTemplate)Resources[_gridView ? "TextureGridPanel" : "TextureListPanel"];
        TextureItems.ItemTemplate = (DataTemplate)Resources[_gridView ? "TextureTileTemplate" : "TextureRowTemplate"];
        // The layout pass makes the newly assigned items panel available as ItemsPanelRoot before
        // UpdateGridCells looks for it.
        AssetList.UpdateLayout();
        UpdateGridCells();
    }

    private void OnGridHostSizeChanged(object sender, SizeChangedEventArgs e) => UpdateGridCells();

    private void UpdateGridCells()
    {
        if (!_gridView)
        {
            return;
        }
        // With 600 px available, 600/188 ≈ 3.19 rounds to 3 columns of 200 px; with 700 px, 3.72
        // rounds to 4 columns of 175 px. Math.Max keeps at least one column when the width is
        // narrow.
        var available = AssetList.ActualWidth - AssetList.Padding.Left - AssetList.Padding.Right;
        if (available <= 0)
        {
            return;
        }
        var count = Math.Max(1, (int)Math.Round(available / GridDesignCell));
        var cell = Math.Floor(available / count);
        // Widths are set only when the panels have the expected types, and texture tiles share the
        // asset cell width.
        if (AssetList.ItemsPanelRoot is ItemsWrapGrid assetGrid)
        {
            assetGrid.ItemWidth = cell;
        }
        if (TextureItems.ItemsPanelRoot is VariableSizedWrapGrid textureGrid)
        {
            textureGrid.ItemWidth = cell;
        }
    }

    private void OnAssetMenuOpening(object sender, object e)
    {
        if (sender is not MenuFlyout flyout
            || flyout.Target?.DataContext is not WardrobeAssetViewModel row)
        {
            return;
        }
        // Each item carries the row in Tag so its click handler can find its target; the
        // show-on-disk and view-on-store items follow the row's visibility properties, and all
        // others are shown.
        foreach (var item in flyout.Items)
        {
            item.Tag = row;
            item.Visibility = AutomationProperties.GetAutomationId(item) switch
            {
                "LibraryShowOnDiskMenuItem" => row.ShowOnDiskVisibility,
                "LibraryViewOnStoreMenuItem" => row.ViewOnStoreVisibility,
                _ => Visibility.Visible,
            };
        }
    }

    private void OnTextureMenuOpening(object sender, object e)
    {
        if (sender is not MenuFlyout flyout
            || flyout.Target?.DataContext is not LibraryTextureRowViewModel row)
        {
            return;
        }
        // Texture menu items only get the row in Tag, and every item stays visible.
        foreach (var item in flyout.Items)
        {
            item.Tag = row;
        }
    }

    private async void OnImportFileClicked(object sender, RoutedEventArgs e)
    {
        // The picker offers archive and image extensions together, and all chosen paths are handed
        // to RouteImportsAsync.
        var paths = Win32FileDialogs.PickFiles(DownloadFolderWatcher.ArchiveExtensions
            .Concat(TexturePickerDialog.ImageExtensions));
        await RouteImportsAsync(paths);
    }
}
