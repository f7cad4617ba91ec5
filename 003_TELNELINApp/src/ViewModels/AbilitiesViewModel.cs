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
using TELNELIN.Core.Domain;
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
                return _strings[toggle.Kind == ToggleKind.Numeric ? "Abilities_ChipSlider" : "Abilities_ChipToggle"];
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
        : IsSocket || Node.Toggle?.Kind == ToggleKind.Numeric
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
            // An attach-socket toggle has no drives to list; its row reads like its item's.
            if (Node.Toggle is { } toggle && toggle.Kind != ToggleKind.AttachSocket)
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
            // An attach-socket toggle falls through to the item's parameter bits, matching
            // DetailText's treatment of it.
            if (Node.Toggle is { } toggle && toggle.Kind != ToggleKind.AttachSocket)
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
