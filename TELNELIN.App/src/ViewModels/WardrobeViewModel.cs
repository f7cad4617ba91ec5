using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Detection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
namespace TELNELIN.App.ViewModels;
/// <summary>
/// Rows for the import queue. Every row change arrives from the intake through the dispatcher, so
/// the list is only touched on the UI thread.
/// </summary>
public sealed class WardrobeViewModel : BoundObject
{
    public BoundCollection<ImportItemViewModel> Items { get; } = new();

    /// <summary>
    /// True while there are no captures to show, for the auto-import hint under
    /// the empty drop zone.
    /// </summary>
    public Visibility EmptyHintVisibility
        => Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Shown while any row has not finished. Re-raised on every change to the list
    /// and on every row refresh.
    /// </summary>
    public Visibility ImportingStripVisibility
        => Items.Any(i => !IsFinished(i.Item))
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Shown while there are enough finished rows to dismiss several at once;
    /// the button that turns on dismisses them all.
    /// </summary>
    public Visibility DismissFinishedVisibility
        => Items.Count(i => IsFinished(i.Item)) > 1
            ? Visibility.Visible
            : Visibility.Collapsed;

    public void DismissFinished()
    {
        // Copied to a list first: Dismiss can raise ItemRemoved, and a removal must not change the
        // list while it is being enumerated.
        foreach (var model in Items.Where(i => IsFinished(i.Item)).ToList())
            _intake.Dismiss(model.Item);
    }

