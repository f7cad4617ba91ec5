using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One workspace row: a shipped menu item or a custom toggle, at any depth.
/// </summary>
public sealed partial class AbilityRowViewModel : BoundObject
{
    private readonly AbilitiesViewModel _owner;
    private readonly ILocalizedStrings _strings;

    internal AbilityRowViewModel(
        AbilitiesViewModel owner, ILocalizedStrings strings, MenuTreeNode node,
        AbilityRowViewModel? parent, bool shippedInteractive, bool expanded)
    {
        _owner = owner; _strings = strings;
        Node = node; Parent = parent;
        IsExpanded = expanded;
        ShippedInteractive = shippedInteractive;
        RefreshIcon();
    }

    /// <summary>The node this row presents — shipped and custom rows alike.</summary>
    public MenuTreeNode Node { get; private set; }

    public AbilityRowViewModel? Parent { get; private set; }

    public bool IsMenu => Node.IsMenu;

    public bool IsExpanded { get; internal set; }

    /// <summary>
    /// Whether a shipped row may be edited or hidden, as judged at the last refresh.
    /// </summary>
    public bool ShippedInteractive { get; private set; }

    // Update() refreshes the node reference in place, so these bind.

    public bool IsCustom => Node.Toggle is not null;
    /// <summary>
    /// A node with both an item and a toggle counts as custom, not shipped. IsCustom and IsShipped
    /// are therefore never both true.
    /// </summary>
    public bool IsShipped => Node.Item is not null && Node.Toggle is null;
    public bool IsSocket => Node.IsSocket;
    public bool IsOwnedSocket => Node.OwnedSocket is not null;

    /// <summary>A menu grouping (submenu) with no toggle and no shipped item behind it.</summary>
    public bool IsImplicitMenu => IsMenu && Node.Toggle is null && Node.Item is null;

    /// <summary>An implicit folder with no custom toggle anywhere beneath it.</summary>
    public bool IsShippedFolder =>
        IsImplicitMenu && !HasCustomDescendant(Node);

    public string OverridePath => Node.Item?.Path ?? Node.Path;

    /// <summary>
    /// This walks the whole subtree recursively and is re-run on every read of IsShippedFolder, so
    /// its cost grows with the folder's size.
    /// </summary>
    private static bool HasCustomDescendant(MenuTreeNode node) =>
        node.Children.Any(c => c.Toggle is not null || HasCustomDescendant(c));

    public string Name => Node.Name;

    /// <summary>Who the row belongs to: the worn item or base its shipped entry comes from, else
    /// the avatar (custom rows and folders).</summary>
    public string OwnerKey => Node.Item is { } item && _owner.ProvenanceFor(item) is { Length: > 0 } provenance
        ? provenance
        : _owner.SelectedAvatar?.Name ?? string.Empty;

    /// <summary>The custom toggle the row edits, null for shipped rows and folders.</summary>
    public Guid? BaseToolId => Node.Toggle?.Id;

    public string DisplayName => MenuText.Display(Node.Name);

    /// <summary>
    /// The row is reused across refreshes instead of being recreated, which keeps the row's
    /// identity and its expanded state. Children are not touched here; SetChildren replaces them
    /// separately.
    /// </summary>
    internal void Update(MenuTreeNode node, AbilityRowViewModel? parent, bool shippedInteractive)
    {
        Node = node; Parent = parent;
        ShippedInteractive = shippedInteractive;
        RefreshIcon();
        // An empty property name raises change for every property at once, because a new node can
        // alter almost every derived value on the row.
        OnPropertyChanged(string.Empty); // every binding path may have changed
    }

    internal void SetChildren(IReadOnlyList<AbilityRowViewModel> children) => Children = children;

    /// <summary>Children, replaced wholesale through SetChildren.</summary>
    public IReadOnlyList<AbilityRowViewModel> Children { get; private set; } = System.Array.Empty<AbilityRowViewModel>();

    public string OriginChipText => IsCustom || IsOwnedSocket ? _strings["Abilities_ChipCustom"] : _strings["Abilities_ChipShipped"];

    /// <summary>Implicit folders carry no origin chip.</summary>
    public Visibility OriginChipVisibility =>
        IsImplicitMenu ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>The row's type word.</summary>
    public string TypeChipText
    {
        get
        {
            if (IsMenu) return _strings["Abilities_ChipMenu"];
            if (Node.Toggle is { } toggle)
                return _strings[toggle.Kind == ToggleKind.Slider ? "Abilities_ChipSlider" : "Abilities_ChipToggle"];
            // Sockets are objects the menu attaches, so they get their own word.
            if (IsSocket) return _strings["Abilities_ChipSocket"];
            // This is only reached when the node is neither a menu, a toggle nor a socket, so a
            // shipped item is expected here. Unknown item types fall back to the toggle word.
            return _strings[Node.Item!.Type switch
            {
                "radialPuppet" => "Abilities_ChipSlider",
                "twoAxisPuppet" or "fourAxisPuppet" => "Abilities_ChipPuppet",
                "button" => "Abilities_ChipButton",
                _ => "Abilities_ChipToggle",
            }];
        }
    }

    /// <summary>The row's kind glyph: a folder, a slider-like control, or a toggle.</summary>
    public string KindGlyph => IsMenu ? "\uE8B7"
        : IsSocket || Node.Toggle?.Kind == ToggleKind.Slider
          || Node.Item?.Type is "radialPuppet" or "twoAxisPuppet" or "fourAxisPuppet"
            ? "\uE9E9" : "\uEC12";

    /// <summary>The row's icon image, or null while none resolves.</summary>
    [ObservableProperty]
    public partial ImageSource? IconImage { get; set; }

    partial void OnIconImageChanged(ImageSource? value) => OnPropertyChanged(nameof(GlyphVisibility));

    /// <summary>The glyph stays only while no image resolves.</summary>
    public Visibility GlyphVisibility => IconImage is null ? Visibility.Visible : Visibility.Collapsed;

    private string? _iconKey;

    /// <summary>The row's icon, in precedence order: the custom toggle's image, the owned socket's,
    /// the socket override's, the item override's, then the shipped item's own icon, which is read
    /// through the project thumbnail.</summary>
    private void RefreshIcon()
    {
        var key = string.Empty;
        string? file = null, assetPath = null;
        if (Node.Toggle is { } toggle)
        {
            key = $"toggle:{toggle.IconSourcePath}"; file = toggle.IconSourcePath;
        }
        else if (Node.OwnedSocket is { } socket)
        {
            key = $"socket:{socket.IconSourcePath}"; file = socket.IconSourcePath;
        }
        else if (Node.SocketOverride?.IconSourcePath is { } ovIcon)
        {
            // An empty override path still claims precedence through its key but yields no file.
            // That blanks the icon instead of falling through to the item's own icon.
            key = $"socket-edit:{ovIcon}"; file = ovIcon.Length > 0 ? ovIcon : null;
        }
        else if (Node.Override?.IconSourcePath is { } itemIcon)
        {
            // As with the socket override, an empty path here suppresses the shipped icon rather
            // than showing it.
            key = $"override:{itemIcon}"; file = itemIcon.Length > 0 ? itemIcon : null;
        }
        else if (Node.Item is { IconPath: { Length: > 0 } item })
        {
            key = $"item:{item}"; assetPath = item;
        }

        // The key names both the source kind and the path, so an unchanged source skips a reload
        // and a change of kind with the same path still reloads. When no source applies the key is
        // empty, and a row that never had an icon stays without one.
        if (string.Equals(key, _iconKey, StringComparison.Ordinal)) return;
        _iconKey = key;
        // The old image is cleared before the load starts, so the kind glyph shows in the meantime
        // and no stale icon lingers when the new source fails to resolve.
        IconImage = null;
        LoadIconAsync(key, file, assetPath).FireAndForget("ability row icon", null);
    }

