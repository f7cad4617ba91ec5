/*
 * Backs the wardrobe library screen. It keeps the avatar projects and one row per listed library
 * asset, and it sends wear, swap, base, edition and removal actions through RunAsync. RunAsync
 * refuses while IsBusy is set, narrates progress into BusyText, and always reloads when it
 * finishes. Load rebuilds the rows from the repositories and carries over what the old rows knew.
 * RefreshStates then marks each row against the selected avatar and adds placeholder rows for
 * deleted items that are still worn, and a background sweep fills in file state. After a verified
 * operation, a shader notice is built from advisories, a material audit and package plans, while
 * the companion, attach and tap-refusal notices each remember the asset they are about.
 */
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Detection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TELNELIN.App.ViewModels;

public sealed partial class WardrobeLibraryViewModel : BoundObject
{
    private readonly IAssetRepository _assets;
    private readonly IAvatarProjectRepository _projects;
    private readonly IWardrobeService _wardrobe;
    private readonly IImportIntakeService _intake;
    private readonly IToggleService _toggles;
    private readonly IAssetLedgerService _ledger;
    private readonly IAssetTombstoneRepository _tombstones;
    private readonly ILocalizedStrings _strings;
    private readonly KnownGoodVersions _knownGood;
    private readonly IStoreMetadataFetcher _metadata;
    private readonly IThumbnailCache _thumbnails;
    private readonly IThumbnailJanitor _janitor;
    private readonly IImportItemRepository _items;
    private readonly ImportRowGate _rowGate;
    private readonly IBaseFingerprintSource _fingerprints;
    private readonly EditorStartupStatus _startupStatus;
    private readonly OutfitSwapper _swapper;
    private readonly IProjectRestoreService _restore;
    /// <summary>
    /// Taken from the constructing thread, so the view model is expected to be built on the UI
    /// thread. Intake events, startup narration and sweep results all come back through this queue
    /// before they touch bound state.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher;
    /// <summary>
    /// Raised by each StartBackgroundRowSweep. A running sweep whose captured number no longer
    /// matches stops, and its queued updates are dropped, so only the newest sweep writes to rows.
    /// </summary>
    private int _sweepVersion;

    /// <summary>
    /// Ordered by LastUsedAt, newest first, by Load.
    /// </summary>
    public BoundCollection<AvatarProject> Avatars { get; } = new();
    public BoundCollection<WardrobeAssetViewModel> Items { get; } = new();

    public WardrobeLibraryViewModel(
        IAssetRepository assets,
        IAvatarProjectRepository projects,
        IWardrobeService wardrobe,
        IToggleService toggles,
        IImportIntakeService intake,
        IAssetLedgerService ledger,
        IAssetTombstoneRepository tombstones,
        ILocalizedStrings strings,
        KnownGoodVersions knownGood,
        IStoreMetadataFetcher metadata,
        IThumbnailCache thumbnails,
        IThumbnailJanitor janitor,
        IImportItemRepository items,
        ImportRowGate rowGate,
        IBaseFingerprintSource fingerprints,
        EditorStartupStatus startupStatus,
        OutfitSwapper swapper,
        IProjectRestoreService restore)
    {
        _assets = assets;
        _projects = projects;
        _wardrobe = wardrobe;
        _intake = intake;
        _toggles = toggles;
        _ledger = ledger;
        _tombstones = tombstones;
        _strings = strings;
        _knownGood = knownGood;
        _metadata = metadata;
        _thumbnails = thumbnails;
        _janitor = janitor;
        _items = items;
        _rowGate = rowGate;
        _fingerprints = fingerprints;
        _startupStatus = startupStatus;
        _swapper = swapper;
        _restore = restore;
        _dispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();

        // EmptyHintVisibility depends only on Items.Count, so every add, remove or clear of the
        // rows raises its change.
        Items.CollectionChanged += (_, _) => OnPropertyChanged(nameof(EmptyHintVisibility));
        // Intake events may arrive off the UI thread. Only an item reaching Ready queues a reload;
        // other status changes leave the library alone.
        intake.ItemChanged += (_, e) =>
        {
            if (e.Item.Status == ImportStatus.Ready) _dispatcher.TryEnqueue(Load);
        };
        intake.CompanionPaired += (_, e) => _dispatcher.TryEnqueue(() => OnCompanionPaired(e));
        // Filled once at construction so the lists are populated before the view binds.
        Load();
    }

    [ObservableProperty]
    private AvatarProject? _selectedAvatar;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _busyText = string.Empty;

    /// <summary>
    /// Derived from IsBusy and BusyText; the partial change handlers at the end of the class raise
    /// it when either changes.
    /// </summary>
    public string BusyWhyNot => ReasonText.Of(WardrobeWhyNot.WhileBusy(IsBusy, BusyText), _strings);

    [ObservableProperty] private string _shaderNoticeText = string.Empty;
    [ObservableProperty] private bool _shaderNoticeOpen;
    [ObservableProperty] private InfoBarSeverity _shaderNoticeSeverity;

    [ObservableProperty] private string _companionNoticeText = string.Empty;
    [ObservableProperty] private bool _companionNoticeOpen;
    /// <summary>The companion the notice is showing for.</summary>
    private Guid _companionNoticeAssetId;

    [ObservableProperty] private string _attachNoticeText = string.Empty;
    [ObservableProperty] private bool _attachNoticeOpen;
    /// <summary>
    /// The asset whose attach notice is open; UndoAttachAsync takes off that row's outfit.
    /// </summary>
    private Guid _attachNoticeAssetId;

    [ObservableProperty] private string _tapRefusedText = string.Empty;
    [ObservableProperty] private bool _tapRefusedOpen;
    /// <summary>The reason the notice is showing for, and what it was showing them — so a refresh
    /// that merely restates them leaves the notice alone, and any change makes it true again.</summary>
    private (Guid AssetId, Guid? ProjectId, WardrobeTapRefusal Refusal)? _tapRefused;

    public Visibility OutfitSwitchVisibility =>
        SelectedAvatar is { } avatar && OutfitSwitch.WardrobeOffers(avatar)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Shows the notice only when the paired mesh is the selected avatar's base or one of its
    /// applied outfits. The project is re-read from the repository by id so recently applied
    /// outfits count.
    /// </summary>
    private void OnCompanionPaired(CompanionPairedEventArgs e)
    {
        var project = SelectedAvatar is { } avatar ? _projects.Find(avatar.Id) : null;
        if (project is null || (project.BaseAssetId != e.MeshAssetId && !project.AppliedOutfits.Any(o => o.AssetId == e.MeshAssetId))) return;
        // A mesh asset that is no longer in the repository shows no notice.
        if (_assets.Find(e.MeshAssetId) is not { } asset) return;
        _companionNoticeAssetId = asset.Id;
        CompanionNoticeText = _strings.Format("Wardrobe_CompanionNoticeFormat", asset.Name);
        CompanionNoticeOpen = true;
    }

