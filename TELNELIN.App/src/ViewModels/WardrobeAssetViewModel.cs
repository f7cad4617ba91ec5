using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using TELNELIN.App.Services;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.ViewModels;

// Wardrobe asset tile VM.
public sealed partial class WardrobeAssetViewModel : BoundObject
{
    /// <summary>
    /// Resolves every badge, menu and count string; the tile keeps no text of its own.
    /// </summary>
    private readonly ILocalizedStrings _strings;
    /// <summary>
    /// Optional; passed on untouched to BaseAttributionCopy for the category line.
    /// </summary>
    private readonly Func<string, string>? _baseDisplayName;
    /// <summary>
    /// When null, CompanionOfText is always null and the companion line stays collapsed.
    /// </summary>
    private readonly Func<Guid, string>? _assetName;

    public WardrobeAssetViewModel(Asset asset, ILocalizedStrings strings, Func<string, string>? baseDisplayName = null, Func<Guid, string>? assetName = null)
    {
        _strings = strings;
        _baseDisplayName = baseDisplayName;
        _assetName = assetName;
        Asset = asset;
        // Blank defaults; the caller stamps the real terms.
        BaseSearchTerms = string.Empty;
        // Both terms start empty, so until the caller sets them a search can only match through
        // Name.
        FileSearchTerms = string.Empty;
        // Computed once from the paths; later changes to the asset do not update it unless the
        // setter is used.
        HasFilesOnDisk = asset.ArchivePath is not null || asset.ExtractedPath is not null;
    }

    [ObservableProperty]
    public partial ImageSource? Thumbnail { get; set; }

    /// <summary>
    /// The two visibilities derive from Thumbnail, so bindings must hear of them whenever it
    /// changes.
    /// </summary>
    partial void OnThumbnailChanged(ImageSource? value)
    {
        OnPropertyChanged(nameof(ThumbnailVisibility));
        OnPropertyChanged(nameof(PlaceholderVisibility));
    }

    public Asset Asset { get; }
    /// <summary>
    /// These plain setters raise no change notice; after stamping them, call Refresh so the bound
    /// visibilities update.
    /// </summary>
    public bool IsApplied { get; set; }
    /// <summary>This asset is the selected avatar's current base.</summary>
    public bool IsCurrentBase { get; set; }
    public bool AvatarHasBase { get; set; }
    public bool AvatarSelected { get; set; }
    public OutfitCompatibility Compatibility { get; set; }
    public bool IsGhost { get; init; }

    // Present vs Missing — the locator's verdict, stamped by the caller.
    // Absent-file assets are dimmed/badged, never hidden. Default Present.
    public AssetPresence Presence { get; set; }

    /// <summary>On-disk contents have drifted from the recorded fingerprint — dimmed + warned, never blocked.</summary>
    public bool IsCorrupt { get; set; }

    /// <summary>Live links to this asset, stamped by the caller; 0 means unused and the badge stays hidden.</summary>
    public int InUseCount { get; set; }

    /// <summary>The creator-facing name every word about this asset reads.</summary>
    public string Name => Asset.Name;

    // Search terms computed by the caller; empty by default.
    public string BaseSearchTerms { get; init; }
    public string FileSearchTerms { get; init; }

    public bool MatchesSearch(string? filter)
        => LibrarySearch.Matches(filter, Name, BaseSearchTerms, FileSearchTerms);

    public string CategoryText => BaseAttributionCopy.CategoryText(_strings, Asset, _baseDisplayName);

    /// <summary>
    /// Any one of a main prefab path, a candidate prefab or a main scene counts; a null Detection
    /// gives false.
    /// </summary>
    private bool HasPrefab =>
        !string.IsNullOrEmpty(Asset.Detection?.MainPrefabPath) ||
        Asset.Detection?.CandidatePrefabPaths.Count > 0 ||
        Asset.Detection?.HasSceneMain() == true;