    private async Task LoadIconAsync(string key, string? file, string? assetPath)
    {
        try
        {
            var resolved = assetPath is not null
                ? await _owner.GetProjectThumbnailAsync(assetPath)
                : file;
            if (UiEnded("abilityRowIcon")) return;
            // The key is checked again after the await. A later RefreshIcon may have started a
            // newer load, and this older result must not overwrite it.
            if (resolved is not null && File.Exists(resolved) && string.Equals(key, _iconKey, StringComparison.Ordinal))
                IconImage = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(resolved));
        }
        catch (Exception)
        {
            // A decode failure keeps the glyph.
        }
    }

    /// <summary>Right-hand detail: a custom toggle's drives and targets, or a shipped item's
    /// provenance and effects.</summary>
    public string DetailText
    {
        get
        {
            // A toggle on a socket entry has no drives to list; its row reads like its item's.
            if (Node.Toggle is { } toggle && !IsSocket)
            {
                var parts = new List<string>();
                parts.AddRange(_owner.DrivenSwitchPathsFor(toggle)
                    .Select(path => _strings.Format("Abilities_DetailDrivesFormat", path)));
                parts.AddRange(toggle.TargetAssetIds.Select(id =>
                {
                    var name = _owner.AssetName(id);
                    // A custom toggle can be defined against an object that isn't worn now,
                    // and the detail text says so.
                    return name is null ? _strings["Abilities_MissingTarget"]
                        : _owner.IsWorn(id) ? name : _strings.Format("Abilities_NotWornFormat", name);
                }));
                parts.AddRange(toggle.PieceTargets.Select(p =>
                    p.OutfitAssetId is { } holder && !_owner.IsWorn(holder)
                        ? _strings.Format("Abilities_NotWornFormat", p.DisplayName) : p.DisplayName));
                parts.AddRange(toggle.Blendshapes.Select(b => b.Name));
                return string.Join(", ", parts);
            }
            if (Node.Item is not { } item) return string.Empty;
            var provenance = _owner.ProvenanceFor(item);
            var effects = _owner.EffectsTextFor(item);
            // Empty parts are dropped before joining. For example, provenance "Base" and no
            // effects give "Base", not "Base · ".
            var text = effects.Length == 0
                ? provenance : provenance.Length == 0
                    ? effects : provenance + " · " + effects;
            // A hidden row names the toggle that drives it.
            if (IsHidden && _owner.DrivenByToggleNameFor(item) is { } drivenBy)
            {
                var drivenText = _strings.Format("Abilities_DetailDrivenByFormat", drivenBy);
                text = text.Length == 0 ? drivenText : text + " · " + drivenText;
            }
            return text;
        }
    }

    public Visibility DetailVisibility => DetailText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The row's cost — custom toggles from the parameter budget, shipped items from their
    /// parameter bits.</summary>
    public string CostText
    {
        get
        {
            // A toggle on a socket entry falls through to the item's parameter bits, matching
            // DetailText's treatment of it.
            if (Node.Toggle is { } toggle && !IsSocket)
            {
                var cost = ParameterBudget.CostOf(toggle);
                // Zero or negative cost shows no text rather than "0".
                return cost > 0 ? _strings.Format("Abilities_CostFormat", cost) : string.Empty;
            }
            return Node.Item?.ParamBits is { } bits && bits > 0
                ? _strings.Format("Abilities_CostFormat", bits) : string.Empty;
        }
    }

    /// <summary>Whether this row currently ships hidden.</summary>
    public bool IsHidden => IsSocket ? Node.SocketMenuHidden : Node.Override?.Hide ?? false;

    public Visibility HiddenBadgeVisibility => IsHidden ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The row carries an edit of its own; a hidden row reads as hidden, not modified.</summary>
    public Visibility EditedBadgeVisibility =>
        (IsSocket
            ? !IsHidden && Node.SocketOverride is { } so
                        && (so.MenuName is not null || so.IconSourcePath is not null)
            : Node.Override is { Hide: false })
                ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Memory framing for a hidden row: the bits its hide frees, or why they are kept.</summary>
    public string MemoryText
    {
        get
        {
            // A row under a hidden ancestor gets memory text even when it is not hidden itself.
            if (!IsHidden && !Node.HiddenByAncestor) return string.Empty;
            if (_owner.FreesMemory(Node.Path))
            {
                var freed = _owner.FreedBitsFor(Node.Path);
                // Exactly one freed bit uses a singular string; any other count, including zero,
                // uses the format string.
                return freed == 1 ? _strings["Abilities_MemoryFreedOne"]
                    : _strings.Format("Abilities_MemoryFreedManyFormat", freed);
            }
            // Hidden rows whose hide doesn't free anything say why it is kept.
            var kept = _owner.KeptReasonFor(Node.Path);
            // The enum name is spliced into the resource key. For example, a reason named X reads
            // "Abilities_MemoryKeptX", so every KeptReason other than Unknown needs a matching
            // string.
            return kept is null or KeptReason.Unknown ? string.Empty
                : _strings[$"Abilities_MemoryKept{kept}"];
        }
    }

    public Visibility MemoryVisibility => MemoryText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The subtree's hide state may have changed without the rows being re-fetched, so the
    /// memory text is refreshed down the whole subtree.</summary>
    internal void NotifyMemoryChanged()
    {
        OnPropertyChanged(nameof(MemoryText));
        OnPropertyChanged(nameof(MemoryVisibility));
        // This recurses through Children as they were last set, so it must run after SetChildren
        // for the new tree.
        foreach (var child in Children) child.NotifyMemoryChanged();
    }

    /// <summary>A hidden row, or one under a hidden parent, reads dimmed.</summary>
    public double RowOpacity => IsHidden || Node.HiddenByAncestor ? 0.45 : 1;

    public bool IsInteractive => EditBlock is null;

    public string EditWhyNot => ReasonText.Of(EditBlock, _strings);

    public string HideWhyNot => ReasonText.Of(AbilityRowWhyNot.Hide(ShippedInteractive,
        _owner.ShippedHeldForPlayMode), _strings);

    /// <summary>Why the row can't be edited, or null when it can.</summary>
    private ReasonKey? EditBlock => AbilityRowWhyNot.Edit(
        IsCustom, IsImplicitMenu, ShippedInteractive, SocketPending, _owner.ShippedHeldForPlayMode);

    // An owned socket path whose socket hasn't arrived yet.
    private bool SocketPending => Node.IsOwnedSocketPath && Node.OwnedSocket is null;

    /// <summary>
    /// A hidden shipped row hides its edit action; a custom row keeps it even when hidden.
    /// </summary>
    public Visibility EditVisibility =>
        !IsCustom && IsHidden ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Custom rows are deleted rather than restored.</summary>
    public Visibility DeleteVisibility => IsCustom ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Shipped items and shipped folders can hide while they aren't hidden.</summary>
    public Visibility HideVisibility =>
        IsShipped || IsShippedFolder ? IsHidden ? Visibility.Collapsed : Visibility.Visible : Visibility.Collapsed;

    /// <summary>Restore: a hidden socket, or a shipped or implicit row that carries an override.</summary>
    public Visibility RestoreVisibility =>
        IsSocket
            ? IsHidden ? Visibility.Visible : Visibility.Collapsed
            : (IsShipped || IsImplicitMenu) && Node.Override is not null
                ? Visibility.Visible : Visibility.Collapsed;

    public bool RestoreEnabled => AbilityRowWhyNot.Restore(SocketPending) is null;

    public string RestoreWhyNot => ReasonText.Of(AbilityRowWhyNot.Restore(SocketPending), _strings);

    /// <summary>
    /// Dragging needs an editable row that is visible and is not a socket.
    /// </summary>
    public bool CanDrag => IsInteractive && !IsHidden && !IsSocket;
}

