using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.ViewModels;

public sealed partial class ImportItemViewModel : BoundObject
{
    private readonly ILocalizedStrings _strings;
    // Resolves a detection's target_base token to the display name the catalog
    // uses ("Unity 5", "Unity 6", "No specific base"), so the status line and the
    // category chip share one spelling.
    private readonly Func<string, string>? _baseDisplayName;

    /// <summary>
    /// Wraps one import queue item for its card. The optional resolvers supply the
    /// catalog's base display names and companion asset names.
    /// </summary>
    public ImportItemViewModel(ImportItem item, ILocalizedStrings strings,
        Func<string, string>? baseDisplayName = null,
        Func<System.Guid, string?>? assetName = null)
    {
        // The resolvers stay optional; without them the status text uses the raw base token and
        // leaves out the paired-companion hint.
        _strings = strings;
        _baseDisplayName = baseDisplayName;
        _assetName = assetName;
        Item = item;
        // Seeds the Show in folder gate from the archive path.
        _archiveOnDisk = !string.IsNullOrEmpty(item.ArchivePath);
    }

    // Resolves a companion's asset id to its asset name at display time.
    private readonly Func<System.Guid, string?>? _assetName;

    /// <summary>
    /// The card's thumbnail; <see langword="null"/> until one is loaded. A change
    /// re-raises the thumbnail and placeholder visibilities.
    /// </summary>
    [ObservableProperty]
    public partial ImageSource? Thumbnail { get; set; }

    /// <summary>
    /// What the pipeline is doing with this item right now; a change re-raises
    /// every property.
    /// </summary>
    [ObservableProperty]
    public partial ImportActivity Activity { get; set; }

    /// <summary>
    /// The live download byte count; <see langword="null"/> when no live count is known.
    /// </summary>
    [ObservableProperty]
    public partial DownloadProgress? Download { get; set; }

    public ImportItem Item { get; private set; }

    public string FileName => Item.FileName;
    /// <summary>
    /// An empty title falls back to the product id, and then to the localized unknown-product text.
    /// </summary>
    public string ProductLabel =>
        Item.Page?.Title is { Length: > 0 } title
            ? title
            : Item.Page?.ProductId ?? _strings["Wardrobe_UnknownProduct"];
    public Uri? ProductUrl => Item.Page?.Url;
    public string StatusText => Activity switch
    {
        ImportActivity.Extracting => _strings["Wardrobe_StatusExtracting"],
        ImportActivity.Analyzing => _strings["Wardrobe_StatusAnalyzing"],
        ImportActivity.Promoting => _strings["Wardrobe_StatusPromoting"],
        _ => Item.Status switch
        {
            // A terminal extraction outcome's named copy.
            ImportStatus.Downloaded or ImportStatus.Failed when
                ExtractionFailureCopy.StatusText(_strings, Item) is { } failureCopy => failureCopy,
            // Not "Couldn't read this file": this is a wrong password, not a
            // broken archive.
            ImportStatus.NeedsPassword when
                Item.FailureReason == "archive-password-wrong" => _strings["Wardrobe_StatusWrongPassword"],
            ImportStatus.Detected => DetectedText(),
            // Legacy SDK 2.0 _Base: the importer does not support the interim SDK,
            // so the row says so instead of implying the shortcut worked.
            ImportStatus.Ready when Item.Detection?.IsLegacySdk2Base() is true =>
                _strings["Wardrobe_StatusReadyLegacySdk2"],
            // Informational warnings ride beside the copy without changing the
            // status. Paired companions: the hint names which models come along.
            ImportStatus.Ready when PairedOwnerNames() is { Length: > 0 } owners =>
                string.Format(CultureInfo.CurrentCulture,
                    _strings["Wardrobe_StatusReadyPairedFormat"], owners),
            ImportStatus.Ready when Item.Detection?.CannotAutoSetup() is true =>
                _strings["Wardrobe_StatusReadyCannotAutoSetup"],
            // A Made-for-Worlds avatar: world-only. A companion wins when both apply.
            ImportStatus.Ready when Item.Detection?.Category ==
                AssetCategory.MadeForWorldsAvatar => _strings["Wardrobe_StatusReadyMadeForWorlds"],
            ImportStatus.Ready when Item.Detection?.NeedsSeparateMaterials() is true =>
                _strings["Wardrobe_StatusReadyNeedsMaterials"],
            // Bytes once the download has reported any; the gauge below carries
            // the live frames.
            ImportStatus.Downloading
                when Download is { } progress && progress.BytesReceived > 0L =>
                DownloadText(progress),
            // The naming convention ("OutfitImported" in the table).
            _ => _strings["Wardrobe_Status" + Item.Status.ToString()]
        }
    };