    /// <summary>Attach the materials the notice found. False when the pick is no longer there — says so itself.</summary>
    public async Task<bool> ImportPairedMaterialsAsync()
    {
        // Looked up by the remembered id. If a reload dropped the row, the notice closes and false
        // is returned without running anything.
        if (Items.FirstOrDefault(i => i.Asset.Id == _companionNoticeAssetId) is not { } row)
        {
            CompanionNoticeOpen = false;
            return false;
        }

        CompanionNoticeOpen = false;
        // Passing true makes the shader notice follow. The result is also false when no avatar is
        // selected or another action is running.
        return await RunAsync(row, (p, id, progress, ct) => _wardrobe.ImportLinkedCompanionsAsync(p, id, progress, ct), true);
    }

    /// <summary>Visible while the library holds no rows.</summary>
    public Visibility EmptyHintVisibility => Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Three outcomes: no avatar, a base asset that is still found (named by the format string), or
    /// no usable base, which covers a base id whose asset is gone. RefreshStates raises its change.
    /// </summary>
    public string BaseStatusText
    {
        get
        {
            if (SelectedAvatar is null) return _strings["Wardrobe_NoAvatarStatus"];
            if (SelectedAvatar.BaseAssetId is { } baseAssetId &&
                _assets.Find(baseAssetId) is { } baseAsset)
            {
                return string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_BaseStatusFormat"], baseAsset.Name);
            }

            return _strings["Wardrobe_NoBaseStatus"];
        }
    }

    public void Load()
    {
        if (UiEnded("wardrobeList")) return;
        // The id is kept before the list is cleared because GetAll yields fresh project objects,
        // so the selection is matched by id rather than by reference.
        var selectedId = SelectedAvatar?.Id;
        Avatars.Clear();
        foreach (var project in _projects.GetAll().OrderByDescending(p => p.LastUsedAt)) Avatars.Add(project);
        // Falls back to the most recently used project, which is first after ordering, and to null
        // when there are none. For example, with B used today and A yesterday and A selected, A is
        // reselected; if A was deleted, B is selected.
        SelectedAvatar = Avatars.FirstOrDefault(p => p.Id == selectedId) ?? Avatars.FirstOrDefault();

        // Rows carry over what the previous rows already knew, thumbnail included while its path is unchanged.
        var shown = Items.ToDictionary(i => i.Asset.Id);
        Items.Clear();

        // Only categories accepted by Lists become rows, newest import first.
        foreach (var asset in _assets.GetAll()
                     .Where(a => Lists(a.Category))
                     .OrderByDescending(a => a.ImportedAt))
        {
            var row = Wrap(asset);
            if (shown.TryGetValue(asset.Id, out var existing))
            {
                // Sweep results are copied so rows don't show default file state until the new
                // sweep reaches them.
                row.IsCorrupt = existing.IsCorrupt;
                row.Presence = existing.Presence;
                row.HasFilesOnDisk = existing.HasFilesOnDisk;
                // The decoded image is reused only when the path matches ignoring case. Otherwise
                // Thumbnail stays null and the background sweep decodes the new file.
                if (existing.Thumbnail is not null &&
                    string.Equals(existing.Asset.ThumbnailPath, asset.ThumbnailPath, StringComparison.OrdinalIgnoreCase))
                {
                    row.Thumbnail = existing.Thumbnail;
                }
            }
            Items.Add(row);
        }

        // States come first because they add placeholder rows and set the facts the tap-refusal
        // check reads. The sweep starts last, over the final set of rows.
        RefreshStates();
        RecheckTapRefusal();
        StartBackgroundRowSweep();
    }

    /// <summary>The categories the wardrobe's rows are loaded from.</summary>
    public static bool Lists(AssetCategory category) => category is AssetCategory.Outfit or AssetCategory.Base
        or AssetCategory.Ability or AssetCategory.WaveAnimation or AssetCategory.MotionPack
        or AssetCategory.Expression or AssetCategory.Hair or AssetCategory.Accessory or AssetCategory.Texture
        or AssetCategory.Lollipop;

    /// <summary>Whether the avatar can take this clothing.</summary>
    public OutfitCompatibility EvaluateCompatibility(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Compared against the selected avatar's base asset. The base is null when there is no
        // avatar, no base id, or the base asset has left the repository.
        return _wardrobe.EvaluateCompatibility(
            row.Asset,
            SelectedAvatar?.BaseAssetId is { } baseId ? _assets.Find(baseId) : null);
    }

    /// <summary>The base this avatar wears, as shown to the user.</summary>
    public string BaseSlugDisplay()
    {
        var baseAsset = SelectedAvatar?.BaseAssetId is { } id ? _assets.Find(id) : null;
        // A universal slug reads as the "any base" string; any other slug reads as its display
        // name from the current fingerprint source.
        return DisplaySlug(WardrobeCompatibility.BaseSlug(baseAsset));
    }

    /// <summary>The dress's base, named two ways when they disagree and one way when they can't.</summary>
    public string TargetSlugDisplay(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        return BaseAttributionCopy.TargetText(_strings, row.Asset, _fingerprints.Current.DisplayNameFor);
    }

    /// <summary>The other pieces this would take off — those already owning a slot it needs.</summary>
    public IReadOnlyList<WardrobeAssetViewModel> FindSlotConflicts(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Read fresh from the repository. No selected avatar, or a project that is gone, gives an
        // empty list.
        var project = SelectedAvatar is { } avatar ? _projects.Find(avatar.Id) : null;
        if (project is null) return [];

        var conflicts = new List<WardrobeAssetViewModel>();
        // Each conflicting asset is mapped back to its library row. Assets without a row give null
        // and are dropped by OfType, so the result can be shorter than the wardrobe's list.
        conflicts.AddRange(_wardrobe.FindSlotConflicts(project, row.Asset)
            .Select(asset => Items.FirstOrDefault(i => i.Asset.Id == asset.Id))
            .OfType<WardrobeAssetViewModel>());

        return conflicts;
    }

    /// <summary>Published the moment a base prefab is applied.</summary>
    public event EventHandler? BaseApplied;

    /// <summary>Published the moment a dress's pieces go on.</summary>
    public event EventHandler? OutfitApplied;

    /// <summary>The prefab and package the project's base was applied from, or null without a base.</summary>
    public (string PrefabPath, string PackagePath)? CurrentBaseEdition(Guid projectId)
    {
        // Null when the project is missing or wears no base; otherwise the paths the project
        // recorded.
        var project = _projects.Find(projectId);
        if (project is null || project.BaseAssetId is null) return null;
        return (project.BasePrefabPath, project.BasePackagePath);
    }

    /// <summary>What switching the base to another edition would lose, read from that edition's scene.</summary>
    public async Task<EditionPreview?> PlanEditionSwitchAsync(WardrobeAssetViewModel row, BaseVersionRow edition)
    {
        // Stays null when RunAsync refuses (no avatar, or busy). When the edition's scene can't be
        // read, the preview holds a null loss plan instead. No shader notice is shown, since
        // verifyAfter is left false.
        EditionPreview? preview = null;
        await RunAsync(row, async (p, _, progress, ct) =>
        {
            var scene = await _wardrobe.ReadBaseEditionAsync(p, edition, progress, ct);
            var loss = scene is not null && _projects.Find(p) is { } project
                ? EditionCarryOver.Plan(project, scene)
                : null;
            preview = new EditionPreview(loss);
        });
        return preview;
    }