/// <summary>A read-only row for an FX ability, named from its menu path, its layer, its first
/// parameter or its object.</summary>
public sealed class FxAbilityRowViewModel
{
    internal FxAbilityRowViewModel(AbilitiesViewModel owner, BridgeFxAbility ability)
    {
        // The name falls back in order: menu path leaf, layer name, first parameter, then the
        // object's display name. A null component path is passed through as an empty string.
        if (!string.IsNullOrEmpty(ability.MenuPath))
            Name = MenuText.Display(MenuPaths.Leaf(ability.MenuPath));
        else if (!string.IsNullOrEmpty(ability.LayerName))
            Name = ability.LayerName;
        else
            Name = ability.Parameters.Count > 0 ? ability.Parameters[0] : owner.ObjectDisplayName(ability.ComponentPath ?? string.Empty);
        var provenance = owner.ProvenanceForComponent(ability.ComponentPath);
        var effects = owner.FormatEffects(ability.ToggledObjects, ability.Blendshapes);
        // This uses the same " · " joining rule as a shipped row's detail text.
        DetailText = effects.Length == 0 ? provenance : provenance.Length == 0 ? effects : provenance + " · " + effects;
    }

    public string Name { get; }
    public string DetailText { get; }
}

/// <summary>
/// The Studio's Abilities panel: the selected avatar's menu as one tree of shipped items and
/// custom toggles, its parameter budget, GoGo Loco and the outfit switch — edits go through
/// <see cref="IToggleService"/> and are synced into the scene.
/// </summary>
public sealed partial class AbilitiesViewModel : BoundObject
{
    private const int ThumbnailSize = 96;

    private readonly IToggleService _toggles;
    private readonly ICustomizationService _customization;
    private readonly IAvatarProjectRepository _projects;
    private readonly IAssetRepository _assets;
    private readonly IUnityBridgeClient _bridge;
    private readonly ILocalizedStrings _strings;
    private readonly Dictionary<string, AbilityRowViewModel> _rows = new(StringComparer.Ordinal);
    private readonly HashSet<string> _expanded = new(StringComparer.Ordinal);
    private BridgeMenuInventory? _inventory;
    private IReadOnlyList<BridgeFxAbility>? _fx;
    private AbilityEffects? _effects;
    private BridgeGoGoLocoState? _goGoLoco;
    private ToggleBudget? _budget;
    private FreeableParameters _freeable = FreeableParameters.None;
    private bool _panelOpen;
    private bool _editorOnline;
    private bool _shippedStale = true;
    private ReasonKey? _syncSuspended;
    private CancellationTokenSource? _syncCts;

    public AbilitiesViewModel(
        IToggleService toggles,
        ICustomizationService customization,
        IAvatarProjectRepository projects,
        IAssetRepository assets,
        IUnityBridgeClient bridge,
        ILocalizedStrings strings,
        TextureLibraryService textureLibrary,
        TextureThumbnailService thumbnails)
    {
        _toggles = toggles;
        _customization = customization;
        _projects = projects;
        _assets = assets;
        _bridge = bridge;
        _strings = strings;
        TextureLibrary = textureLibrary;
        Thumbnails = thumbnails;
    }

    public TextureLibraryService TextureLibrary { get; }

    public TextureThumbnailService Thumbnails { get; }

    /// <summary>Raised after <see cref="Roots"/> was rebuilt, so the page reconciles its tree.</summary>
    public event EventHandler? TreeChanged;

    public BoundCollection<AvatarProject> Avatars { get; } = [];

    [ObservableProperty]
    public partial AvatarProject? SelectedAvatar { get; set; }

    /// <summary>The panel's heading, naming the avatar whose menu it shows.</summary>
    public string TitleText => SelectedAvatar is { } avatar
        ? _strings.Format("Abilities_TitleFormat", avatar.Name)
        : _strings["Abilities_Title"];

    /// <summary>The menu's top-level rows.</summary>
    public IReadOnlyList<AbilityRowViewModel> Roots { get; private set; } = [];

    /// <summary>FX abilities that no menu entry drives.</summary>
    public IReadOnlyList<FxAbilityRowViewModel> NotInMenuRows { get; private set; } = [];

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial string BusyText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsGoGoLocoBusy { get; set; }

    [ObservableProperty]
    public partial int GoGoLocoIndex { get; set; }

    [ObservableProperty]
    public partial bool IsSyncErrorOpen { get; set; }

    [ObservableProperty]
    public partial string SyncErrorText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsSkippedNoticeOpen { get; set; }

    [ObservableProperty]
    public partial string SkippedNoticeText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string AutoSyncStatusText { get; set; } = string.Empty;

    /// <summary>Set by the page while a row is being dragged.</summary>
    [ObservableProperty]
    public partial bool DragActive { get; set; }

    /// <summary>Whether the shipped list is held back because the editor is in Play Mode.</summary>
    [ObservableProperty]
    public partial bool ShippedHeldForPlayMode { get; set; }

    public Visibility AutoSyncStatusVisibility => AutoSyncStatusText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Visible while the selected avatar carries ability edits the scene doesn't have.</summary>
    public Visibility DirtyVisibility => Fresh() is { AbilitiesEdited: true } ? Visibility.Visible : Visibility.Collapsed;