    public bool IsProcessing => Activity != ImportActivity.None;

    /// <summary>
    /// Tied to Activity, so the bar tracks the same changes that re-raise every property.
    /// </summary>
    public Visibility ProgressVisibility =>
        IsProcessing ? Visibility.Visible : Visibility.Collapsed;

    // Show in folder (context menu) gate: recomputed when the archive's presence
    // on disk changes.
    private bool _archiveOnDisk;
    public bool ArchiveOnDisk
    {
        get => _archiveOnDisk;
        set
        {
            // SetProperty returns false on an unchanged value, so the dependent visibility is
            // raised only on a real change.
            if (SetProperty(ref _archiveOnDisk, value))
            {
                OnPropertyChanged(nameof(ShowInFolderVisibility));
            }
        }
    }

    /// <summary>
    /// The card's download gauge: shown exactly when the <see cref="ImportRowPhase"/>
    /// is Downloading.
    /// </summary>
    public Visibility DownloadBarVisibility =>
        Phase == ImportRowPhase.Downloading ? Visibility.Visible : Visibility.Collapsed;

    // The gauge's 0..100 scale; 0 while the total is unknown.
    public double DownloadPercent =>
        (Download?.Fraction ?? 0d) * 100d;

    /// <summary>
    /// No fraction means the total is unknown, so the gauge spins instead of sitting at 0.
    /// </summary>
    public bool IsDownloadIndeterminate => Download?.Fraction is null;