    /// <summary>Apply waits for a prefab pick.</summary>
    public bool NeedsPrefabChoice => Asset.Detection?.NeedsPrefabChoice() == true;

    /// <summary>Apply waits for a scene root pick.</summary>
    public bool NeedsSceneRootChoice => Asset.Detection?.NeedsSceneRootChoice() == true;

    private bool IsWearable => Asset.Category.IsWearable();
    /// <summary>
    /// Presence defaults to Present, so an unstamped tile shows the actions that need present
    /// files.
    /// </summary>
    private bool IsPresent => Presence == AssetPresence.Present;

    /// <summary>
    /// Only for an avatar when one is selected and no base is set yet; once a base exists Apply
    /// Base is hidden.
    /// </summary>
    public Visibility ApplyBaseVisibility =>
        Asset.Category == AssetCategory.Base && AvatarSelected && !AvatarHasBase && HasPrefab && IsPresent
            ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Wearables need a base to go on, and an applied one offers Remove instead.
    /// </summary>
    public Visibility ApplyVisibility =>
        IsWearable && AvatarHasBase && !IsApplied && HasPrefab && IsPresent ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Why a tap on this card does nothing, read from <see cref="CurrentTapRefusal"/>, with a fallback while it is tappable.</summary>
    public WardrobeTapRefusal TapRefusal => CurrentTapRefusal ?? WardrobeTapRefusal.FilesMissing;

    /// <summary>The refusal behind the card's tap, null while tappable: base shape → presence → prefab.</summary>
    public WardrobeTapRefusal? CurrentTapRefusal => WardrobeTapRefusals.Classify(AvatarHasBase, IsPresent, HasPrefab);

    public Visibility RemoveVisibility =>
        IsApplied ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Ghost tiles hide the asset menu, so this is their only way to drop the current base.
    /// </summary>
    public Visibility RemoveBaseVisibility =>
        IsGhost && IsCurrentBase ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AssetMenuVisibility =>
        IsGhost ? Visibility.Collapsed : Visibility.Visible;

    public Visibility CustomizeVisibility =>
        Asset.Category == AssetCategory.Style && AvatarHasBase && IsPresent ? Visibility.Visible : Visibility.Collapsed;

    public Visibility CurrentBaseVisibility =>
        IsCurrentBase ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Gates the "Choose version…" item: a present, non-legacy base with 2+ editions.</summary>
    public Visibility ChooseVersionVisibility =>
        Asset.Category == AssetCategory.Base && AvatarSelected && IsPresent && !IsGhost && Asset.Detection is { } bd && !IsLegacySdk2Base && BaseVersionChoices.Editions(bd).Count >= 2
            ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Why choosing a version is refused here: another base is current. Null otherwise.</summary>
    public string? ChooseVersionWhyNot =>
        AvatarHasBase && !IsCurrentBase ? _strings["Studio_ChooseVersionOtherBaseReason"] : null;

    /// <summary>
    /// The compatibility badges stay hidden with no base, since there is nothing to compare
    /// against.
    /// </summary>
    public Visibility CompatibleBadgeVisibility =>
        IsWearable && AvatarHasBase && Compatibility == OutfitCompatibility.Compatible
            ? Visibility.Visible : Visibility.Collapsed;

    public Visibility IncompatibleBadgeVisibility =>
        IsWearable && AvatarHasBase && Compatibility == OutfitCompatibility.Incompatible
            ? Visibility.Visible : Visibility.Collapsed;

    // Missing (on disk expected, file gone).
    public Visibility MissingBadgeVisibility =>
        Presence == AssetPresence.Missing ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Corrupt and the other detection badges give way to the Missing badge when files are absent.
    /// </summary>
    public Visibility CorruptBadgeVisibility =>
        IsPresent && IsCorrupt ? Visibility.Visible : Visibility.Collapsed;

    public Visibility NeedsMaterialsBadgeVisibility =>
        IsPresent && Asset.Detection?.NeedsSeparateMaterials() == true ? Visibility.Visible : Visibility.Collapsed;

