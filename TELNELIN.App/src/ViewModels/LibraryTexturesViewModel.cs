using TELNELIN.App.Services;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Backing for the Library page's loose-texture group: the catalog list with live filtering
/// and sorting, count and empty-state derived here so the XAML has one bound source, and the
/// missing-file rule — a row whose file is gone shows a "missing" badge and can still be removed.
/// </summary>
public sealed class LibraryTexturesViewModel : BoundObject
{
    private readonly TextureLibraryService _library;
    private readonly TextureThumbnailService _thumbnails;
    private readonly ILocalizedStrings _strings;
    private readonly List<LibraryTextureRowViewModel> _all = [];
    private string _filter = string.Empty;
    private bool _sortByName;
    private bool _sortAscending;

    public LibraryTexturesViewModel(TextureLibraryService library, TextureThumbnailService thumbnails, ILocalizedStrings strings)
    {
        _library = library;
        _thumbnails = thumbnails;
        _strings = strings;
        Load();
    }

    public BoundCollection<LibraryTextureRowViewModel> Visible { get; } = new();

    public string CountLabel => string.Format(
        System.Globalization.CultureInfo.CurrentCulture,
        _strings["Studio_GroupCountFormat"],
        _strings["Library_TexturesGroup"],
        _all.Count);

    public string EmptyText => _strings["Library_TextureEmpty"];

    public Visibility EmptyVisibility => _all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Reloads the catalog. Rows whose file path is unchanged get their thumbnail reused, so a
    /// save or remove doesn't flicker every icon; the rest decode in the background and the
    /// missing rows settle on the badge.
    /// </summary>
    public void Load()
    {
        // Snapshot taken before clearing so thumbnails can carry over; ToDictionary throws if two
        // rows share an Id.
        var previousByID = _all.ToDictionary(r => r.Texture.Id);
        _all.Clear();
        foreach (var texture in _library.GetAll())
        {
            var path = _library.FilePath(texture);
            var row = new LibraryTextureRowViewModel(texture, path, Subtitle(texture));
            // Reuse only when the path matches case-insensitively and the old image had loaded, so
            // a moved file or a still-pending load is decoded again.
            if (previousByID.TryGetValue(texture.Id, out var previous)
                && previous.Thumbnail is not null
                && string.Equals(previous.FilePath, path, StringComparison.OrdinalIgnoreCase))
            {
                row.Thumbnail = previous.Thumbnail;
            }
            else
            {
                // Fire-and-forget: the row is added at once and its thumbnail fills in later.
                _ = LoadThumbnailAsync(row);
            }

            _all.Add(row);
        }

        // Count and empty state read _all, so they change only on reload, never on filtering.
        OnPropertyChanged(nameof(CountLabel));
        OnPropertyChanged(nameof(EmptyVisibility));
        RefreshVisible();
        // Runs after every reload, so a file deleted while the app runs is flagged on the next
        // save, import or remove.
        _ = SettleMissingBadgesAsync();
    }

    /// <summary>Applies the page toolbar's query and sort.</summary>
    public void SetView(string query, bool sortByName, bool sortAscending)
    {
        _filter = query;
        _sortByName = sortByName;
        _sortAscending = sortAscending;
        RefreshVisible();
    }

    /// <summary>
    /// Imports each given texture file; the names of the files that fail come back for the
    /// page to report, and the list reloads.
    /// </summary>
    public async Task<IReadOnlyList<string>> ImportFilesAsync(IEnumerable<string> paths)
    {
        var failed = new List<string>();
        // One failing file does not stop the rest; only CustomizationException is caught, anything
        // else ends the loop and skips the reload.
        foreach (var path in paths)
        {
            try
            {
                await _library.ImportFromFileAsync(path);
            }
            catch (CustomizationException)
            {
                // Only the file name is reported, e.g. "C:\tex\wood.dds" comes back as "wood.dds".
                failed.Add(Path.GetFileName(path));
            }
        }

        Load();
        return failed;
    }

    /// <summary>Removes the selected texture from the library and reloads the list.</summary>
    public void Remove(LibraryTextureRowViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        _library.Remove(row.Texture.Id);
        Load();
    }

    private void RefreshVisible()
    {
        Visible.Clear();
        // An empty filter keeps every row; otherwise the name or source hint must contain it,
        // ignoring case.
        IEnumerable<LibraryTextureRowViewModel> query = _all.Where(r =>
            _filter.Length == 0
            || r.Name.Contains(_filter, StringComparison.OrdinalIgnoreCase)
            || r.Texture.SourceHint.Contains(_filter, StringComparison.OrdinalIgnoreCase));
        // Sorting not by name uses CreatedAt; the default arm is newest first.
        query = (_sortByName, _sortAscending) switch
        {
            (true, true) => query.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase),
            (true, false) => query.OrderByDescending(r => r.Name, StringComparer.CurrentCultureIgnoreCase),
            (false, true) => query.OrderBy(r => r.Texture.CreatedAt),
            _ => query.OrderByDescending(r => r.Texture.CreatedAt),
        };
        foreach (var row in query)
        {
            Visible.Add(row);
        }
    }

    /// <summary>"DDS · 512×512 · 256 KB": the kind hint, dimensions when known, and the stored size.</summary>
    private static string Subtitle(LibraryTexture texture)
    {
        var parts = new List<string>();
        if (texture.SourceHint.Length > 0)
        {
            parts.Add(texture.SourceHint);
        }

        // Dimensions appear only when both are positive, e.g. "DDS · 256 KB" for an unknown size.
        if (texture is { Width: > 0, Height: > 0 })
        {
            parts.Add($"{texture.Width}×{texture.Height}");
        }

        parts.Add(ByteSizeText.Format(texture.ByteSize));
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Missing files are a repaint-level fact, not a startup one: a file can vanish while
    /// TELNELIN runs. One pass per catalog load, off the UI thread for the existence checks.
    /// </summary>
    private async Task SettleMissingBadgesAsync()
    {
        // Copied so a reload during the await cannot shift indexes; the results still go to these
        // row objects.
        var rows = _all.ToList();
        // Only File.Exists runs off-thread; the IsMissing writes below run after the await on the
        // caller's context.
        var missing = await Task.Run(() => rows.Select(r => !File.Exists(r.FilePath)).ToArray());
        for (var i = 0; i < rows.Count; i++)
        {
            rows[i].IsMissing = missing[i];
        }
    }

    private async Task LoadThumbnailAsync(LibraryTextureRowViewModel row)
    {
        try
        {
            // 72 is the requested thumbnail size; a null path leaves the placeholder.
            var path = await _thumbnails.GetFileThumbnailAsync(row.FilePath, 72);
            if (path is not null && !UiEnded("textureThumbnail"))
            {
                row.Thumbnail = new BitmapImage(new Uri(path));
            }
        }
        catch (Exception ex) when (ex is IOException or UriFormatException)
        {
            // No thumbnail is an acceptable settled state — the placeholder stands in.
        }
    }
}