    public double BudgetValue => _budget?.TotalBits ?? 0;

    public double BudgetMax => _budget?.MaxBits ?? 0;

    public bool IsOverBudget => _budget?.ExceedsLimit ?? false;

    public string BudgetText => _budget is { } budget
        ? _strings.Format("Abilities_BudgetFormat", budget.TotalBits, budget.MaxBits)
        : string.Empty;

    public Visibility BudgetBarVisibility => _budget is { DescriptorKnown: true } ? Visibility.Visible : Visibility.Collapsed;

    public string BudgetBreakdownText => _budget is { } budget
        ? _strings.Format("Abilities_BudgetBreakdownFormat", budget.DescriptorBits, budget.ProjectedToggleBits, _freeable.Bits)
        : string.Empty;

    public Visibility BudgetBreakdownVisibility => BudgetBreakdownText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility EmptyHintVisibility =>
        SelectedAvatar is not null && Roots.Count == 0 && !IsBusy ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The avatar ships its own GoGo Loco (one TELNELIN did not add).</summary>
    public Visibility GoGoLocoBuiltInVisibility =>
        _goGoLoco is { Variant: GoGoLocoVariant.None, Instances.Count: > 0 } ? Visibility.Visible : Visibility.Collapsed;

    public string GoGoLocoStatusText => _goGoLoco is { DisabledByTelnelin: > 0 } state
        ? _strings.Format("Abilities_GoGoLocoDisabledFormat", state.DisabledByTelnelin)
        : string.Empty;

    public Visibility GoGoLocoStatusVisibility => GoGoLocoStatusText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    public string GoGoLocoWhyNot => ReasonText.Of(AbilitiesPanelWhyNot.GoGoLoco(
        SelectedAvatar is not null, IsGoGoLocoBusy, IsBusy, BusyText, _syncSuspended), _strings) ?? string.Empty;

    public string SyncWhyNot => ReasonText.Of(AbilitiesPanelWhyNot.Sync(
        SelectedAvatar is not null, IsBusy, BusyText, IsGoGoLocoBusy, _syncSuspended), _strings) ?? string.Empty;

    public string TestAbilitiesWhyNot => ReasonText.Of(AbilitiesPanelWhyNot.TestAll(
        SelectedAvatar is not null, IsBusy, BusyText), _strings) ?? string.Empty;

    public string OutfitSwitchDisabledReason =>
        ReasonText.Of(OutfitSwitchWhyNot.Of(Fresh(), IsBusy, BusyText), _strings) ?? string.Empty;

    public string NotInMenuHeaderText => _strings.Format("Abilities_NotInMenuHeaderFormat", NotInMenuRows.Count);

    public Visibility NotInMenuVisibility => NotInMenuRows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The shipped list needs the editor: shown while it can't be read.</summary>
    public Visibility ShippedGateVisibility =>
        SelectedAvatar is not null && _inventory is null && !ShippedHeldForPlayMode ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ShippedPlayModeVisibility => ShippedHeldForPlayMode ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>A shipped list is shown but was read before the last base or editor change.</summary>
    public Visibility ShippedStaleVisibility =>
        _inventory is not null && _shippedStale ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>A drop on the panel's empty area moves a nested row to the top level.</summary>
    public Visibility TopLevelDropVisibility => DragActive ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The worn outfits a toggle can target, by asset id and name.</summary>
    public IReadOnlyList<(Guid AssetId, string Name)> AppliedOutfitChoices =>
        Fresh() is { } project
            ? [.. project.AppliedOutfits.Select(o => (o.AssetId, OutfitOwnership.DisplayName(o, AssetName)))]
            : [];

    // ---- selection and loading ---------------------------------------

    /// <summary>Lists the projects the panel can show.</summary>
    public void Load()
    {
        Avatars.Clear();
        foreach (var project in _projects.GetAll())
        {
            Avatars.Add(project);
        }
    }

    partial void OnSelectedAvatarChanged(AvatarProject? value)
    {
        _inventory = null;
        _fx = null;
        _effects = null;
        _goGoLoco = null;
        _budget = null;
        _shippedStale = true;
        _rows.Clear();
        _expanded.Clear();
        Rebuild();
        if (value is not null && _panelOpen)
        {
            RefreshShippedAsync().FireAndForget("abilities shipped read");
        }
    }

    public void OnPanelOpened()
    {
        _panelOpen = true;
        if (SelectedAvatar is not null && (_shippedStale || _inventory is null))
        {
            RefreshShippedAsync().FireAndForget("abilities shipped read");
        }
    }

    public void OnPanelClosed() => _panelOpen = false;

    public void NotifyEditorAvailability(bool online)
    {
        _editorOnline = online;
        if (online && _panelOpen && SelectedAvatar is not null && _shippedStale)
        {
            RefreshShippedAsync().FireAndForget("abilities shipped read");
        }
    }

    /// <summary>The editor answered again (after a restart): the shipped list may have changed.</summary>
    public void NotifyEditorResponded()
    {
        _shippedStale = true;
        OnPropertyChanged(nameof(ShippedStaleVisibility));
        if (_panelOpen && SelectedAvatar is not null)
        {
            RefreshShippedAsync().FireAndForget("abilities shipped read");
        }
    }

    /// <summary>The avatar's base changed: its shipped menu must be read again.</summary>
    public void NotifyBaseChanged(Guid projectId)
    {
        if (SelectedAvatar?.Id != projectId)
        {
            return;
        }

        _inventory = null;
        _fx = null;
        _effects = null;
        _shippedStale = true;
        Rebuild();
        if (_panelOpen)
        {
            RefreshShippedAsync().FireAndForget("abilities shipped read");
        }
    }

    /// <summary>A history restore rewrote the project's records: re-read them.</summary>
    public void OnProjectRestored(IEnumerable<RecipeDomain> changed) => Rebuild();

    /// <summary>Re-reads the project before an editor dialog opens on it.</summary>
    public void RefreshForEditor() => Rebuild();

    /// <summary>Reads the shipped menu, its FX abilities, GoGo Loco and the budget from the editor.</summary>
    public async Task RefreshShippedAsync()
    {
        if (SelectedAvatar is not { } avatar)
        {
            return;
        }

        var projectId = avatar.Id;
        var inventory = await _toggles.TryGetMenuInventoryAsync(projectId);
        var fx = await _toggles.TryGetAbilityEffectsAsync(projectId);
        var goGoLoco = await _toggles.TryGetGoGoLocoStateAsync(projectId);
        ToggleBudget? budget = null;
        try
        {
            budget = await _toggles.GetBudgetAsync(projectId);
        }
        catch (Exception ex) when (ex is ToggleException or BridgeException)
        {
            // The budget bar stays hidden without a read.
        }

        if (SelectedAvatar?.Id != projectId)
        {
            return;
        }

        _inventory = inventory;
        _fx = fx;
        _effects = inventory is null ? null : AbilityEffects.Build(inventory.Items, fx ?? []);
        _goGoLoco = goGoLoco;
        _budget = budget;
        _shippedStale = inventory is null;
        ShippedHeldForPlayMode = false;
        GoGoLocoIndexFromState();
        Rebuild();
    }