    static bool IsFinished(ImportItem item)
        => item.Status is ImportStatus.Failed or ImportStatus.Ready;
    /// <summary>
    /// The intake owns the rows; this model only mirrors its events.
    /// </summary>
    readonly IImportIntakeService _intake;
    readonly IImportItemRepository _repository;
    readonly IAssetRepository _assets;
    readonly IThumbnailCache _thumbnails;
    readonly IStoreNavigator _navigator;
    readonly ILocalizedStrings _strings;
    readonly IBaseFingerprintSource _fingerprints;
    readonly DispatcherQueue _dispatcher;
    public WardrobeViewModel(IImportIntakeService intake, IImportItemRepository repository, IAssetRepository assets,
        IThumbnailCache thumbnails, IStoreNavigator navigator, ILocalizedStrings strings, IBaseFingerprintSource fingerprints)
    {
        _intake = intake;
        _repository = repository;
        _assets = assets;
        _thumbnails = thumbnails;
        _navigator = navigator;
        _strings = strings;
        _fingerprints = fingerprints;
        // Captured in the constructor, so the model must be built on the UI thread for queued work
        // to land there.
        _dispatcher = DispatcherQueue.GetForCurrentThread();
        // A capture deleted while the app was closed stays on the shelf until
        // something looks: drop the stale rows before the queue is loaded.
        _intake.RemoveMissing();
        // Pending rows load before the events are hooked, so no intake event can add a row that is
        // then listed a second time.
        foreach (var item in _repository.GetPending())
            Items.Add(Wrap(item));
        // The three visibilities derive from the list, so each membership change re-raises all of
        // them.
        Items.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(EmptyHintVisibility));
            OnPropertyChanged(nameof(ImportingStripVisibility));
            OnPropertyChanged(nameof(DismissFinishedVisibility));
        };
        // Newest first: added rows go to the top.
        _intake.ItemAdded += (_, e) => _dispatcher.TryEnqueue(() => Items.Insert(0, Wrap(e.Item)));
        // A change for a row no longer in the list is dropped in RefreshItem.
        _intake.ItemChanged += (_, e) => _dispatcher.TryEnqueue(() => RefreshItem(e.Item));
        _intake.ItemRemoved += (_, e) => _dispatcher.TryEnqueue(() => RemoveItem(e.Item));
        _intake.ItemActivityChanged += (_, e) => _dispatcher.TryEnqueue(() => SetActivity(e.ItemId, e.Activity));
        _intake.ItemDownloadProgressChanged += (_, e) => _dispatcher.TryEnqueue(() => SetDownload(e.ItemId, e.Progress));
    }
    public void ImportFiles(IEnumerable<string> paths)
    {
        foreach (var path in paths)
            _intake.RecordManualImport(path);
    }
    public void OpenInStore(ImportItemViewModel item)
        => OpenInStore(item.ProductUrl);
    public void OpenInStore(Uri? productUrl)
    {
        if (productUrl is not null)
            _navigator.OpenInStore(productUrl);
    }
    // Built through the dispatcher: the intake's events fire off the UI thread,
    // and the model's thumbnail load starts as soon as it is wrapped — a bitmap
    // created off the UI thread fails later there, so its image never appears.
    ImportItemViewModel Wrap(ImportItem item)
    {
        // Activity and download are seeded from the intake, since their events may have fired
        // before this row existed.
        var model = new ImportItemViewModel(item, _strings, BaseDisplayName, AssetName)
        {
            Activity = _intake.GetActivity(item.Id),
            Download = _intake.GetDownloadProgress(item.Id),
        };
        LoadThumbnailAsync(model);
        SettleArchivePresenceAsync(model);
        return model;
    }
    string? AssetName(Guid assetId)
        => _assets.Find(assetId)?.Name;
    /// <summary>
    /// A lookup miss means the row was removed already; the update is dropped.
    /// </summary>
    void SetActivity(Guid itemId, ImportActivity activity)
    {
        var model = Items.FirstOrDefault(i => i.Item.Id == itemId);
        if (model is not null)
            model.Activity = activity;
    }
    void SetDownload(Guid itemId, DownloadProgress progress)
    {
        var model = Items.FirstOrDefault(i => i.Item.Id == itemId);
        if (model is not null)
            model.Download = progress;
    }
    string BaseDisplayName(string slug) => _fingerprints.Current.DisplayNameFor(slug);
    void RefreshItem(ImportItem item)
    {
        var model = Items.FirstOrDefault(i => i.Item.Id == item.Id);
        if (model is null)
        {
            return;
        }
        // Thumbnail and archive presence are settled again because the item's paths may have
        // changed; the thumbnail load returns at once once one is set.
        model.Update(item);
        LoadThumbnailAsync(model);
        SettleArchivePresenceAsync(model);
        // Status changes do not touch the list, so the strip visibilities are raised here by hand.
        OnPropertyChanged(nameof(ImportingStripVisibility));
        OnPropertyChanged(nameof(DismissFinishedVisibility));
    }
    void RemoveItem(ImportItem item)
    {
        var model = Items.FirstOrDefault(i => i.Item.Id == item.Id);
        if (model is not null)
            Items.Remove(model);
    }
    // The archive-on-disk label is honest only when the file is really there; the
    // check runs off the UI thread so a slow disk cannot stall paint.
    async void SettleArchivePresenceAsync(ImportItemViewModel model)
    {
        try
        {
            var path = model.Item.ArchivePath;
            // An empty or missing path counts as absent without touching the disk.
            var exists = !string.IsNullOrEmpty(path) && await System.Threading.Tasks.Task.Run(() => System.IO.File.Exists(path));
            // Written back through the dispatcher, since the await may resume off the UI thread.
            _dispatcher.TryEnqueue(() => model.ArchiveOnDisk = exists);
        }
        catch (Exception)
        {
            // A check that fails says nothing either way, leaving the label's
            // last settlement.
        }
    }
    async void LoadThumbnailAsync(ImportItemViewModel model)
    {
        try
        {
            // Loaded only once per row; a later refresh keeps the existing bitmap.
            if (model.Thumbnail is not null)
            {
                return;
            }
            var path = await _thumbnails.GetOrFetchAsync(model.Item);
            if (path is null)
            {
                return;
            }
            var uri = new Uri(path);
            _dispatcher.TryEnqueue(() =>
            {
                try
                {
                    // Skips creating the bitmap once the UI has ended.
                    if (UiEnded("trayThumbnail"))
                    {
                        return;
                    }
                    model.Thumbnail = new BitmapImage(uri);
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception)
        {
        }
    }
}