    public string? RecordedBasePackage(WardrobeAssetViewModel row, string path)
        => SelectedAvatar is { } avatar ? _projects.Find(avatar.Id)?.RecordedPackage(row.Asset.Id, path) : null;

    /// <summary>Switches the base to another edition. A switch that stops half way is reported before its error is rethrown.</summary>
    public async Task<RestoreResult?> SwitchBaseEditionAsync(
        WardrobeAssetViewModel row,
        BaseVersionRow edition,
        Action<RestoreResult>? stoppedHalfWay = null)
    {
        // Filled inside the operation, so it is only meaningful once RunAsync has returned true.
        RestoreResult? result = null;
        return await RunAsync(row, async (p, _, progress, ct) =>
        {
            result = await _restore.SwitchBaseEditionAsync(p, edition, progress, ct);
            // The caller hears of the half-finished switch before the error leaves.
            // ExceptionDispatchInfo.Throw rethrows with the original stack trace, which skips the
            // shader step and RunAsync's true result, while RunAsync's finally still clears busy
            // and reloads.
            if (result.Error is { } error)
            {
                stoppedHalfWay?.Invoke(result);
                ExceptionDispatchInfo.Throw(error);
            }
        }, true) ? result : null;
    }

    public async Task ApplyBaseAsync(
        WardrobeAssetViewModel row,
        string? prefabPath = null,
        string? sceneRoot = null,
        string? packagePath = null)
    {
        // BaseApplied is raised only when the apply and the shader notice step both completed.
        if (await RunAsync(row, (p, id, progress, ct) =>
                _wardrobe.ApplyBaseAsync(p, id, prefabPath, sceneRoot, packagePath, progress, ct), true))
        {
            BaseApplied?.Invoke(this, EventArgs.Empty);
        }
    }

    private void RememberPick(WardrobeAssetViewModel row, IReadOnlyCollection<string>? rememberWith, IReadOnlyList<string> prefabPaths)
    {
        // Nothing is remembered unless the caller passed rememberWith. The stored set is
        // rememberWith plus the applied prefab paths, keyed by the current base.
        if (rememberWith is not null)
            PiecePickMemory.Remember(_assets, row.Asset, CurrentBaseKey(), rememberWith.Concat(prefabPaths.OfType<string>()));
    }

    /// <summary>Where this dress's instances sit in the avatar's scene.</summary>
    public IReadOnlyList<string> AppliedInstancePaths(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // One scene path per applied instance of this asset; instances whose path is empty are
        // skipped.
        return SelectedAvatar is { } avatar && _projects.Find(avatar.Id) is { } project
            ? project.AppliedOutfits.Where(a => a.AssetId == row.Asset.Id).Select(a => a.ScenePath())
                .Where(p => p.Length > 0).ToList()
            : [];
    }

    /// <summary>What those instances wear — so a change of colourway can tell a garment shared
    /// with another colourway from one that leaves with it.</summary>
    public IReadOnlyCollection<string> AppliedPrefabPaths(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Collected into an ordinal set, so two instances wearing the same prefab give one path.
        return SelectedAvatar is { } avatar && _projects.Find(avatar.Id) is { } project
            ? project.AppliedOutfits.Where(a => a.AssetId == row.Asset.Id && a.PrefabPath.Length > 0)
                .Select(a => a.PrefabPath).ToHashSet(StringComparer.Ordinal)
            : [];
    }