    // Sizes through ByteSizeText; the percentage truncated to an integer.
    private string DownloadText(DownloadProgress progress)
    {
        // Both the fraction and the total are needed for the full line. The percentage is floored,
        // so 0.999 shows 99 and a download reads 100 only once it is complete.
        return progress.Fraction is { } fraction && progress.TotalBytes is { } total
            ? string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_DownloadProgressFormat"],
                ByteSizeText.Format(progress.BytesReceived), ByteSizeText.Format(total), (int)Math.Floor(fraction * 100d))
            : string.Format(CultureInfo.CurrentCulture,
                _strings["Wardrobe_DownloadProgressNoTotalFormat"], ByteSizeText.Format(progress.BytesReceived));
    }

    /// <summary>
    /// The names of the assets this item is a companion of, for the status hint.
    /// Null when none resolve.
    /// </summary>
    private string? PairedOwnerNames()
    {
        // Without a resolver or a detection there is nothing to name, so the ready copy falls
        // through to the next warning.
        if (_assetName is null || Item.Detection is not { } detection) { return null; }
        var names = detection.CompanionOfAssetIds
            .Select(_assetName)
            .Where(n => !string.IsNullOrEmpty(n))
            .ToList();
        // Ids whose name resolves to null or empty are dropped; two resolved names read "A, B".
        // When none resolve, null lets the switch try the other ready hints.
        return names.Count > 0 ? string.Join(", ", names) : null;
    }

    private string DetectedText()
    {
        var d = Item.Detection;
        // No detection, or a detection of the NeedsReview tier, gets the generic review copy
        // instead of a category.
        if (d is null or { Tier: DetectionTier.T3ManualFallback })
        {
            return _strings["Wardrobe_StatusNeedsReview"];
        }
        // Detector category token -> localized "category.*"; target base through
        // the single resolver after the universal-sentinel rule.
        var category = _strings["Wardrobe_Category" + d.Category.ToString()];
        // The universal-sentinel check comes before the empty check, so a universal base always
        // shows the localized "any base" text and never reaches the resolver.
        if (TargetBases.IsUniversal(d.TargetBase))
        {
            return string.Format(CultureInfo.CurrentCulture,
                _strings["Wardrobe_DetectedWithBaseFormat"], category, _strings["Wardrobe_BaseAny"]);
        }
        // An empty base drops the base part entirely; a non-empty base is safe to index, so [0]
        // and [1..] cannot throw here. A token "unity5" without a resolver shows as "Unity5".
        return string.IsNullOrEmpty(d.TargetBase)
            ? string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_DetectedFormat"], category)
            // The catalog's "Unity 5"/"No specific base" spelling when the
            // resolver is at hand; otherwise the token with its first letter
            // upper-cased.
            : string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_DetectedWithBaseFormat"],
                category, _baseDisplayName?.Invoke(d.TargetBase)
                    ?? char.ToUpperInvariant(d.TargetBase[0]) + d.TargetBase[1..]);
    }

    /// <summary>
    /// The product line's link to Booth: visible whenever the product has a URL.
    /// </summary>
    public Visibility ProductLinkVisibility =>
        ProductUrl != null ? Visibility.Visible : Visibility.Collapsed;

    // Crossfade swap: the image and the placeholder glyph both follow Thumbnail.
    public Visibility ThumbnailVisibility =>
        Thumbnail != null ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The exact inverse of ThumbnailVisibility, so exactly one of image and glyph is ever shown.
    /// </summary>
    public Visibility PlaceholderVisibility =>
        Thumbnail != null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The row's single phase, the one place that expresses the status-to-button
    /// matrix; the visibility properties below are thin projections.
    /// Working precedes Item.Status (mid-promote is an activity, not a status).
    /// </summary>
    public ImportRowPhase Phase =>
        Activity != ImportActivity.None ? ImportRowPhase.Working
        : Item.Status == ImportStatus.Downloading ? ImportRowPhase.Downloading
        : Item.Status == ImportStatus.NeedsPassword ? ImportRowPhase.NeedsPassword
        : Item.Status == ImportStatus.Detected && (Item.AssetId is null && Item.Detection is not null)
            ? ImportRowPhase.NeedsReview
        : Item.Status == ImportStatus.Ready ? ImportRowPhase.Ready
        : Item.Status == ImportStatus.Failed ? ImportRowPhase.Failed
        : ImportRowPhase.Queued;

    // The identity fields are all absent: no product page and no metadata
    // confidence. The product line does not exist until the user gives it
    // something to say.
    private bool HasNoProductIdentity =>
        Item is { Page: null, MetadataConfidence: MetadataConfidence.None };

    /// <summary>
    /// Hidden while work or a download is running.
    /// </summary>
    public Visibility MetadataVisibility =>
        Phase is ImportRowPhase.Working or ImportRowPhase.Downloading ? Visibility.Collapsed
        : Visibility.Visible;

    /// <summary>
    /// With no page and unknown confidence the button offers to add a link; otherwise it offers a
    /// choice.
    /// </summary>
    public string MetadataButtonText => _strings[HasNoProductIdentity
        ? "Wardrobe_MetadataAddLinkLabel" : "Wardrobe_MetadataChooseLabel"];

    /// <summary>Highlights the metadata button when the product has no identity.</summary>
    public bool NeedsProductLink => HasNoProductIdentity && MetadataVisibility == Visibility.Visible;

    public Visibility ReadyVisibility =>
        Phase == ImportRowPhase.Ready ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Dismiss is offered only on rows that stopped for the user or failed, never while working,
    /// downloading, queued or ready.
    /// </summary>
    public Visibility DismissVisibility => Phase is ImportRowPhase.NeedsReview
        or ImportRowPhase.NeedsPassword or ImportRowPhase.Failed ? Visibility.Visible : Visibility.Collapsed;

    // Shown on every row that is not ready to promote.
    public Visibility InFlightVisibility =>
        Item.Status != ImportStatus.Ready ? Visibility.Visible : Visibility.Collapsed;

    // Needs an archive path and the archive on disk.
    public Visibility ShowInFolderVisibility =>
        string.IsNullOrEmpty(Item.ArchivePath) || !ArchiveOnDisk
            ? Visibility.Collapsed : Visibility.Visible;

    public Visibility DuplicateVisibility =>
        Item.IsPossibleDuplicate ? Visibility.Visible : Visibility.Collapsed;

    // The password entry row, shown under NeedsPassword.
    public Visibility PasswordVisibility =>
        Phase == ImportRowPhase.NeedsPassword ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ReviewVisibility =>
        Phase == ImportRowPhase.NeedsReview ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Swaps in a fresh snapshot of the item and re-raises every computed property
    /// at once.
    /// </summary>
    public void Update(ImportItem item)
    {
        Item = item;
        // Update reseeds the Show in folder gate from the new snapshot by writing the field
        // directly; the empty-name raise below covers ArchiveOnDisk and ShowInFolderVisibility
        // anyway.
        _archiveOnDisk = !string.IsNullOrEmpty(item.ArchivePath);
        // Every computed property reads Item, so one empty-name raise replaces naming each of
        // them.
        OnPropertyChanged(string.Empty);
    }

    partial void OnThumbnailChanged(ImageSource? value)
    {
        OnPropertyChanged(nameof(ThumbnailVisibility));
        OnPropertyChanged(nameof(PlaceholderVisibility));
    }

    partial void OnActivityChanged(ImportActivity value)
    {
        // An empty name re-raises every property, because Phase, StatusText and all visibilities
        // hang off Activity.
        OnPropertyChanged(string.Empty);
    }

    partial void OnDownloadChanged(DownloadProgress? value)
    {
        // Download changes raise only these three; DownloadBarVisibility follows Phase, which
        // moves with Activity or Update, both of which already re-raise every property.
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(DownloadPercent));
        OnPropertyChanged(nameof(IsDownloadIndeterminate));
    }
}