    private void GoGoLocoIndexFromState()
    {
        var index = (int)(_goGoLoco?.Variant ?? GoGoLocoVariant.None);
        if (GoGoLocoIndex != index)
        {
            _settingGoGoLocoIndex = true;
            GoGoLocoIndex = index;
            _settingGoGoLocoIndex = false;
        }
    }

    private bool _settingGoGoLocoIndex;

    /// <summary>The project as stored now (the selected instance may be older).</summary>
    private AvatarProject? Fresh() => SelectedAvatar is { } avatar ? _projects.Find(avatar.Id) ?? avatar : null;

    private Guid RequireProjectId() =>
        SelectedAvatar?.Id ?? throw new ToggleException(ToggleError.ProjectNotFound, "no avatar selected");

    private IReadOnlyList<BridgeMenuItem> ShippedItems => _inventory?.Items ?? [];

    /// <summary>Rebuilds the rows from the stored project and the last shipped read, keeping each
    /// row's identity and expanded state.</summary>
    private void Rebuild()
    {
        var project = Fresh();
        if (project is null)
        {
            Roots = [];
            NotInMenuRows = [];
            _freeable = FreeableParameters.None;
        }
        else
        {
            var root = MenuTree.Build(project.Toggles, ShippedItems, project.MenuOverrides, project.Sockets, project.SocketOverrides);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            Roots = RowsOf(root, null, seen);
            foreach (var gone in _rows.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                _rows.Remove(gone);
            }

            var (hidden, moved) = HiddenMenuScope.PathsFrom(project.MenuOverrides);
            _freeable = _inventory is null
                ? FreeableParameters.None
                : FreeableParameters.Compute(ShippedItems, _fx, _budget?.AssetParameters, hidden, moved);
            NotInMenuRows = _effects is null ? [] : [.. _effects.NotInMenu.Select(a => new FxAbilityRowViewModel(this, a))];
            foreach (var row in Roots)
            {
                row.NotifyMemoryChanged();
            }
        }

        foreach (var name in Derived)
        {
            OnPropertyChanged(name);
        }

        TreeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The properties read off the rows, the shipped read and the stored project.</summary>
    private static readonly string[] Derived =
    [
        nameof(TitleText), nameof(Roots), nameof(NotInMenuRows), nameof(DirtyVisibility), nameof(BudgetValue), nameof(BudgetMax),
        nameof(IsOverBudget), nameof(BudgetText), nameof(BudgetBarVisibility), nameof(BudgetBreakdownText),
        nameof(BudgetBreakdownVisibility), nameof(EmptyHintVisibility), nameof(GoGoLocoBuiltInVisibility),
        nameof(GoGoLocoStatusText), nameof(GoGoLocoStatusVisibility), nameof(GoGoLocoWhyNot), nameof(SyncWhyNot),
        nameof(TestAbilitiesWhyNot), nameof(OutfitSwitchDisabledReason), nameof(NotInMenuHeaderText),
        nameof(NotInMenuVisibility), nameof(ShippedGateVisibility), nameof(ShippedStaleVisibility),
        nameof(AppliedOutfitChoices),
    ];

    private List<AbilityRowViewModel> RowsOf(MenuTreeNode node, AbilityRowViewModel? parent, HashSet<string> seen)
    {
        var rows = new List<AbilityRowViewModel>();
        var interactive = _inventory is not null && !ShippedHeldForPlayMode;
        foreach (var child in node.Children)
        {
            seen.Add(child.Path);
            if (_rows.TryGetValue(child.Path, out var row))
            {
                row.Update(child, parent, interactive);
            }
            else
            {
                row = new AbilityRowViewModel(this, _strings, child, parent, interactive, _expanded.Contains(child.Path));
                _rows[child.Path] = row;
            }

            row.SetChildren(RowsOf(child, row, seen));
            rows.Add(row);
        }

        return rows;
    }

    public void SetExpanded(AbilityRowViewModel row, bool expanded)
    {
        row.IsExpanded = expanded;
        if (expanded) _expanded.Add(row.Node.Path);
        else _expanded.Remove(row.Node.Path);
    }

    // ---- edits ---------------------------------------

    public void AddToggle(AbilityToggle toggle)
    {
        _toggles.AddToggle(RequireProjectId(), toggle);
        AfterEdit();
    }

    public void UpdateToggle(AbilityToggle toggle)
    {
        _toggles.UpdateToggle(RequireProjectId(), toggle);
        AfterEdit();
    }

    public void RemoveToggle(AbilityRowViewModel row, RemovedPieceRest rest)
    {
        if (row.Node.Toggle is not { } toggle)
        {
            return;
        }

        _toggles.RemoveToggle(RequireProjectId(), toggle.Id, rest);
        AfterEdit();
    }

    /// <summary>The pieces the row's toggle holds hidden at rest, which its removal would leave hidden.</summary>
    public IReadOnlyList<BuiltInPartOverride> RestHiddenPiecesOnRemove(AbilityRowViewModel row) =>
        Fresh() is { } project && row.Node.Toggle is { } toggle
            ? ToggleService.RestHiddenPiecesOnRemove(project, toggle.Id)
            : [];

    /// <summary>Turns an implicit menu folder into a custom menu toggle of its own.</summary>
    public AbilityToggle MaterializeMenu(AbilityRowViewModel row)
    {
        if (row.Node.Toggle is { } existing)
        {
            return existing.Clone();
        }

        var toggle = new AbilityToggle
        {
            Name = row.Node.Name,
            Page = MenuPaths.Parent(row.Node.Path),
            Kind = ToggleKind.Menu,
        };
        return _toggles.AddToggle(RequireProjectId(), toggle).Clone();
    }

    public void HideShipped(AbilityRowViewModel row)
    {
        if (row.IsSocket && row.Node.SocketPath is { } socketPath)
        {
            _customization.RemoveShippedSocket(RequireProjectId(), socketPath);
            AfterEdit();
            return;
        }

        SetShippedOverride(new MenuOverride { Path = row.OverridePath, Hide = true });
    }

    public void RestoreShipped(AbilityRowViewModel row)
    {
        if (row.IsSocket && row.Node.SocketPath is { } socketPath)
        {
            _customization.RestoreShippedSocket(RequireProjectId(), socketPath);
            AfterEdit();
            return;
        }

        RestoreShipped(row.OverridePath);
    }

    public void RestoreShipped(string path)
    {
        _toggles.RemoveMenuOverride(RequireProjectId(), path);
        AfterEdit();
    }

    public void SetShippedOverride(MenuOverride menuOverride)
    {
        _toggles.SetMenuOverride(RequireProjectId(), menuOverride);
        AfterEdit();
    }

    public bool IsShippedHidden(string menuPath) =>
        Fresh() is { } project && ToggleService.IsHiddenByOverride(project, menuPath);

    /// <summary>Saves a socket's menu entry: its name and icon.</summary>
    public void SaveSocketMenu(AbilityRowViewModel row, string name, string? iconSourcePath)
    {
        if (row.Node.SocketPath is not { } path)
        {
            return;
        }

        _customization.UpsertSocketOverride(RequireProjectId(), new SocketOverride
        {
            Path = path,
            MenuName = name.Trim().Length > 0 ? name.Trim() : null,
            IconSourcePath = iconSourcePath,
        });
        AfterEdit();
    }

    public void ResetSocketMenu(AbilityRowViewModel row)
    {
        if (row.Node.SocketPath is not { } path)
        {
            return;
        }

        var projectId = RequireProjectId();
        _customization.ResetSocketSetting(projectId, path, SocketSetting.MenuName);
        _customization.ResetSocketSetting(projectId, path, SocketSetting.Icon);
        AfterEdit();
    }

    // ---- drag and drop ---------------------------------------

    public static bool CanNestInto(AbilityRowViewModel dragged, AbilityRowViewModel target) =>
        dragged != target && target.IsMenu && target.IsInteractive
        && !MenuPaths.IsSelfOrDescendant(target.Node.Path, dragged.Node.Path);

    public static bool CanPlaceBeside(AbilityRowViewModel dragged, AbilityRowViewModel target) =>
        dragged != target && target.IsInteractive
        && !MenuPaths.IsSelfOrDescendant(target.Node.Path, dragged.Node.Path);

    public void NestInto(AbilityRowViewModel dragged, AbilityRowViewModel target) =>
        MoveTo(dragged, target.Node.Path, null);

    public void PlaceBeside(AbilityRowViewModel dragged, AbilityRowViewModel target, bool below)
    {
        var siblings = target.Parent?.Children ?? Roots;
        var index = siblings.ToList().IndexOf(target) + (below ? 1 : 0);
        var before = siblings.Skip(index).FirstOrDefault(r => r != dragged && r.Node.Toggle is not null)?.Node.Toggle?.Id;
        MoveTo(dragged, target.Parent?.Node.Path ?? string.Empty, before);
    }

    public void MoveToTopLevel(AbilityRowViewModel dragged) => MoveTo(dragged, string.Empty, null);

    /// <summary>A custom toggle moves to the page; a shipped entry gets a move override.</summary>
    private void MoveTo(AbilityRowViewModel dragged, string page, Guid? insertBefore)
    {
        if (dragged.Node.Toggle is { } toggle)
        {
            _toggles.MoveToggle(RequireProjectId(), toggle.Id, page, insertBefore);
            AfterEdit();
            return;
        }

        SetShippedOverride(new MenuOverride
        {
            Path = dragged.OverridePath,
            MoveTo = MenuPaths.Join(page, MenuPaths.Leaf(dragged.Node.Path)),
            IconSourcePath = dragged.Node.Override?.IconSourcePath,
        });
    }

    // ---- sync ---------------------------------------

    public void SetSyncSuspended(ReasonKey? reason)
    {
        _syncSuspended = reason;
        OnPropertyChanged(nameof(SyncWhyNot));
        OnPropertyChanged(nameof(GoGoLocoWhyNot));
    }

    /// <summary>Pushes the avatar's abilities into the scene. A failure is thrown to the caller.</summary>
    public async Task SyncAsync()
    {
        var projectId = RequireProjectId();
        _syncCts?.Cancel();
        var cts = _syncCts = new CancellationTokenSource();
        IsBusy = true;
        BusyText = _strings["Abilities_Syncing"];
        try
        {
            var result = await _toggles.SyncAsync(projectId, cancellationToken: cts.Token);
            IsSyncErrorOpen = false;
            SkippedNoticeText = result.SkippedAbilities.Count > 0
                ? _strings.Format("Abilities_SkippedFormat", string.Join(", ", result.SkippedAbilities.Select(s => s.Name)))
                : string.Empty;
            IsSkippedNoticeOpen = result.SkippedAbilities.Count > 0;
        }
        finally
        {
            IsBusy = false;
            BusyText = string.Empty;
            if (ReferenceEquals(_syncCts, cts))
            {
                _syncCts = null;
            }
        }

        await RefreshShippedAsync();
    }

    /// <summary>The page is closing: a running sync stops.</summary>
    public void StopSyncForClose()
    {
        _syncCts?.Cancel();
        _syncCts = null;
    }

    private void AfterEdit()
    {
        Rebuild();
        if (!_editorOnline || _syncSuspended is not null || IsBusy)
        {
            AutoSyncStatusText = _editorOnline ? _strings["Transform_AutoSyncQueued"] : string.Empty;
            return;
        }

        AutoSyncAsync().FireAndForget("abilities auto sync");
    }

    private async Task AutoSyncAsync()
    {
        AutoSyncStatusText = _strings["Abilities_Syncing"];
        try
        {
            await SyncAsync();
        }
        catch (Exception ex) when (ex is ToggleException or BridgeException or CustomizationException)
        {
            SyncErrorText = DescribeError(ex);
            IsSyncErrorOpen = true;
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            AutoSyncStatusText = string.Empty;
        }
    }

    partial void OnAutoSyncStatusTextChanged(string value) => OnPropertyChanged(nameof(AutoSyncStatusVisibility));

    partial void OnDragActiveChanged(bool value) => OnPropertyChanged(nameof(TopLevelDropVisibility));

    partial void OnIsBusyChanged(bool value) => NotifyGates();

    partial void OnBusyTextChanged(string value) => NotifyGates();

    partial void OnIsGoGoLocoBusyChanged(bool value) => NotifyGates();

    partial void OnShippedHeldForPlayModeChanged(bool value)
    {
        OnPropertyChanged(nameof(ShippedPlayModeVisibility));
        OnPropertyChanged(nameof(ShippedGateVisibility));
    }

    private void NotifyGates()
    {
        OnPropertyChanged(nameof(SyncWhyNot));
        OnPropertyChanged(nameof(GoGoLocoWhyNot));
        OnPropertyChanged(nameof(TestAbilitiesWhyNot));
        OnPropertyChanged(nameof(OutfitSwitchDisabledReason));
        OnPropertyChanged(nameof(EmptyHintVisibility));
    }

    /// <summary>The user-facing text of a failure.</summary>
    public string DescribeError(Exception error) => error switch
    {
        ToggleException toggle => _strings["Abilities_Error" + toggle.Error],
        CustomizationException customization => _strings["Customize_Error" + customization.Error],
        _ => error.Message,
    };

    // ---- GoGo Loco ---------------------------------------

    partial void OnGoGoLocoIndexChanged(int value) => OnPropertyChanged(nameof(GoGoLocoWhyNot));

    /// <summary>Installs the picked GoGo Loco variant (index 0 removes it).</summary>
    public async Task PickGoGoLocoAsync(int index)
    {
        if (_settingGoGoLocoIndex || index < 0 || SelectedAvatar is not { } avatar
            || (GoGoLocoVariant)index == (_goGoLoco?.Variant ?? GoGoLocoVariant.None))
        {
            return;
        }

        IsGoGoLocoBusy = true;
        try
        {
            await _customization.SetGoGoLocoAsync(avatar.Id, (GoGoLocoVariant)index);
            _goGoLoco = await _toggles.TryGetGoGoLocoStateAsync(avatar.Id);
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            SyncErrorText = DescribeError(ex);
            IsSyncErrorOpen = true;
        }
        finally
        {
            IsGoGoLocoBusy = false;
            GoGoLocoIndexFromState();
            OnPropertyChanged(nameof(GoGoLocoStatusText));
            OnPropertyChanged(nameof(GoGoLocoStatusVisibility));
            OnPropertyChanged(nameof(GoGoLocoBuiltInVisibility));
        }
    }

    // ---- what rows read ---------------------------------------

    internal string? AssetName(Guid assetId) => _assets.Find(assetId)?.Name;

    internal bool IsWorn(Guid assetId) => Fresh()?.AppliedOutfits.Any(o => o.AssetId == assetId) ?? false;

    /// <summary>The shipped switches a toggle's pieces drive.</summary>
    internal IReadOnlyList<string> DrivenSwitchPathsFor(AbilityToggle toggle) =>
        _effects is not null && Fresh() is { } project && toggle.PieceTargets.Count > 0
            ? PiecePlan(project, toggle).DrivenSwitchPaths
            : [];

    /// <summary>Where a shipped item comes from: the worn item whose object holds it, else the base.</summary>
    internal string ProvenanceFor(BridgeMenuItem item) => ProvenanceForComponent(item.ComponentPath);

    internal string ProvenanceForComponent(string? componentPath)
    {
        if (Fresh() is not { } project || componentPath is not { Length: > 0 })
        {
            return string.Empty;
        }

        return OutfitOwnership.Owner(project, componentPath) is { } outfit
            ? OutfitOwnership.DisplayName(outfit, AssetName)
            : project.BaseAssetId is { } baseId ? AssetName(baseId) ?? string.Empty : string.Empty;
    }

    internal string EffectsTextFor(BridgeMenuItem item) =>
        _effects?.For(item) is { } summary ? FormatEffects(summary.ToggledObjects, summary.Blendshapes) : string.Empty;

    internal string FormatEffects(IReadOnlyList<string> toggledObjects, IReadOnlyList<BridgeFxBlendshape> blendshapes) =>
        string.Join(", ", toggledObjects.Select(ObjectDisplayName)
            .Concat(blendshapes.Select(b => b.Name))
            .Distinct(StringComparer.Ordinal));

    internal string ObjectDisplayName(string path) => ScenePathSegments.Leaf(path);

    /// <summary>The custom toggle that drives a hidden shipped item's parameter.</summary>
    internal string? DrivenByToggleNameFor(BridgeMenuItem item) =>
        _effects?.AdoptableParameter(item) is { Length: > 0 } parameter
            ? DrivenByToggleName(parameter, null)
            : _effects?.AdoptableByMenuPath(item) == true ? DrivenByToggleNameForSwitchPath(item.Path, null) : null;

    /// <summary>Another custom toggle that already adopts <paramref name="parameter"/>.</summary>
    public string? DrivenByToggleName(string parameter, Guid? except) =>
        OtherToggles(except).FirstOrDefault(t => DrivenPlan(t)?.AdoptParameters.Contains(parameter, StringComparer.Ordinal) == true)?.Name;

    public string? DrivenByToggleNameForSwitchPath(string switchPath, Guid? except) =>
        OtherToggles(except).FirstOrDefault(t => DrivenPlan(t)?.AdoptMenuPaths.Contains(switchPath, StringComparer.Ordinal) == true)?.Name;

    /// <summary>Another custom toggle that already picks the piece.</summary>
    public string? PickedInToggleName(string piecePath, Guid? except) =>
        OtherToggles(except).FirstOrDefault(t => t.PieceTargets.Any(p => string.Equals(p.Path, piecePath, StringComparison.Ordinal)))?.Name;

    private IEnumerable<AbilityToggle> OtherToggles(Guid? except) =>
        Fresh()?.Toggles.Where(t => t.Id != except) ?? [];

    private PieceSwitchPlan? DrivenPlan(AbilityToggle toggle) =>
        _effects is not null && Fresh() is { } project && toggle.PieceTargets.Count > 0
            ? PiecePlan(project, toggle)
            : null;

    private PieceSwitchPlan PiecePlan(AvatarProject project, AbilityToggle toggle) =>
        PieceSwitchGate.Plan(project, toggle, [.. toggle.PieceTargets.Select(p => p.Path)],
            _effects!.BuildPieceCoverage(ShippedItems, project, toggle));

    /// <summary>What adding <paramref name="piecePath"/> to the draft does to the switch covering it.</summary>
    public (PieceCoverage? Coverage, PieceSwitchBlock? Block) PieceSwitchFor(string piecePath, AbilityToggle draft)
    {
        if (_effects is null || Fresh() is not { } project)
        {
            return (null, null);
        }

        var (coverage, blocked) = PieceSwitchGate.ForPiece(_effects, ShippedItems, project, piecePath, draft);
        return (coverage, blocked?.Block);
    }

    internal bool FreesMemory(string menuPath) => _freeable.Frees(menuPath);

    internal int FreedBitsFor(string menuPath) =>
        _freeable.Kept.Any(k => k.MenuPath == menuPath) ? 0
        : ShippedItems.Where(i => MenuPaths.IsSelfOrDescendant(i.Path, menuPath) && i.Parameter is { Length: > 0 })
            .Select(i => i.Parameter).Distinct(StringComparer.Ordinal)
            .Sum(p => _freeable.BitsByName.TryGetValue(p, out var bits) ? bits : 0);

    internal KeptReason? KeptReasonFor(string menuPath) =>
        _freeable.Kept.FirstOrDefault(k => k.MenuPath is { } path && MenuPaths.IsSelfOrDescendant(path, menuPath))?.Reason;

    // ---- editor dialog reads ---------------------------------------

    /// <summary>The worn outfits' pieces the editor can target, grouped per outfit.</summary>
    public async Task<IReadOnlyList<AbilityPieceGroup>> GetPieceChoicesAsync()
    {
        if (Fresh() is not { } project)
        {
            return [];
        }

        var parts = await _customization.GetAvatarPartsAsync(project.Id);
        var coverage = _effects?.BuildPieceCoverage(ShippedItems, project);
        return [.. parts.GroupBy(part => OutfitOwnership.Owner(project, part.Path)).Select(group =>
        {
            var outfit = group.Key;
            return new AbilityPieceGroup(
                outfit?.AssetId,
                outfit is null ? project.Name : OutfitOwnership.DisplayName(outfit, AssetName),
                [.. group.Select(part =>
                {
                    PieceCoverage? cover = null;
                    coverage?.TryGetValue(part.Path, out cover);
                    return new AbilityPieceChoice(outfit?.AssetId, part.Path, part.Name, cover?.MenuPath,
                        cover?.AdoptableParameter, cover?.AdoptableByMenuPath ?? false);
                })]);
        })];
    }

    /// <summary>The blendshapes the avatar's behaviour pairs with the picked pieces.</summary>
    public IReadOnlyList<string> PairedBlendshapeSuggestions(IReadOnlyList<AbilityPieceChoice> pieces) =>
        _effects is null
            ? []
            : [.. pieces.SelectMany(p => _effects.PairedBlendshapeNames(p.Path, sameOutfitFallback: true))
                .Distinct(StringComparer.Ordinal)];

    public async Task<IReadOnlyList<BridgeRendererBlendshapes>> GetBlendshapeRenderersAsync() =>
        Fresh() is { BaseInstanceName: { Length: > 0 } root }
            ? await _bridge.ListBlendshapesAsync(root)
            : [];

    public Task<IReadOnlyList<string>> GetProjectTexturesAsync() =>
        SelectedAvatar is { } avatar
            ? Task.Run(() => _customization.GetProjectTextures(avatar.Id))
            : Task.FromResult<IReadOnlyList<string>>([]);

    public Task<string?> GetProjectThumbnailAsync(string assetPath) =>
        SelectedAvatar is { } avatar
            ? Thumbnails.GetThumbnailAsync(avatar.Id, assetPath, ThumbnailSize)
            : Task.FromResult<string?>(null);

    /// <summary>A project asset path as a file on disk.</summary>
    public string ResolveProjectTexturePath(string assetPath) =>
        Fresh()?.UnityProjectPath is { } root
            ? Path.Combine(root, assetPath.Replace('/', Path.DirectorySeparatorChar))
            : assetPath;

    // ---- outfit switch ---------------------------------------

    public AvatarProject? OutfitSwitchProject() => Fresh();

    /// <summary>What the outfit-switch dialog offers; null when the avatar can't have one.</summary>
    public OutfitSwitchOffer? DescribeOutfitSwitch()
    {
        if (Fresh() is not { } project || !OutfitSwitch.CanOffer(project))
        {
            return null;
        }

        var inSwitch = OutfitSwitch.OutfitsInSwitch(project);
        var items = OutfitSwitch.Candidates(project).Select(o => new OutfitSwitchItem(
            o.AssetId,
            OutfitOwnership.DisplayName(o, AssetName),
            OutfitSwitchOutfitWhyNot.Of(inSwitch.Contains(o.AssetId), OutfitSwitch.ClaimOf(project, o.AssetId)),
            null,
            OutfitSwitch.StartsAsOwnLook(o))).ToList();
        return new OutfitSwitchOffer(items, OutfitSwitch.CurrentLooks(project),
            OutfitSwitch.HasBaseClothingEntry(project), OutfitSwitch.HasSwitch(project));
    }

    private IReadOnlyDictionary<string, PieceCoverage>? Coverage(AvatarProject project) =>
        _effects?.BuildPieceCoverage(ShippedItems, project);

    /// <summary>The base's clothing the held outfits replace, and whether every one of them is
    /// removed at build.</summary>
    public (IReadOnlyList<OutfitSwitchBasePart> Parts, bool Every) OutfitSwitchBaseClothing(IReadOnlyList<Guid> held)
    {
        if (Fresh() is not { } project)
        {
            return ([], false);
        }

        var coverage = Coverage(project);
        var parts = OutfitSwitch.BaseClothingPieces(project, held, coverage)
            .Select(p => new OutfitSwitchBasePart(p.Path, p.DisplayName.Length > 0 ? p.DisplayName : ObjectDisplayName(p.Path)))
            .ToList();
        return (parts, parts.Count > 0 && OutfitSwitch.BaseClothingShipsRemovedParts(project, held, coverage));
    }

    public IReadOnlyList<string> OutfitSwitchHides(IReadOnlyCollection<string> parts) =>
        Fresh() is { } project ? OutfitSwitch.SwitchesToHide(project, parts, Coverage(project)) : [];

    public IReadOnlyList<string> OutfitSwitchOutfitHides(IReadOnlyCollection<Guid> outfits) =>
        Fresh() is { } project ? OutfitSwitch.OutfitSwitchesToHide(project, outfits, Coverage(project)) : [];

    /// <summary>The look the avatar starts in.</summary>
    public string? OutfitSwitchDefaultName(IReadOnlyList<OutfitSwitchLook> looks, bool includeBaseClothing) =>
        Fresh() is { } project && OutfitSwitch.DefaultLook(project, looks, includeBaseClothing) is { } index
            && index >= 0 && index < looks.Count
            ? looks[index].Name
            : null;

    public void SetOutfitSwitch(IReadOnlyList<OutfitSwitchLook> looks, bool includeBaseClothing, IReadOnlyCollection<string>? baseParts)
    {
        var project = Fresh() ?? throw new ToggleException(ToggleError.ProjectNotFound, "no avatar selected");
        var outfits = looks.SelectMany(l => l.Items).Distinct()
            .Select(id => new OutfitSwitchOutfit(id, AssetName(id) ?? id.ToString("N"))).ToList();
        _toggles.SetOutfitSwitch(project.Id, new OutfitSwitchRequest(
            outfits, includeBaseClothing, _strings["OutfitSwitch_MenuName"], _strings["OutfitSwitch_BaseClothingName"])
        {
            Looks = looks,
            BaseParts = baseParts!,
            Coverage = Coverage(project) ?? new Dictionary<string, PieceCoverage>(),
        });
        AfterEdit();
    }

    public void RemoveOutfitSwitch()
    {
        _toggles.RemoveOutfitSwitch(RequireProjectId());
        AfterEdit();
    }

    /// <summary>The worn outfits' pieces a look can wear one by one.</summary>
    public async Task<IReadOnlyList<AbilityPieceTarget>> OutfitSwitchPiecesAsync()
    {
        var groups = await GetPieceChoicesAsync();
        return [.. groups.Where(g => g.OutfitAssetId is not null).SelectMany(g => g.Pieces)
            .Select(p => new AbilityPieceTarget { OutfitAssetId = p.OutfitAssetId, Path = p.Path, DisplayName = p.DisplayName })];
    }

    /// <summary>The scene's performance numbers, for the switch's cost line.</summary>
    public Task<BridgeScenePerformance?> MeasureOutfitSwitchCostAsync() =>
        SelectedAvatar is { } avatar ? _toggles.TryMeasurePerformanceAsync(avatar.Id) : Task.FromResult<BridgeScenePerformance?>(null);
}