    /// <summary>Puts the pieces this choice is made of on the avatar, one by one.</summary>
    public async Task ApplyOutfitPiecesAsync(
        WardrobeAssetViewModel row,
        IReadOnlyList<string> prefabPaths,
        IReadOnlyCollection<string>? rememberWith = null)
    {
        ArgumentNullException.ThrowIfNull(prefabPaths);
        // The count of auto-linked pieces and the last linked bone. It is written inside the
        // operation and read only after a successful run.
        var attached = (0, (string?)null);
        if (await RunAsync(row, async (p, id, progress, ct) =>
                attached = await WearPiecesAsync(p, id, prefabPaths, progress, ct), true))
        {
            // RunAsync closed any attach notice at its start, so PublishAttachNotice can reopen it
            // for this wear.
            RememberPick(row, rememberWith, prefabPaths);
            PublishAttachNotice(row, attached.Item1, attached.Item2);
            OutfitApplied?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Wearing one dress out of another, so a failure knows what was on before it.</summary>
    public HistoryGroup? BeginSwap(WardrobeAssetViewModel row, IReadOnlyList<WardrobeAssetViewModel> takeOff)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(takeOff);
        // Null without a selected avatar. The swapper receives the incoming name and the names of
        // the pieces to take off.
        return SelectedAvatar is { } avatar
            ? _swapper.Begin(avatar.Id, row.Asset.Name, takeOff.Select(t => t.Asset.Name).ToArray())
            : null;
    }

    public async Task SwapOutfitAsync(
        WardrobeAssetViewModel row,
        HistoryGroup step,
        IReadOnlyList<WardrobeAssetViewModel> takeOff,
        IReadOnlyList<string> prefabPaths,
        Func<Task> afterTakeOff,
        IReadOnlyCollection<string>? rememberWith = null)
    {
        ArgumentNullException.ThrowIfNull(step);
        ArgumentNullException.ThrowIfNull(takeOff);
        var attached = (0, (string?)null);
        if (await RunAsync(row, async (p, id, progress, ct) =>
        {
            // The pieces being taken off go by asset id, and afterTakeOff is handed on to the
            // swapper. The attach count is the number of returned pieces with an auto-linked bone,
            // and the bone is the last such piece's.
            var pieces = await _swapper.SwapAsync(
                p, step, takeOff.Select(t => t.Asset.Id).ToArray(), id, prefabPaths, afterTakeOff, progress, ct);
            var linked = pieces.Where(w => w.AutoLinkedHumanBone is not null).ToList();
            attached = (linked.Count, linked.LastOrDefault()?.AutoLinkedHumanBone);
        }, true))
        {
            RememberPick(row, rememberWith, prefabPaths);
            PublishAttachNotice(row, attached.Item1, attached.Item2);
            OutfitApplied?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What the choice is set to when there is nothing remembered to say otherwise.</summary>
    public IReadOnlyList<string> InitialPieceChecks(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // The repository's current copy is preferred over the row's copy, which may predate the
        // last reload.
        var stated = _assets.Find(row.Asset.Id) ?? row.Asset;
        return PiecePickMemory.InitialChecks(stated, CurrentBaseKey());
    }

    private string? CurrentBaseKey()
    {
        var baseAsset = SelectedAvatar?.BaseAssetId is { } id ? _assets.Find(id) : null;
        return PiecePickMemory.BaseKey(baseAsset);
    }

    /// <summary>
    /// Applies each prefab path in order and awaits each before the next. An exception from one
    /// piece stops the loop and propagates, and later paths are not tried. For paths a, b, c where
    /// a and c auto-link to bones, the result is 2 with c's bone.
    /// </summary>
    private async Task<(int Linked, string? HumanBone)> WearPiecesAsync(
        Guid projectId, Guid assetId, IReadOnlyList<string> prefabPaths,
        IProgress<WardrobeStage> progress, CancellationToken cancellationToken)
    {
        var linked = 0;
        string? bone = null;
        foreach (var path in prefabPaths)
        {
            var wearing = await _wardrobe.ApplyOutfitAsync(projectId, assetId, path, progress, cancellationToken);
            if (wearing.AutoLinkedHumanBone is not null) { linked++; bone = wearing.AutoLinkedHumanBone; }
        }
        return (linked, bone);
    }

    private void PublishAttachNotice(WardrobeAssetViewModel row, int linked, string? humanBone)
    {
        // No notice unless at least one piece was linked to a bone.
        if (linked == 0 || humanBone is null) return;
        // The bone's display name comes from the key "Transform_Bone_" plus the bone, and falls
        // back to the raw bone name when that string is empty.
        var boneName = _strings[$"Transform_Bone_{humanBone}"];
        if (string.IsNullOrEmpty(boneName)) boneName = humanBone;
        _attachNoticeAssetId = row.Asset.Id;
        // A singular format is used for one linked piece, and a count format for more than one.
        AttachNoticeText = linked == 1
            ? _strings.Format("Wardrobe_AttachNoticeFormat", row.Name, boneName)
            : _strings.Format("Wardrobe_AttachNoticePiecesFormat", row.Name, linked, boneName);
        AttachNoticeOpen = true;
    }

    /// <summary>The reason the tile cannot be tapped, published as a notice.</summary>
    /// <returns>The reason shown.</returns>
    public WardrobeTapRefusal ShowTapRefusal(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var refusal = row.TapRefusal;
        // Closing before reopening makes the binding see a false-to-true change even when the
        // notice was already open, so a repeated tap shows it again.
        TapRefusedOpen = false;
        // The key is built by appending the refusal's name to "Wardrobe_TapRefused".
        TapRefusedText = _strings.Format("Wardrobe_TapRefused" + refusal, row.Name);
        TapRefusedOpen = true;
        // Recorded so a reload or an avatar change can tell whether the notice still applies.
        _tapRefused = (row.Asset.Id, SelectedAvatar?.Id, refusal);
        return refusal;
    }

    /// <summary>A refreshed library closes the refusal notice once the row is gone, can be
    /// tapped again, or no longer refuses for the same reason.</summary>
    private void RecheckTapRefusal()
    {
        // Nothing to check when no refusal was recorded or the notice was already closed.
        if (_tapRefused is not { } shown || !TapRefusedOpen) return;
        var row = Items.FirstOrDefault(i => i.Asset.Id == shown.AssetId);
        if (row is null || row.ApplyVisibility == Visibility.Visible ||
            !WardrobeTapRefusals.StillHolds(shown.Refusal, row.CurrentTapRefusal)) CloseTapRefusal();
    }
    private void CloseTapRefusal()
    {
        TapRefusedOpen = false;
        _tapRefused = null;
    }

    /// <summary>Takes off the dress the attach notice is about.</summary>
    public async Task UndoAttachAsync()
    {
        // The notice closes even when the row has gone, and then nothing is removed.
        var row = Items.FirstOrDefault(i => i.Asset.Id == _attachNoticeAssetId);
        AttachNoticeOpen = false;
        if (row is not null) await RemoveOutfitAsync(row);
    }

    /// <summary>
    /// Runs without verifyAfter, so no shader notice follows a removal.
    /// </summary>
    public Task RemoveOutfitAsync(WardrobeAssetViewModel row) => RunAsync(row,
        (p, id, progress, ct) => _wardrobe.RemoveOutfitAsync(p, id, progress, ct));

    /// <summary>The commands that reach nothing when this dress comes off — by name, so
    /// the warning says what they do rather than that a number went up.</summary>
    public IReadOnlyList<string> AbilityNamesReferencing(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        return AbilityNamesLosing(a => a.AssetId == row.Asset.Id);
    }

    /// <summary>The commands that reach nothing when all of these pieces come off.</summary>
    public IReadOnlyList<string> AbilityNamesReferencing(
        IReadOnlyCollection<WardrobeAssetViewModel> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        var ids = rows.Select(r => r.Asset.Id).ToHashSet();
        return AbilityNamesLosing(a => ids.Contains(a.AssetId));
    }

    /// <summary>The commands that reach nothing when every outfit goes with the base.</summary>
    public IReadOnlyList<string> AbilityNamesLosingOutfitsWithBase() => AbilityNamesLosing(_ => true);

    public bool PromisesAbilitiesBack(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // False without a selected avatar or project. The repository's copy of the asset is
        // preferred over the row's.
        return SelectedAvatar is { } avatar && _projects.Find(avatar.Id) is { } project &&
               ColorwayCarry.PromisesAbilitiesBack(project, _assets.Find(row.Asset.Id) ?? row.Asset);
    }

    public bool RemembersAbilities(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // True when the project keeps any colourway ability memory entry for this asset.
        return SelectedAvatar is { } avatar && _projects.Find(avatar.Id) is { } project &&
               project.ColorwayAbilityMemory.Any(m => m.AssetId == row.Asset.Id);
    }

    /// <summary>Which commands lose the objects they switch when these instances leave.</summary>
    private IReadOnlyList<string> AbilityNamesLosing(Func<AppliedOutfit, bool> removed)
    {
        if (SelectedAvatar is not { } avatar || _projects.Find(avatar.Id) is not { } project)
            return [];

        // Applied outfits are split into the ones that stay and the instance names that leave. For
        // example, with outfits X (instance "Coat") and Y, removing X gives remaining [Y] and gone
        // ["Coat"], and the names of the commands found for them are returned.
        var remaining = project.AppliedOutfits.Where(o => !removed(o)).ToList();
        var gone = project.AppliedOutfits.Where(removed).Select(o => o.InstanceName).ToList();
        return [.. OutfitAbilities.Find(project.Toggles, remaining, gone).Select(o => o.Toggle.Name)];
    }

    /// <summary>Undoing what a failed wear left behind, told to mean it rather than to wait.</summary>
    public async Task<WardrobeRollbackResult?> RemoveCompileCulpritAsync(CompileCulprit culprit)
    {
        // Refuses without an avatar or while busy. The project id is taken before the await so a
        // selection change during the call doesn't redirect it, and the finally reloads even when
        // the rollback throws.
        if (SelectedAvatar is null || IsBusy) return null;
        var projectId = SelectedAvatar.Id;
        IsBusy = true;
        BusyText = _strings["Wardrobe_StageRollingBackImport"];
        try
        {
            return await _wardrobe.RemoveCompileCulpritAsync(projectId, culprit);
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    /// <summary>Takes off what broke an import's compile, reporting each stage to the caller as well.</summary>
    public async Task<WardrobeRollbackResult?> TakeOffCompileCulpritAsync(CompileCulprit culprit,
        IProgress<string>? stage = null)
    {
        if (SelectedAvatar is null || IsBusy) return null;
        var projectId = SelectedAvatar.Id;

        IsBusy = true;
        // A stale refusal notice is closed, as RunAsync does, before the long action begins.
        CloseTapRefusal();
        BusyText = _strings["Wardrobe_StageStartingEditor"];
        stage?.Report(BusyText);
        // Progress captures the synchronization context current at its creation, so stage reports
        // run there and are mirrored to the caller's stage reporter.
        var progress = new Progress<WardrobeStage>(step =>
        {
            BusyText = _strings["Wardrobe_Stage" + step];
            stage?.Report(BusyText);
        });
        // A local handler, so exactly this delegate can be unsubscribed in the finally and no
        // narration reaches this call after it ends.
        void OnMessage(object? sender, EditorStartupNarration narration)
            => _dispatcher.TryEnqueue(() =>
            {
                BusyText = EditorNarrationStrings.Describe(_strings, narration);
                stage?.Report(BusyText);
            });
        _startupStatus.MessageReported += OnMessage;
        try
        {
            return await _wardrobe.TakeOffCompileCulpritAsync(projectId, culprit, progress);
        }
        finally
        {
            _startupStatus.MessageReported -= OnMessage;
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    /// <summary>
    /// Only the project id is used; the row's asset id is ignored.
    /// </summary>
    public Task RemoveBaseAsync(WardrobeAssetViewModel row) => RunAsync(row,
        (p, _, progress, ct) => _wardrobe.RemoveBaseAsync(p, progress, ct));

    /// <summary>Words, never reason codes.</summary>
    public string DescribeError(Exception exception) => EditorNarrationStrings.DescribeWardrobeError(_strings, exception);

    /// <summary>
    /// The runner used by wear, swap, base and removal actions. It returns false at once without a
    /// selected avatar or while busy, and true after the operation, plus the shader step when
    /// asked, completes. Exceptions propagate after the finally clears busy state and reloads, so
    /// rows show whatever the failed step left. The operation is given no way to be cancelled.
    /// </summary>
    private async Task<bool> RunAsync(
        WardrobeAssetViewModel row,
        Func<Guid, Guid, IProgress<WardrobeStage>, CancellationToken, Task> operation,
        bool verifyAfter = false)
    {
        if (SelectedAvatar is null || IsBusy) return false;
        var projectId = SelectedAvatar.Id;

        IsBusy = true;
        // The shader, attach and tap-refusal notices from earlier actions are closed so they can't
        // describe this one.
        ShaderNoticeOpen = false;
        AttachNoticeOpen = false;
        CloseTapRefusal();
        BusyText = _strings["Wardrobe_StageStartingEditor"];
        // Each stage name picks the busy text from the key "Wardrobe_Stage" plus that name.
        var progress = new Progress<WardrobeStage>(stage => BusyText = _strings["Wardrobe_Stage" + stage]);
        _startupStatus.MessageReported += OnStartupMessage;
        try
        {
            await operation(projectId, row.Asset.Id, progress, CancellationToken.None);
            if (verifyAfter) await PublishShaderNoticeAsync(projectId, row.Asset);
            return true;
        }
        finally
        {
            _startupStatus.MessageReported -= OnStartupMessage;
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    /// <summary>
    /// Startup narration can arrive on another thread, so the text update is queued onto the UI
    /// thread.
    /// </summary>
    private void OnStartupMessage(object? sender, EditorStartupNarration narration)
        => _dispatcher.TryEnqueue(() => BusyText = EditorNarrationStrings.Describe(_strings, narration));

    /// <summary>
    /// Severity starts at Informational and is only ever raised to Warning. If the audit throws a
    /// WardrobeException or BridgeException, the notice is still built from advisories and package
    /// plans, and auditClean stays false so no advisory is dropped.
    /// </summary>
    private async Task PublishShaderNoticeAsync(Guid projectId, Asset asset)
    {
        var advisories = ShaderDependencyPolicy.AdvisoriesFor(asset.Detection, _knownGood.VpmPackages).ToList();

        var auditMessages = new List<string>();
        var severity = InfoBarSeverity.Informational;
        var auditClean = false;
        var legacyUpgraded = 0;
        try
        {
            BusyText = _strings["Wardrobe_StageVerifying"];
            var audit = await _wardrobe.AuditMaterialsAsync(projectId);
            auditClean = audit.Clean;
            legacyUpgraded = audit.LegacyMaterialsUpgraded;
            if (!audit.Clean)
            {
                severity = InfoBarSeverity.Warning;
                // At most three distinct material names are listed (renderer names stand in when a
                // material has none), while the count covers every broken slot.
                var names = audit.BrokenSlots.Select(i => i.MaterialName ?? i.RendererName)
                    .Distinct(StringComparer.Ordinal).Take(3);
                auditMessages.Add(string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_ShaderBrokenFormat"],
                    audit.BrokenSlots.Count, string.Join(", ", names)));
            }

            foreach (var block in audit.MissingMaterials)
            {
                var name = block.AssetName ?? block.InstanceName;
                // Missing materials that point to separate shader or package downloads raise
                // severity. Other blocks only report their empty slot count.
                switch (block.Evidence)
                {
                    case MissingMaterialEvidence.SeparateToxicShaders:
                        severity = InfoBarSeverity.Warning;
                        auditMessages.Add(_strings.Format("Wardrobe_MissingMaterialsSeparateFormat", name));
                        break;
                    case MissingMaterialEvidence.SeparatePackageShaders:
                        severity = InfoBarSeverity.Warning;
                        auditMessages.Add(_strings.Format(
                            "Wardrobe_MissingMaterialsPackageFormat", name, block.MissingPackageName ?? string.Empty));
                        break;
                    default:
                        auditMessages.Add(_strings.Format("Wardrobe_EmptySlotsInfoFormat", block.EmptySlots, name));
                        break;
                }
            }
        }
        catch (Exception exception) when (exception is WardrobeException or BridgeException) { }

        // Captured before any pruning because the upgrade message below needs its detected version
        // even after the advisory is removed.
        var staleAdvisory = advisories.FirstOrDefault(a => a is { Kind: ShaderAdvisoryKind.VariantMismatch, Family: ShaderFamily.Poiyomi });
        // A clean audit drops the Unknown advisories and the Poiyomi variant-mismatch advisory,
        // since the materials were found to render.
        if (auditClean) advisories.RemoveAll(a => a.Kind == ShaderAdvisoryKind.Unknown ||
            (a is { Kind: ShaderAdvisoryKind.VariantMismatch, Family: ShaderFamily.Poiyomi }));
        var messages = new List<string>();
        // Legacy materials were upgraded, so the Poiyomi mismatch advisory is replaced by an
        // upgrade message. For example, detected 8.1 and a known-good package at 9.2 give "Poiyomi
        // 8.1" to "Poiyomi 9.2". Without a detected version the "older" wording is used, and
        // without a known-good entry the target is just "Poiyomi".
        if (legacyUpgraded > 0)
        {
            var replacedAdvisory = staleAdvisory;
            advisories.RemoveAll(a => a is { Kind: ShaderAdvisoryKind.VariantMismatch, Family: ShaderFamily.Poiyomi });
            var replacingName = FamilyDisplayName(ShaderFamily.Poiyomi);
            var replacingFull = _knownGood.VpmPackages.TryGetValue(
                ShaderDependencyPolicy.VpmPackageIdFor(ShaderFamily.Poiyomi), out var replacingVersion)
                    ? replacingName + " " + replacingVersion
                    : replacingName;
            messages.Add(replacedAdvisory?.DetectedVersion is { } replacedVersion
                ? _strings.Format("Wardrobe_ShaderUpgradedFormat", replacingName + " " + replacedVersion, replacingFull)
                : _strings.Format("Wardrobe_ShaderUpgradedOlderFormat", replacingName, replacingFull));
        }
        // Each remaining advisory adds a line, and Unknown or VariantMismatch ones raise severity
        // to Warning.
        foreach (var advisory in advisories)
        {
            messages.Add(Describe(advisory, asset.Name));
            if (advisory.Kind is ShaderAdvisoryKind.Unknown or ShaderAdvisoryKind.VariantMismatch)
                severity = InfoBarSeverity.Warning;
        }
        // Audit lines follow the advisory lines in the notice.
        messages.AddRange(auditMessages);

        var package = PayloadPackagePolicy.PlanFor(asset.Detection, _knownGood, null);
        // Package ids are sorted ordinally so the lines keep a stable order. Unknown packages
        // warn.
        foreach (var id in package.Install.Keys.Order(StringComparer.Ordinal))
            messages.Add(_strings.Format("Wardrobe_PackageInstalledFormat", asset.Name, id));
        foreach (var id in package.Unknown)
        {
            messages.Add(_strings.Format("Wardrobe_PackageUnknownFormat", asset.Name, id));
            severity = InfoBarSeverity.Warning;
        }

        try
        {
            // Only stripped embedded packages are reported. An unresolved reference warns, while
            // one that is otherwise supplied is informational. A WardrobeException here leaves
            // these lines out.
            foreach (var decision in (_wardrobe.PlanEmbeddedPackages(projectId, asset.Id)).Where(d => d.Stripped))
                if (decision.Outcome == EmbeddedPackageOutcome.StrippedUnresolvedReference)
                {
                    messages.Add(_strings.Format("Wardrobe_EmbeddedStrippedUnresolvedFormat", asset.Name, decision.Package.Id));
                    severity = InfoBarSeverity.Warning;
                }
                else
                {
                    messages.Add(_strings.Format("Wardrobe_EmbeddedStrippedSuppliedFormat", asset.Name, decision.Package.Id));
                }
        }
        catch (WardrobeException) { }

        // Re-reads the project so setups created by the just-finished operation count. The line is
        // added when a body-fallback lollipop setup is owned by this asset.
        if (asset.Category == AssetCategory.Lollipop && _projects.Find(projectId) is { } fresh &&
            fresh.LollipopSetups.Any(l => l.BodyFallback && OutfitOwnership.Owner(fresh, l.Path)?.AssetId == asset.Id))
            messages.Add(_strings.Format("Wardrobe_LollipopPoiyomiFallbackFormat", asset.Name));

        // The notice opens only when there is something to say. Repeated lines are removed and the
        // rest are joined one per line.
        if (messages.Count > 0)
        {
            ShaderNoticeText = string.Join(Environment.NewLine, messages.Distinct(StringComparer.Ordinal));
            ShaderNoticeSeverity = severity;
            ShaderNoticeOpen = true;
        }
    }

    /// <summary>
    /// When a version is unknown, the detected and pinned texts fall back to the bare family name.
    /// For example, Poiyomi with detected 8.1 and no pinned version gives "Poiyomi 8.1" and
    /// "Poiyomi". Any unlisted kind uses the unknown-shader text.
    /// </summary>
    private string Describe(ShaderAdvisory advisory, string itemName)
    {
        var familyName = FamilyDisplayName(advisory.Family);
        var detected = advisory.DetectedVersion is null ? familyName : $"{familyName} {advisory.DetectedVersion}";
        var pinned = advisory.PinnedVersion is null ? familyName : $"{familyName} {advisory.PinnedVersion}";
        return advisory.Kind switch
        {
            ShaderAdvisoryKind.Stale => FormatKey("Wardrobe_ShaderStaleFormat", detected, pinned),
            ShaderAdvisoryKind.Stripped => FormatKey("Wardrobe_ShaderStrippedFormat", pinned),
            ShaderAdvisoryKind.Pro => FormatKey("Wardrobe_ShaderProFormat", familyName),
            ShaderAdvisoryKind.Unknown => FormatKey("Wardrobe_ShaderUnknownFormat", itemName),
            ShaderAdvisoryKind.VariantMismatch => FormatKey("Wardrobe_ShaderMismatchFormat", detected, pinned),
            ShaderAdvisoryKind.Unpinned => FormatKey("Wardrobe_ShaderUnpinnedFormat", familyName),
            ShaderAdvisoryKind.Converted => FormatKey("Wardrobe_ShaderConvertedFormat", familyName, LilToonDisplayName(advisory.PinnedVersion)),
            _ => FormatKey("Wardrobe_ShaderUnknownFormat", itemName),
        };
    }
    /// <summary>
    /// Families not named here display as "?".
    /// </summary>
    private static string FamilyDisplayName(ShaderFamily family) => family switch
    {
        ShaderFamily.LilToon => "lilToon",
        ShaderFamily.Poiyomi => "Poiyomi",
        ShaderFamily.Uts => "UnityChan Toon Shader",
        ShaderFamily.Sunao => "Sunao Shader",
        _ => "?",
    };

    private static string LilToonDisplayName(string? pinnedVersion)
        => pinnedVersion is not null
            ? FamilyDisplayName(ShaderFamily.LilToon) + " " + pinnedVersion
            : FamilyDisplayName(ShaderFamily.LilToon);

    /// <summary>
    /// Row facts are computed from SelectedAvatar as held, not from a fresh repository copy. The
    /// ledger's dependents map is built once per refresh rather than per row. Placeholder rows are
    /// synced first so they receive states too.
    /// </summary>
    private void RefreshStates()
    {
        var project = SelectedAvatar;
        var baseAsset = project?.BaseAssetId is { } baseId ? _assets.Find(baseId) : null;
        var dependents = _ledger.MapDependents();

        SyncGhostRows(project);
        foreach (var row in Items)
        {
            row.AvatarSelected = project is not null;
            row.AvatarHasBase = project?.BaseInstanceName is not null;
            row.IsCurrentBase = project?.BaseAssetId == row.Asset.Id;
            row.IsApplied = project is not null && project.AppliedOutfits.Any(a => a.AssetId == row.Asset.Id);
            row.Compatibility = _wardrobe.EvaluateCompatibility(row.Asset, baseAsset);
            // Counts the avatars the ledger lists as using the asset, or 0 when it has none.
            row.InUseCount = dependents.TryGetValue(row.Asset.Id, out var users) ? users.Count : 0;
            row.Refresh();
        }
        OnPropertyChanged(nameof(BaseStatusText));
        OnPropertyChanged(nameof(OutfitSwitchVisibility));
    }

    /// <summary>Placeholder rows for items the avatar still wears whose library entry is gone;
    /// placeholders that no longer apply are removed first.</summary>
    private void SyncGhostRows(AvatarProject? project)
    {
        // Copied to a list before removing so Items isn't changed while it is being enumerated.
        foreach (var row in Items.Where(r => r.IsGhost && !GhostRowBelongsTo(project, r)).ToList())
            Items.Remove(row);

        if (project is null) return;

        // The base comes first, then every applied outfit, each labelled Outfit. The Items check
        // below leaves one placeholder for an asset that is worn more than once.
        var referenced = project.AppliedOutfits.Select(o => (o.AssetId, AssetCategory.Outfit));
        if (project.BaseAssetId is { } base0) referenced = referenced.Prepend((base0, AssetCategory.Base));
        foreach (var (assetId, category) in referenced)
        {
            if (_assets.Find(assetId) is not null) continue;
            if (Items.Any(r => r.Asset.Id == assetId)) continue;
            var asset = new Asset
            {
                Id = assetId,
                Category = category,
                Name = _tombstones.Find(assetId)?.Name ?? _strings["Wardrobe_DeletedItemName"],
            };
            // Unlike Wrap, no slug or name lookups are given, and the background sweep skips these
            // rows.
            Items.Add(new WardrobeAssetViewModel(asset, _strings, null, null) { IsGhost = true });
        }
    }

    /// <summary>
    /// A placeholder belongs while the project still wears the asset and the library still lacks
    /// it. Without a project, none belong.
    /// </summary>
    private bool GhostRowBelongsTo(AvatarProject? project, WardrobeAssetViewModel row)
    {
        if (project is null) return false;
        return (project.BaseAssetId == row.Asset.Id ||
                project.AppliedOutfits.Any(a => a.AssetId == row.Asset.Id)) &&
               _assets.Find(row.Asset.Id) is null;
    }

    /// <summary>
    /// Per-row file state (archive, directory and ledger checks) runs off the UI
    /// thread, and the grid is only updated once results land. Only changed facts are
    /// applied, so a sweep that matches the rendered state costs nothing visually.
    /// </summary>
    private void StartBackgroundRowSweep()
    {
        // Raising the version makes any sweep still running stop at its next row. The snapshot
        // excludes placeholder rows, which have no files.
        var version = ++_sweepVersion;
        var rows = Items.Where(r => !r.IsGhost).ToList();
        _ = Task.Run(() =>
        {
            foreach (var row in rows)
            {
                if (version != _sweepVersion) return;
                var asset = row.Asset;
                var presence = _ledger.CheckPresence(asset);
                // Corruption is checked only for present assets that carry an integrity baseline,
                // and with a shallow verify.
                var corrupt = presence == AssetPresence.Present && asset.Integrity is not null
                              && _ledger.Verify(asset, deep: false).Status == IntegrityStatus.Corrupt;
                var hasFiles = File.Exists(asset.ArchivePath) || Directory.Exists(asset.ExtractedPath);
                // A thumbnail is found only for rows that have none yet and whose file exists.
                // Decoding waits for the UI thread, since BitmapImage is a UI object.
                string? thumbnail = row.Thumbnail is null && asset.ThumbnailPath is not null && File.Exists(asset.ThumbnailPath)
                    ? asset.ThumbnailPath : null;
                // Rows whose facts are unchanged and need no thumbnail queue nothing, so they
                // aren't redrawn.
                if (presence == row.Presence && corrupt == row.IsCorrupt && hasFiles == row.HasFilesOnDisk
                    && thumbnail is null)
                    continue;
                _dispatcher.TryEnqueue(() =>
                {
                    // Dropped if a newer sweep started while this update was queued.
                    if (version != _sweepVersion || UiEnded("librarySweep")) return;
                    row.Presence = presence;
                    row.IsCorrupt = corrupt;
                    row.HasFilesOnDisk = hasFiles;
                    if (thumbnail is not null) row.Thumbnail = DecodeThumbnail(thumbnail);
                    row.Refresh();
                });
            }
        });
    }

    /// <summary>Applies a chosen detection resolution to the row's asset. False while busy.</summary>
    public async Task<bool> ReassignAsync(WardrobeAssetViewModel row, DetectionResolution resolution)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(resolution);
        if (IsBusy) return false;
        IsBusy = true;
        // A resolution without a category assigns a base; one with a category changes the type.
        // The busy text follows that choice.
        BusyText = _strings[resolution.Category is null ? "Library_AssignBaseBusy" : "Library_ChangeTypeBusy"];
        try
        {
            // The reassignment runs on the thread pool, and its own result is returned. The
            // finally reloads either way.
            return await Task.Run(() => _intake.Reassign(row.Asset.Id, resolution));
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    /// <summary>
    /// Returns the same row when the asset has no detection, needs no ranking, or another action is
    /// busy. Returns it unreloaded when ranking declines. Otherwise Load has replaced every row, so
    /// the new row object for the same asset is returned, falling back to the old one.
    /// </summary>
    public async Task<WardrobeAssetViewModel> RankStaleAsync(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        var stored = row.Asset.Detection;
        if (stored is null || !ImportIntakeService.NeedsRanking(stored) || IsBusy)
            return row;
        IsBusy = true;
        BusyText = _strings["Library_ChangeTypeBusy"];
        try
        {
            // Returning here still runs the finally, so the library reloads even when ranking
            // declines.
            if (!await _intake.RankStaleAsync(row.Asset.Id)) return row;
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }

        return FindRow(row.Asset.Id) ?? row;
    }

    /// <summary>
    /// Runs detection on the asset again. null while busy.
    /// </summary>
    public async Task<RedetectOutcome?> RedetectAsync(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (IsBusy) return null;
        IsBusy = true;
        BusyText = _strings["Library_RedetectBusy"];
        try
        {
            // Null while busy; otherwise the outcome the intake reports, followed by a reload.
            return await _intake.RedetectAsync(row.Asset.Id);
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    public WardrobeAssetViewModel? FindRow(Guid assetId)
        => Items.FirstOrDefault(i => i.Asset.Id == assetId);

    /// <summary>Avatars referencing this item — blocks deletion.</summary>
    public IReadOnlyList<string> FindDependentNames(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // The names of the dependent avatar projects the ledger reports for the asset.
        return _ledger.FindDependents(row.Asset.Id).Select(p => p.Name).ToList();
    }

    /// <summary>
    /// Re-hashes an asset's managed copy against its trusted baseline. Allowed on any row, ghost
    /// included.
    /// </summary>
    public async Task<AssetIntegrityReport?> VerifyAssetAsync(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (IsBusy) return null;
        IsBusy = true;
        BusyText = _strings["Wardrobe_StageVerifyingFiles"];
        try
        {
            // A deep verify runs on the thread pool. Only this row is updated in place; no reload
            // follows.
            var report = await Task.Run(() => _ledger.Verify(row.Asset, deep: true));
            // Missing files are not corruption — the two states carry different advice.
            row.Presence = report.Status == IntegrityStatus.PayloadMissing ? AssetPresence.Missing : AssetPresence.Present;
            row.IsCorrupt = report.Status == IntegrityStatus.Corrupt;
            row.Refresh();
            return report;
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
        }
    }

    /// <summary>
    /// Any other status, such as missing payload files, falls to the files-missing text.
    /// </summary>
    public string DescribeIntegrity(AssetIntegrityReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        return report.Status switch
        {
            IntegrityStatus.Intact => _strings["Wardrobe_VerifyIntact"],
            IntegrityStatus.Corrupt => _strings.Format("Wardrobe_VerifyCorruptFormat", report.Issues.Count),
            IntegrityStatus.NoBaseline => _strings["Wardrobe_VerifyNoBaseline"],
            _ => _strings["Wardrobe_ErrorAssetFilesMissing"],
        };
    }

    /// <summary>
    /// Removes a library item through the ledger. The caller resolves the dependency confirmation.
    /// </summary>
    public async Task DeleteAssetAsync(WardrobeAssetViewModel row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (IsBusy) return;
        IsBusy = true;
        BusyText = _strings["Wardrobe_StageDeleting"];
        try
        {
            // No dependency check happens here; the library reloads afterwards even when deletion
            // throws.
            await _ledger.DeleteAsync(row.Asset.Id);
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            Load();
        }
    }

    private string DisplaySlug(string? slug)
        => string.IsNullOrEmpty(slug) ? null! : TargetBases.IsUniversal(slug) ? _strings["Wardrobe_BaseAny"] : _fingerprints.Current.DisplayNameFor(slug);

    private WardrobeAssetViewModel Wrap(Asset asset)
    {
        // The lookups read _fingerprints.Current at each call, so rows see a changed fingerprint
        // source without being rebuilt.
        return new WardrobeAssetViewModel(asset, _strings, slug => _fingerprints.Current.DisplayNameFor(slug), id => _assets.Find(id)?.Name)
        {
            BaseSearchTerms = BaseSearchTermsFor(asset),
            FileSearchTerms = LibrarySearch.FileSearchTermsFor(asset),
        };
    }

    /// <summary>Filing names and their display names, both, so the library search
    /// finds either spelling of the same base.</summary>
    private string BaseSearchTermsFor(Asset asset)
        => string.Join('\n', WardrobeCompatibility.FilingSlugs(asset).Select(slug =>
            BaseSearchText.For(slug, _fingerprints.Current)));

    /// <summary>
    /// Decoded at 192 logical pixels wide instead of the file's full size.
    /// </summary>
    private static BitmapImage DecodeThumbnail(string path) =>
        new(new Uri(path)) { DecodePixelType = DecodePixelType.Logical, DecodePixelWidth = 192 };

    /// <summary>Fetches the store page of the row's asset, rewrites its url, name and thumbnail,
    /// and moves the new thumbnail onto every import row that points at the asset.
    /// Returns false when it could not be resolved.</summary>
    public async Task<bool> UpdateAssetFromStoreLinkAsync(WardrobeAssetViewModel row, Uri productUrl)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(productUrl);

        // False when the store page yields no preview; nothing is changed then.
        if (await _metadata.FetchAsync(productUrl) is not { } preview)
            return false;

        var assetId = row.Asset.Id;
        string? storedThumbnailPath = null;
        if (preview.ThumbnailUrl is not null)
        {
            // A new guid in the file name keeps the fetch from overwriting a thumbnail that other
            // entries may still point at.
            storedThumbnailPath = await _thumbnails.FetchAsync(
                preview.ThumbnailUrl,
                productUrl,
                $"asset-{assetId:N}-{Guid.NewGuid():N}");
        }

        // Replaced paths are collected and handed to the janitor only after every reference has
        // moved to the new file.
        var orphanedFiles = new List<string>();
        var asset = _assets.Find(assetId);
        if (asset is not null)
        {
            // Store and product id change only when the url parses as a product page, while the
            // url itself is always stored. The name changes only for a non-empty title.
            if (StoreUrls.TryParseProductPage(productUrl, out var store, out var productId))
            {
                asset.Store = store;
                asset.ProductId = productId;
            }
            asset.ProductUrl = productUrl;
            if (!string.IsNullOrEmpty(preview.Title))
                asset.Name = preview.Title;
            if (storedThumbnailPath is not null)
            {
                orphanedFiles.Add(asset.ThumbnailPath);
                asset.ThumbnailPath = storedThumbnailPath;
            }
            _assets.Upsert(asset);
        }

        if (storedThumbnailPath is not null)
        {
            // Candidate ids are gathered outside the lock. Each item is then re-read and
            // re-checked under the row gate, so a change another holder of the lock made in
            // between is not overwritten with a stale copy.
            foreach (var itemId in _items.GetAll()
                         .Where(i => i.AssetId == assetId && i.ThumbnailPath != storedThumbnailPath)
                         .Select(i => i.Id).ToList())
            {
                lock (_rowGate.Lock)
                {
                    if (_items.Find(itemId) is not { } item ||
                        item.ThumbnailPath == storedThumbnailPath) continue;
                    orphanedFiles.Add(item.ThumbnailPath);
                    item.ThumbnailPath = storedThumbnailPath;
                    _items.Upsert(item);
                }
            }
        }

        foreach (var file in orphanedFiles)
            _janitor.DeleteIfUnreferenced(file);

        // When the asset has left the repository, the newly fetched thumbnail is handed to the
        // janitor and the call reports failure.
        if (asset is null)
        {
            _janitor.DeleteIfUnreferenced(storedThumbnailPath);
            return false;
        }

        // The row's own asset is updated in place rather than reloaded, and its thumbnail is
        // re-decoded, or cleared when the file is missing.
        row.Asset.Store = asset.Store;
        row.Asset.ProductId = asset.ProductId;
        row.Asset.ProductUrl = asset.ProductUrl;
        row.Asset.Name = asset.Name;
        row.Asset.ThumbnailPath = asset.ThumbnailPath;
        row.RefreshMetadata(
            asset.ThumbnailPath is not null && File.Exists(asset.ThumbnailPath)
                ? DecodeThumbnail(asset.ThumbnailPath)
                : null);
        return true;
    }

    /// <summary>
    /// Recomputes every row against the new avatar, and closes a tap refusal that was shown for a
    /// different avatar.
    /// </summary>
    partial void OnSelectedAvatarChanged(AvatarProject? value)
    {
        RefreshStates();
        if (_tapRefused is { } shown && shown.ProjectId != value?.Id) CloseTapRefusal();
    }

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(BusyWhyNot));

    partial void OnBusyTextChanged(string value) => OnPropertyChanged(nameof(BusyWhyNot));

    /// <summary>
    /// Formats with the current culture, unlike _strings.Format, which is used elsewhere.
    /// </summary>
    private string FormatKey(string key, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, _strings[key], args);
}