    public Visibility CannotAutoSetupBadgeVisibility =>
        IsPresent && Asset.Detection?.CannotAutoSetup() == true ? Visibility.Visible : Visibility.Collapsed;

    public bool IsLegacySdk2Base => Asset.Detection?.IsLegacySdk2Base() == true;

    /// <summary>An avatar asset whose detection found no avatar.</summary>
    public bool HasNoAvatar => Asset.Category == AssetCategory.Base && (Asset.Detection?.HasNoAvatar() ?? false);

    public Visibility LegacySdk2BadgeVisibility =>
        IsLegacySdk2Base ? Visibility.Visible : Visibility.Collapsed;

    public Visibility MadeForWorldsBadgeVisibility =>
        Asset.Category == AssetCategory.World ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Gates the "Show on disk" item — only assets with files to show.</summary>
    public bool HasFilesOnDisk { get; set; }

    public Visibility ShowOnDiskVisibility =>
        HasFilesOnDisk ? Visibility.Visible : Visibility.Collapsed;

    public Uri? ProductUrl => Asset.ProductUrl;

    public Visibility ViewOnStoreVisibility =>
        ProductUrl is null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Links to this asset the caller counted — hidden at 0.</summary>
    public Visibility InUseVisibility => InUseCount > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Reached only when InUseCount is above zero, as InUseVisibility hides the line at 0; 1 reads
    /// "one", 3 goes into the many format.
    /// </summary>
    public string InUseText => InUseCount == 1
        ? _strings["Wardrobe_InUseOne"]
        : _strings.Format("Wardrobe_InUseManyFormat", InUseCount);

    /// <summary>The names of the assets a shared material belongs to, null when there are none.</summary>
    public string? CompanionOfText
    {
        get
        {
            if (_assetName is null)
            {
                return null;
            }

            // A null Detection or a null id list both leave the companion line hidden.
            var ids = Asset.Detection?.CompanionOfAssetIds;
            if (ids is null)
            {
                return null;
            }

            // Ids that resolve to null or empty names are dropped; if none remain, the line stays
            // hidden.
            var names = ids.Select(_assetName).Where(n => !string.IsNullOrEmpty(n)).ToList();
            return names.Count == 0 ? null : _strings.Format("Wardrobe_MaterialsForFormat", string.Join(", ", names));
        }
    }

    /// <summary>
    /// Reads CompanionOfText, so each evaluation walks the ids and resolves names again.
    /// </summary>
    public Visibility CompanionOfVisibility =>
        CompanionOfText is null ? Visibility.Collapsed : Visibility.Visible;

    // A shared material hides the category line while the companion line is shown.
    public bool IsPairedMaterial => Asset.Detection?.CompanionOfAssetIds.Count > 0;

    /// <summary>
    /// The category line returns when the companion text is null, for example when no names
    /// resolve, so the tile never loses both lines.
    /// </summary>
    public Visibility CategoryVisibility =>
        !IsPairedMaterial || CompanionOfText is null ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ThumbnailVisibility =>
        Thumbnail is not null ? Visibility.Visible : Visibility.Collapsed;

    public Visibility PlaceholderVisibility =>
        Thumbnail is null ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// An empty property name tells bindings that every property may have changed.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);

    /// <summary>Re-announces a refreshed asset's metadata on a live card and stamps a non-null thumbnail. Must run on the UI thread.</summary>
    public void RefreshMetadata(ImageSource? thumbnail)
    {
        // Name and ProductUrl read through to Asset, which can change under a live card and raises
        // no notices itself.
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(ProductUrl));
        OnPropertyChanged(nameof(ViewOnStoreVisibility));
        // A null thumbnail leaves the current image, so a failed reload never blanks the tile.
        if (thumbnail is not null)
        {
            Thumbnail = thumbnail;
        }
    }
}
