using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TELNELIN.App.Views;

/// <summary>
/// Add/edit dialog for one ability control (toggle, slider or menu): its
/// name, kind, outfit and piece targets, blendshapes with their values,
/// icon and defaults. <c>IsNew</c> adds; otherwise it updates the toggle in
/// place. A failed save — e.g. a name already taken — stays in the dialog.
///
/// <para>A second mode edits one entry of a shipped menu: rename it, change
/// its icon, or reset it to the shipped state. <see cref="ConvertRequested"/>
/// and <see cref="OpenSocketRequested"/> tell the caller which follow-up
/// flow the user asked for.</para>
/// </summary>
public sealed partial class AbilityEditorDialog : ContentDialog
{
    private readonly AbilitiesViewModel _abilities;
    private readonly ILocalizedStrings _strings;
    private readonly AbilityToggle _toggle;
    private readonly bool _isNew;
    private readonly Func<Task>? _loadProjectAsync;
    private readonly AbilityRowViewModel? _shipped;
    private readonly AbilityRowViewModel? _materialize;
    private readonly AbilityRowViewModel? _convertFrom;
    /// <summary>Icon choice staged in shipped mode; applied on Save.</summary>
    private string? _pendingOverrideIcon;
    /// <summary>The picked blendshapes, in pick order.</summary>
    private List<string> _selectedBlendshapes = new();
    /// The picked blendshapes' values, by name; an absent name reads as 100.
    private readonly Dictionary<string, float> _blendshapeValues = new(StringComparer.Ordinal);
    /// <summary>The pairing suggestion for the current piece selection —
    /// empty when there is no offer.</summary>
    private IReadOnlyList<string> _pairingSuggestion = Array.Empty<string>();
    /// <summary>The searchable checklist flyout: a filter box over one
    /// checkmarked row per blendshape, grouped by section label, with a
    /// per-renderer heading when two or more renderers report.</summary>
    private readonly Flyout _blendshapeFlyout = new() { Placement = FlyoutPlacementMode.Bottom };
    private readonly TextBox _blendshapeSearch = new();
    private readonly ListView _blendshapeList = new()
    {
        SelectionMode = ListViewSelectionMode.None,
        IsItemClickEnabled = true,
        MaxHeight = 320,
        MinWidth = 360,
    };
    /// <summary>The unfiltered checklist rows: (Heading, _) for section
    /// headers, (null, name) for names.</summary>
    private IReadOnlyList<(string? Heading, string? Name)> _blendshapeItems
        = Array.Empty<(string?, string?)>();
    /// <summary>The avatar's outfit pieces — null until loaded.</summary>
    private IReadOnlyList<AbilityPieceGroup>? _pieceGroups;
    /// The pieces checklist's rows in display order.
    private readonly List<PieceRow> _pieceRows = new();
    /// Describes one pieces-checklist row. BlockKey is the reason key when
    /// the row can't be picked, or null when it can; CoveredBy is the menu
    /// path of the shipped switch covering a blocked piece.
    private sealed record PieceRow(
        ListViewItem Item, AbilityPieceChoice Piece, TextBlock ImplicitNote,
        string? BlockKey, string? CoveredBy)
    { public bool Blocked => BlockKey != null; }
    /// The keys of EXPLICITLY selected target rows ("outfit|<guid>" /
    /// "piece|<path>"); rows covered by a selected outfit or a picked parent
    /// piece show as implicitly selected on top of these.
    private HashSet<string> _explicitTargetKeys = new(StringComparer.Ordinal);
    /// True while the code itself writes SelectedItems, so the
    /// SelectionChanged handler ignores those writes.
    private bool _syncingTargetSelection;
    /// The key of the thumbnail the icon box shows (or is loading).
    private string _iconBoxKey = string.Empty;

    /// <summary>True when the user asked to convert the shipped entry into
    /// a control.</summary>
    public bool ConvertRequested { get; private set; }

    public AbilityEditorDialog(AbilitiesViewModel abilities, ILocalizedStrings strings,
        AbilityToggle toggle, bool isNew, Func<Task>? loadProjectAsync = null,
        AbilityRowViewModel? materialize = null, AbilityRowViewModel? convertFrom = null)
    {
        _abilities = abilities;
        _strings = strings;
        _toggle = toggle;
        _isNew = isNew;
        _loadProjectAsync = loadProjectAsync;
        _materialize = materialize;
        _convertFrom = convertFrom;

        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
        ApplyButtonRounding();
        Title = strings[isNew && materialize == null && convertFrom == null ? "Abilities_DialogAddTitle" : "Abilities_DialogEditTitle"];
        PrimaryButtonText = strings["Abilities_DialogSave"];
        CloseButtonText = strings["Abilities_DialogCancel"];
        KindToggleText.Text = strings["Abilities_DialogKindToggle"];
        KindSliderText.Text = strings["Abilities_DialogKindSlider"];
        KindMenuText.Text = strings["Abilities_DialogKindMenu"];
        NameBox.Header = strings["Abilities_DialogNameLabel"];
        TargetsHeader.Text = strings["Abilities_DialogTargetsLabel"];
        TargetsEmptyText.Text = strings["Abilities_DialogTargetsEmpty"];
        DefaultOnSwitch.Header = strings["Abilities_DialogDefaultOnLabel"];
        SavedSwitch.Header = strings["Abilities_DialogSavedLabel"];
        DefaultOnSwitch.OnContent = strings["Common_SwitchOn"];
        DefaultOnSwitch.OffContent = strings["Common_SwitchOff"];
        SavedSwitch.OnContent = strings["Common_SwitchOn"];
        SavedSwitch.OffContent = strings["Common_SwitchOff"];
        IconButton.Content = strings["Abilities_DialogChooseIcon"];
        IconClearButton.Content = strings["Abilities_DialogClearIcon"];
        KindPicker.Header = strings["Abilities_DialogKindLabel"];
        KindPicker.Visibility = isNew && materialize == null && convertFrom == null
            ? Visibility.Visible : Visibility.Collapsed;
        (_toggle.Kind switch
        {
            ToggleKind.Slider => KindSliderRadio,
            ToggleKind.Menu => KindMenuRadio,
            _ => KindToggleRadio,
        }).IsChecked = true;
        NameBox.Text = _toggle.Name;
        // Values are keyed by name; TryAdd keeps the first value when a stored toggle lists the
        // same name twice.
        _selectedBlendshapes = _toggle.Blendshapes.Select(b => b.Name).ToList();
        foreach (AbilityBlendshape blendshape in _toggle.Blendshapes)
            _blendshapeValues.TryAdd(blendshape.Name, blendshape.Value);
        DefaultOnSwitch.IsOn = _toggle.DefaultOn;
        // The pieces checklist's switch checks read the default-on state,
        // so a flip re-renders it once the pieces are loaded.
        DefaultOnSwitch.Toggled += (_, _) =>
        {
            // IsLoadedSafe guards against firings during construction; with no pieces loaded there
            // are no switch checks to refresh.
            if (IsLoadedSafe() && _pieceGroups != null) RebuildTargetList();
        };
        SavedSwitch.IsOn = _toggle.Saved;
        BlendshapeGateText.Text = strings["Abilities_DialogBlendshapeGate"];
        LoadProjectButton.Content = strings["Abilities_DialogLoadProject"];
        LoadProjectButton.Visibility = loadProjectAsync == null ? Visibility.Collapsed : Visibility.Visible;
        BlendshapeClearButton.Content = strings["Abilities_DialogClearBlendshape"];
        PieceGateText.Text = strings["Abilities_DialogPieceGate"];
        ClippingHintText.Text = strings["Abilities_DialogClippingHint"];
        PairingApplyButton.Content = strings["Abilities_DialogPairingApply"];
        BuildBlendshapeFlyout();
        UpdateBlendshapeButton();
        UpdateIconRow();
        // The explicit set is seeded from the stored targets before any row exists; the rebuilds
        // after the inventories load render their selection from this set.
        _explicitTargetKeys = StoredTargetKeys(); // rows don't exist yet; the Loaded rebuild renders from this
        // This first rebuild runs before the pieces load (_pieceGroups is null), so it lists only
        // applied outfits and stored piece targets and shows the piece gate text.
        RebuildTargetList();
        ApplyKindToLayout();

        PrimaryButtonClick += OnSaveClicked;
        Loaded += OnDialogLoaded;
    }

    /// <summary>Shipped-entry mode: edit ONE entry of a shipped menu —
    /// rename it, show a different icon, or reset it to the shipped
    /// state.</summary>
    public AbilityEditorDialog(AbilitiesViewModel abilities, ILocalizedStrings strings,
        AbilityRowViewModel shipped)
    {
        _abilities = abilities;
        _strings = strings;
        _shipped = shipped;
        // _toggle stays its default instance: the kind/blendshape/pieces
        // sections are hidden below, and nothing reads it in this flow.
        _toggle = new AbilityToggle();
        _isNew = false;

        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
        ApplyButtonRounding();
        var socket = shipped.IsSocket;
        Title = strings[socket ? "Abilities_DialogSocketTitle" : "Abilities_DialogShippedTitle"];
        PrimaryButtonText = strings["Abilities_DialogSave"];
        CloseButtonText = strings["Abilities_DialogCancel"];
        // The reset button shows only when there IS an override to reset.
        bool hasOverride = socket
            ? shipped.Node.SocketOverride is { } socketOverride
                && (socketOverride.MenuName != null || socketOverride.IconSourcePath != null)
            : shipped.Node.Override != null;
        if (hasOverride)
        {
            SecondaryButtonText = strings["Abilities_DialogResetToShipped"];
            SecondaryButtonClick += OnResetToShippedClicked;
        }
        NameBox.Header = strings["Abilities_DialogNameLabel"];
        IconButton.Content = strings["Abilities_DialogChooseIcon"];
        IconClearButton.Content = strings["Abilities_DialogClearIcon"];
        if (socket)
        {
            ShippedNote.Text = strings["Abilities_DialogSocketNote"];
            SocketOpenButton.Content = strings["Abilities_DialogSocketOpenTransform"];
            SocketOpenButton.Visibility = Visibility.Visible;
        }
        else ShippedNote.Text = strings.Format("Abilities_DialogShippedNoteFormat",
            _abilities.ProvenanceFor(shipped.Node.Item));
        ShippedNote.Visibility = Visibility.Visible;
        KindPicker.Visibility = Visibility.Collapsed;
        TargetsSection.Visibility = Visibility.Collapsed;
        BlendshapeSection.Visibility = Visibility.Collapsed;
        DefaultOnSwitch.Visibility = Visibility.Collapsed;
        SavedSwitch.Visibility = Visibility.Collapsed;
        NameBox.Text = shipped.Name;
        // An owned socket's own icon wins; otherwise the socket or entry override's icon is
        // staged. Null means "show the shipped icon", while an empty string means a staged
        // removal.
        _pendingOverrideIcon = shipped.Node.OwnedSocket is { } ownedSocket ? ownedSocket.IconSourcePath
            : socket ? shipped.Node.SocketOverride?.IconSourcePath : shipped.Node.Override?.IconSourcePath;
        UpdateShippedIconRow();
        // Switches and parameter-driven entries can be converted into a
        // control; buttons and puppets cannot.
        if (!socket && !shipped.IsMenu && shipped.Node.Item.Type is not ("button" or "twoAxisPuppet" or "fourAxisPuppet"))
        {
            ConvertCaption.Text = strings["Abilities_DialogConvertCaption"];
            ConvertButton.Content = strings["Abilities_DialogConvertButton"];
            ConvertSection.Visibility = Visibility.Visible;
        }
        PrimaryButtonClick += OnShippedSaveClicked;
    }

    /// <summary>Closes the dialog, asking the caller to convert the shipped
    /// entry into a control.</summary>
    private void OnConvertClicked(object sender, RoutedEventArgs e)
    { ConvertRequested = true; Hide(); }

    /// <summary>True when the user asked to open the shipped socket's
    /// transform editor.</summary>
    public bool OpenSocketRequested { get; private set; }

    private void OnOpenSocketClicked(object sender, RoutedEventArgs e)
    { OpenSocketRequested = true; Hide(); }

    private bool IsConvertSource(string menuPath)
        => _convertFrom?.Node?.Item is { } item && string.Equals(item.Path, menuPath, StringComparison.Ordinal);

    /// <summary>The dialog buttons use the studio dialog button styles.</summary>
    private void ApplyButtonRounding()
    {
        PrimaryButtonStyle = (Style)Resources["StudioDialogAccentButton"];
        SecondaryButtonStyle = (Style)Resources["StudioDialogButton"];
        CloseButtonStyle = (Style)Resources["StudioDialogButton"];
    }

    private async void OnDialogLoaded(object sender, RoutedEventArgs e)
    {
        await RefreshBlendshapeInventoryAsync();
        await RefreshPieceInventoryAsync();
        // When converting, every piece covered by the source entry's switch starts as an explicit
        // pick, so the new control takes over the pieces that switch drove. Add returns false for
        // keys already present, so the rebuild runs only when something new was added.
        if (_convertFrom?.Node?.Item is { } sourceItem && _pieceGroups != null)
        {
            bool changed = false;
            foreach (AbilityPieceGroup group in _pieceGroups)
            {
                foreach (AbilityPieceChoice piece in group.Pieces)
                {
                    if (string.Equals(piece.CoveredByMenuPath, sourceItem.Path, StringComparison.Ordinal))
                        changed |= _explicitTargetKeys.Add("piece|" + piece.Path);
                }
            }
            if (changed) RebuildTargetList();
        }
        // The panel is measured once both inventories have loaded, and its size is kept as a
        // minimum so the dialog does not shrink or jump as sections collapse later (for example on
        // a kind change).
        ContentPanel.UpdateLayout();
        ContentPanel.MinHeight = Math.Max(ContentPanel.MinHeight, ContentPanel.ActualHeight);
        ContentPanel.MinWidth = Math.Max(ContentPanel.MinWidth, ContentPanel.ActualWidth);
    }

    private ToggleKind SelectedKind => KindSliderRadio.IsChecked == true ? ToggleKind.Slider
        : KindMenuRadio.IsChecked == true ? ToggleKind.Menu : ToggleKind.Toggle;

    private void OnKindChanged(object sender, SelectionChangedEventArgs e)
    {
        // The radios set IsChecked during InitializeComponent, before the named sections are
        // assigned, so this handler can fire while they are still null.
        if (!IsLoadedSafe()) return; // radio SelectionChanged fires mid-InitializeComponent
        ApplyKindToLayout();
    }

    /// <summary>
    /// The section fields are null only until InitializeComponent has assigned them, so this reads
    /// as "the XAML tree exists".
    /// </summary>
    private bool IsLoadedSafe() => TargetsSection != null && BlendshapeSection != null;

    /// Shows the sections each kind uses: targets and default-on for
    /// toggles, blendshapes for all but menus, saved for all but menus; the
    /// blendshape texts use slider wording for sliders.
    private void ApplyKindToLayout()
    {
        ToggleKind kind = SelectedKind;
        TargetsSection.Visibility = kind == ToggleKind.Toggle ? Visibility.Visible : Visibility.Collapsed;
        BlendshapeSection.Visibility = kind == ToggleKind.Menu ? Visibility.Collapsed : Visibility.Visible;
        DefaultOnSwitch.Visibility = kind == ToggleKind.Toggle ? Visibility.Visible : Visibility.Collapsed;
        SavedSwitch.Visibility = kind != ToggleKind.Menu ? Visibility.Visible : Visibility.Collapsed;
        BlendshapeHeader.Text = _strings[kind == ToggleKind.Slider
            ? "Abilities_DialogSliderBlendshapeLabel" : "Abilities_DialogBlendshapeLabel"];
        BlendshapeValueHint.Text = _strings[kind == ToggleKind.Slider
            ? "Abilities_DialogSliderBlendshapeValueHint" : "Abilities_DialogBlendshapeValueHint"];
    }

    /// The outfit-targets checklist's row key: "outfit|<guid>" / "piece|<path>".
    private static string TargetKey(object? tag) => tag switch
    {
        Guid guid => "outfit|" + guid.ToString("N"),
        AbilityPieceChoice piece => "piece|" + piece.Path,
        _ => string.Empty,
    };

    /// The checklist keys the stored toggle targets.
    private HashSet<string> StoredTargetKeys()
    {
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (Guid guid in _toggle.TargetAssetIds) keys.Add(TargetKey(guid));
        foreach (AbilityPieceTarget piece in _toggle.PieceTargets) keys.Add("piece|" + piece.Path);
        return keys;
    }

    /// Rebuilds the targets checklist: each applied outfit followed by its
    /// pieces, then the pieces outside any outfit under a heading. Stored
    /// piece targets the inventory no longer lists still show, so nothing
    /// saved vanishes. The explicit picks are re-selected afterwards.
    private void RebuildTargetList()
    {
        // The sync bracket keeps the programmatic SelectedItems writes
        // below out of the SelectionChanged hook.
        _syncingTargetSelection = true;
        try
        {
            TargetList.Items.Clear();
            _pieceRows.Clear();
            // Every piece the inventory lists — stored targets on these
            // paths are not added a second time.
            var listedPaths = new HashSet<string>(StringComparer.Ordinal);
            foreach (AbilityPieceGroup group in _pieceGroups ?? Array.Empty<AbilityPieceGroup>())
                foreach (AbilityPieceChoice piece in group.Pieces) listedPaths.Add(piece.Path);
            foreach ((Guid assetId, string name) in _abilities.AppliedOutfitChoices)
            {
                TargetList.Items.Add(new ListViewItem { Content = name, Tag = assetId });
                foreach ((AbilityPieceChoice piece, int depth) in PieceForest(
                    (_pieceGroups?.FirstOrDefault(g => g.OutfitAssetId == assetId)?.Pieces
                        ?? Array.Empty<AbilityPieceChoice>())
                    .Concat(_toggle.PieceTargets.Where(p => p.OutfitAssetId == assetId
                        && !listedPaths.Contains(p.Path))
                        .Select(p => new AbilityPieceChoice(
                            p.OutfitAssetId, p.Path, p.DisplayName, null, null, false)))))
                {
                    TargetList.Items.Add(PieceItem(piece, depth));
                }
            }
            // The pieces outside any outfit, under their own heading.
            IReadOnlyList<AbilityPieceChoice> basePieces = _pieceGroups?.FirstOrDefault(static g => g.OutfitAssetId is null)?.Pieces
                ?? Array.Empty<AbilityPieceChoice>();
            var all = basePieces.Concat(_toggle.PieceTargets.Where(p => p.OutfitAssetId is null
                    && !listedPaths.Contains(p.Path))
                .Select(p => new AbilityPieceChoice(p.OutfitAssetId, p.Path, p.DisplayName, null, null, false))).ToList();
            if (all.Count > 0)
            {
                var heading = new ListViewItem { Content = new TextBlock { Text = _strings["Abilities_DialogBasePartsHeader"], Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] } };
                DisabledReason.SetText(heading, _strings["DisabledReason_AbilityEditorPartsHeading"]);
                TargetList.Items.Add(heading);
                foreach ((AbilityPieceChoice piece, int depth) in PieceForest(all))
                    TargetList.Items.Add(PieceItem(piece, depth));
            }
            // Seed the selection from the explicit target set.
            foreach (ListViewItem item in TargetList.Items.OfType<ListViewItem>())
            {
                // Disabled rows are never seeded as selected; ApplyImplicitTargetSelection selects
                // covered rows afterwards.
                if (item.IsEnabled && _explicitTargetKeys.Contains(TargetKey(item.Tag)))
                    TargetList.SelectedItems.Add(item);
            }
            bool empty = TargetList.Items.Count == 0;
            TargetList.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
            TargetsEmptyText.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
            // The gate text shows until the pieces inventory has loaded, even when outfit rows
            // already exist.
            PieceGateText.Visibility = _pieceGroups == null
                ? Visibility.Visible : Visibility.Collapsed;
        }
        finally { _syncingTargetSelection = false; }
        ApplyImplicitTargetSelection();
        UpdateClippingHint();
    }

    /// <summary>Depth-first forest over one outfit's/group's pieces: each
    /// parent directly followed by its children (a piece's parent is the
    /// deepest listed piece whose path contains it); top-level pieces keep
    /// source order. The checklist's Margin indent makes the chain
    /// visible.</summary>
    private static List<(AbilityPieceChoice Piece, int Depth)> PieceForest(IEnumerable<AbilityPieceChoice> pieces)
    {
        var all = pieces.ToList();
        var childrenByParent = new Dictionary<string, List<AbilityPieceChoice>>(StringComparer.Ordinal);
        var roots = new List<AbilityPieceChoice>(); // pieces with no listed parent
        foreach (AbilityPieceChoice piece in all)
        {
            AbilityPieceChoice? parent = null;
            foreach (AbilityPieceChoice candidate in all)
            {
                // The longest matching path is the deepest ancestor. Example: for "Body/Coat/Belt"
                // with both "Body" and "Body/Coat" listed, the parent is "Body/Coat" and the depth
                // is 2.
                if (IsUnder(candidate.Path, piece.Path) && (parent == null || candidate.Path.Length > parent.Path.Length))
                    parent = candidate;
            }
            if (parent == null) roots.Add(piece);
            else if (childrenByParent.TryGetValue(parent.Path, out List<AbilityPieceChoice>? children))
                children.Add(piece);
            else childrenByParent[parent.Path] = new() { piece };
        }
        var ordered = new List<(AbilityPieceChoice Piece, int Depth)>(all.Count);
        Walk(roots, 0);
        return ordered;
        void Walk(List<AbilityPieceChoice> level, int depth)
        {
            foreach (AbilityPieceChoice piece in level)
            {
                ordered.Add((piece, depth));
                if (childrenByParent.TryGetValue(piece.Path, out List<AbilityPieceChoice>? kids)) Walk(kids, depth + 1);
            }
        }
    }

    private static bool IsUnder(string parentPath, string childPath)
        => childPath.Length > parentPath.Length && childPath[parentPath.Length] == '/'
            && childPath.StartsWith(parentPath, StringComparison.Ordinal);

    /// <summary>Implicit target selection: a piece under a selected outfit,
    /// or under an explicitly picked parent piece, shows as selected with a
    /// note naming what covers it; the other piece rows follow the explicit
    /// picks.</summary>
    private void ApplyImplicitTargetSelection()
    {
        // The covering outfits are read from the live selection, which already holds the user's
        // outfit changes, while piece coverage reads the explicit set.
        var selectedOutfits = new HashSet<Guid>(TargetList.SelectedItems.OfType<ListViewItem>()
            .Select(i => i.Tag).OfType<Guid>());
        _syncingTargetSelection = true;
        try
        {
            foreach (PieceRow row in _pieceRows)
            {
                string? cover = CoveringOutfitName(row.Piece, selectedOutfits);
                if (cover != null)
                {
                    // A covered row is added to the selection but its explicit key is left alone,
                    // so it goes back to its own pick once the cover is removed.
                    if (!TargetList.SelectedItems.Contains(row.Item)) TargetList.SelectedItems.Add(row.Item);
                    DisabledReason.SetText(row.Item, ReasonText.Of(AbilityEditorWhyNot.Piece(cover, row.BlockKey, row.CoveredBy), _strings));
                    row.ImplicitNote.Text = _strings.Format("Abilities_DialogPieceIncludedWithFormat", cover);
                    row.ImplicitNote.Visibility = Visibility.Visible;
                }
                else
                {
                    row.ImplicitNote.Visibility = Visibility.Collapsed;
                    DisabledReason.SetText(row.Item, ReasonText.Of(AbilityEditorWhyNot.Piece(null, row.BlockKey, row.CoveredBy), _strings));
                    // A blocked row is never counted as an explicit pick, even when its key is in
                    // the set, so it is deselected when uncovered.
                    bool explicitPick = !row.Blocked && _explicitTargetKeys.Contains("piece|" + row.Piece.Path);
                    if (explicitPick && !TargetList.SelectedItems.Contains(row.Item)) TargetList.SelectedItems.Add(row.Item);
                    else if (!explicitPick && TargetList.SelectedItems.Contains(row.Item)) TargetList.SelectedItems.Remove(row.Item);
                }
            }
        }
        finally { _syncingTargetSelection = false; }
    }

    /// The name of what implicitly covers a piece: its selected outfit, else
    /// the deepest explicitly picked piece above it; null when nothing does.
    private string? CoveringOutfitName(AbilityPieceChoice piece, HashSet<Guid> selectedOutfits)
    {
        // An outfit cover takes precedence over a parent-piece cover.
        if (piece.OutfitAssetId is Guid outfitId && selectedOutfits.Contains(outfitId))
        {
            foreach ((Guid assetId, string name) in _abilities.AppliedOutfitChoices)
            {
                if (assetId == outfitId) return name;
            }
        }
        AbilityPieceChoice? parent = null;
        foreach (PieceRow row in _pieceRows)
        {
            if (IsUnder(row.Piece.Path, piece.Path) && _explicitTargetKeys.Contains("piece|" + row.Piece.Path)
                && (parent == null || row.Piece.Path.Length > parent.Path.Length))
                parent = row.Piece;
        }
        return parent?.DisplayName;
    }

    private ListViewItem PieceItem(AbilityPieceChoice piece, int depth)
    {
        var content = new StackPanel();
        content.Children.Add(new TextBlock { Text = piece.DisplayName });
        string? blockKey = null;
        string? coveredBy = null;
        string? coverPath = piece.CoveredByMenuPath;
        if (!string.IsNullOrEmpty(coverPath))
        {
            // The convert source's switch is treated as hidden and skips the switch check, because
            // saving the conversion hides that entry.
            bool hidden = _abilities.IsShippedHidden(coverPath) || IsConvertSource(coverPath);
            (PieceCoverage? cover, PieceSwitchBlock? block) = IsConvertSource(coverPath) ? (null, null) : _abilities.PieceSwitchFor(piece.Path, EditorDraft());
            var (blocked, blockCause) = PieceSwitchCopy.EditorBlock(block);
            string? adoptableParam = cover != null ? cover.AdoptableParameter : piece.AdoptableParameter;
            bool adoptableByPath = cover?.AdoptableByMenuPath ?? piece.AdoptableByMenuPath;
            if (!string.IsNullOrEmpty(adoptableParam))
            {
                // A piece covered by a switch with an adoptable parameter may be shared: blocked
                // shows the reason, otherwise it names any other toggle already driving that
                // parameter. _toggle.Id is passed so this toggle is not reported as its own
                // sharer.
                string adoptableMaterializeParamName = adoptableParam;
                if (blocked)
                {
                    blockKey = blockCause;
                    coveredBy = coverPath;
                    content.Children.Add(new TextBlock { Text = _strings.Format(blockCause!, coverPath), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush"), TextWrapping = TextWrapping.Wrap });
                }
                else
                {
                    string? drivenBy = _abilities.DrivenByToggleName(adoptableMaterializeParamName, _toggle.Id);
                    if (!string.IsNullOrEmpty(drivenBy))
                        content.Children.Add(new TextBlock { Text = _strings.Format("Abilities_DialogPieceSharedSwitchFormat", drivenBy), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], TextWrapping = TextWrapping.Wrap });
                }
            }
            else if (adoptableByPath)     // path shape: the switch's menu path identifies the driver
            {
                if (!blocked)
                {
                    string? drivenBy = _abilities.DrivenByToggleNameForSwitchPath(coverPath, _toggle.Id);
                    if (!string.IsNullOrEmpty(drivenBy))
                        content.Children.Add(new TextBlock { Text = _strings.Format("Abilities_DialogPieceSharedSwitchFormat", drivenBy), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], TextWrapping = TextWrapping.Wrap });
                }
                else
                {
                    blockKey = blockCause;
                    coveredBy = coverPath;
                    content.Children.Add(new TextBlock { Text = _strings.Format(blockCause!, coverPath), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush"), TextWrapping = TextWrapping.Wrap });
                }
            }
            else content.Children.Add(new TextBlock { Text = _strings.Format(hidden ? "Abilities_DialogPieceCoveredHiddenFormat" : "Abilities_DialogPieceCoveredFormat", coverPath), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush"), TextWrapping = TextWrapping.Wrap });
        }
        else if (_abilities.PickedInToggleName(piece.Path, _toggle.Id) is { Length: > 0 } pickedBy)
            content.Children.Add(new TextBlock { Text = _strings.Format("Abilities_DialogPieceSharedPieceFormat", pickedBy), Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"], TextWrapping = TextWrapping.Wrap });
        var implicitNote = new TextBlock
        {
            Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
            TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed,
        };
        content.Children.Add(implicitNote);
        var item = new ListViewItem
        {
            Content = content,
            Tag = piece,                       // a direct pick of the PIECE
            Margin = new Thickness(16 * (depth + 1), 0, 0, 0),
        };
        DisabledReason.SetText(item, ReasonText.Of(AbilityEditorWhyNot.Piece(null, blockKey, coveredBy), _strings));
        _pieceRows.Add(new PieceRow(item, piece, implicitNote, blockKey, coveredBy));
        return item;
    }

    /// A draft of the edited toggle for the piece switch checks: its id,
    /// default state and explicitly picked pieces.
    private AbilityToggle EditorDraft() => new()
    {
        Id = _toggle.Id, Kind = ToggleKind.Toggle, DefaultOn = DefaultOnSwitch.IsOn,
        PieceTargets = _explicitTargetKeys.Where(k => k.StartsWith("piece|", StringComparison.Ordinal))
            .Select(k => new AbilityPieceTarget { Path = k["piece|".Length..] }).ToList(),
    };

    /// Re-reads the pieces inventory and rebuilds the checklist.
    private async Task RefreshPieceInventoryAsync()
    {
        _pieceGroups = await _abilities.GetPieceChoicesAsync();
        // The inventory load is awaited; if the app is shutting down meanwhile, the rebuild is
        // skipped so no UI is touched.
        if (UiLifetime.App.Ended("abilityEditorPieces")) return;
        RebuildTargetList();
    }

    private void OnTargetSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The code's own SelectedItems writes and pre-load firings are not
        // user operations.
        if (!IsLoadedSafe() || _syncingTargetSelection) return;
        // Disabled rows are left out because their selection may come from a cover rather than
        // from the user, and key-less heading rows are dropped.
        var explicitKeys = new HashSet<string>(TargetList.SelectedItems.OfType<ListViewItem>()
            .Where(i => i.IsEnabled).Select(i => TargetKey(i.Tag)).Where(k => k.Length > 0), StringComparer.Ordinal);
        // A disabled row showing an implicit-cover note keeps its explicit
        // pick, so it survives the cover going away.
        foreach (PieceRow row in _pieceRows)
        {
            // The disabled rows left out above would otherwise lose their explicit pick here, so a
            // pick hidden under a cover is carried over from the previous set.
            if (!row.Item.IsEnabled && row.ImplicitNote.Visibility == Visibility.Visible
                && _explicitTargetKeys.Contains("piece|" + row.Piece.Path))
                explicitKeys.Add("piece|" + row.Piece.Path);
        }
        _explicitTargetKeys = explicitKeys;
        ApplyImplicitTargetSelection();
        UpdateClippingHint();
    }

    /// Refreshes the pairing suggestion and the clipping hint for the
    /// selected pieces: the suggestion shows while it names blendshapes not
    /// yet picked; the clipping hint shows when pieces are selected and
    /// there is no suggestion.
    private void UpdateClippingHint()
    {
        var selectedPieces = TargetList.SelectedItems.OfType<ListViewItem>()
            .Select(i => i.Tag).OfType<AbilityPieceChoice>().ToList();
        _pairingSuggestion = selectedPieces.Count == 0
            ? Array.Empty<string>()
            : _abilities.PairedBlendshapeSuggestions(selectedPieces);
        // The offer hides once every suggested name is picked; the clipping hint shows only when
        // no suggestion exists at all, so an offer that is fully applied shows neither one.
        bool allCovered = _pairingSuggestion.Count > 0
            && _pairingSuggestion.All(n => _selectedBlendshapes.Contains(n, StringComparer.Ordinal));
        bool offerCovered = _pairingSuggestion.Count > 0 && !allCovered;
        PairingSuggestionPanel.Visibility = offerCovered ? Visibility.Visible : Visibility.Collapsed;
        if (offerCovered) PairingSuggestionText.Text = _strings.Format(
            "Abilities_DialogPairingSuggestionFormat", string.Join(", ", _pairingSuggestion));
        ClippingHintText.Visibility = selectedPieces.Count > 0 && _pairingSuggestion.Count == 0
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnApplyPairingClicked(object sender, RoutedEventArgs e)
    {
        if (_pairingSuggestion.Count == 0) return;
        // The suggestion replaces the picked blendshapes wholesale.
        _selectedBlendshapes = _pairingSuggestion.ToList();
        UpdateBlendshapeButton();
        UpdateClippingHint();
    }

    /// Wires the searchable checklist flyout once. A row click toggles its
    /// blendshape without closing the flyout; the search starts empty on
    /// every open.
    private void BuildBlendshapeFlyout()
    {
        _blendshapeSearch.PlaceholderText = _strings["Abilities_DialogBlendshapeSearchPlaceholder"];
        _blendshapeSearch.TextChanged += (_, _) => ApplyBlendshapeFilter();
        _blendshapeList.ItemClick += (_, args) =>
        {
            // The clicked item may be the ListViewItem or its content Grid, depending on what
            // ItemClick reports; both carry the name in Tag, while headings carry none and are
            // ignored.
            string? name = args.ClickedItem is ListViewItem listItem ? listItem.Tag as string
                : (args.ClickedItem as FrameworkElement)?.Tag as string;
            if (name != null)
            {
                // Remove returning false means the name was not picked, so the click adds it at
                // the end of the pick order.
                if (!_selectedBlendshapes.Remove(name)) _selectedBlendshapes.Add(name);
                RefreshBlendshapeRowChecks();
                UpdateBlendshapeButton();
                UpdateClippingHint();
            }
        };
        var flyoutContent = new StackPanel { Spacing = 8 };
        flyoutContent.Children.Add(_blendshapeSearch);
        flyoutContent.Children.Add(_blendshapeList);
        _blendshapeFlyout.Content = flyoutContent;
        _blendshapeFlyout.Opened += (_, _) =>
        {
            _blendshapeSearch.Text = string.Empty;
            ApplyBlendshapeFilter();
        };
        BlendshapePickButton.Flyout = _blendshapeFlyout;
    }

    private async Task RefreshBlendshapeInventoryAsync()
    {
        IReadOnlyList<BridgeRendererBlendshapes> listed = await _abilities.GetBlendshapeRenderersAsync();
        if (UiLifetime.App.Ended("abilityEditorBlendshapes")) return;

        bool enable = listed.Count > 0;
        DisabledReason.SetText(BlendshapePickButton, ReasonText.Of(AbilityEditorWhyNot.BlendshapePicker(listed.Count), _strings));
        BlendshapeGate.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
        // With no renderers the old items stay as they were; the picker reads as disabled through
        // its reason text.
        if (!enable) return;
        var items = new List<(string?, string?)>();
        foreach (BridgeRendererBlendshapes renderer in listed)
        {
            // Renderer headings appear only when two or more renderers report; empty section
            // labels get no heading.
            if (listed.Count > 1) items.Add((renderer.Renderer, null));
            foreach (BlendshapeNameSection section in BlendshapeSections.Split(renderer.Blendshapes))
            {
                if (section.Label.Length > 0) items.Add((section.Label, null));
                items.AddRange(section.Names.Select(name => ((string?)null, (string?)name)));
            }
        }
        _blendshapeItems = items;
        ApplyBlendshapeFilter();
    }

    /// Rebuilds the visible rows from the unfiltered set, matching the typed
    /// text case-insensitively against names; headings show only while the
    /// filter is empty.
    private void ApplyBlendshapeFilter()
    {
        string filter = _blendshapeSearch.Text.Trim();
        _blendshapeList.Items.Clear();
        foreach ((string? heading, string? name) in _blendshapeItems)
        {
            // While a filter is typed, headings are left out so only matching names show.
            if (heading != null && filter.Length == 0)
            {
                var row = new ListViewItem { Content = new TextBlock { Text = heading, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"] } };
                DisabledReason.SetText(row, _strings["DisabledReason_AbilityEditorBlendshapeHeading"]);
                _blendshapeList.Items.Add(row);
            }
            else if (name != null && (filter.Length == 0 || name.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                _blendshapeList.Items.Add(new ListViewItem { Content = BuildBlendshapeRow(name), Tag = name });
        }
    }

    /// A checklist row: a checkmark glyph, visible while the name is
    /// picked, and the name.
    private Grid BuildBlendshapeRow(string name)
    {
        var row = new Grid { ColumnSpacing = 8, Tag = name };
        row.ColumnDefinitions.Add(new() { Width = new GridLength(16) });
        row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        var check = new FontIcon { Glyph = "\uE73E", FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = _selectedBlendshapes.Contains(name, StringComparer.Ordinal)
                ? Visibility.Visible : Visibility.Collapsed };
        var label = new TextBlock { Text = name };
        Grid.SetColumn(label, 1);
        row.Children.Add(check);
        row.Children.Add(label);
        return row;
    }

    /// Re-syncs every visible row's checkmark with the picks.
    private void RefreshBlendshapeRowChecks()
    {
        foreach (object? item in _blendshapeList.Items)
        {
            // Heading rows hold a TextBlock rather than a Grid, so the pattern skips them.
            if (item is not ListViewItem { Tag: string name, Content: Grid { Children.Count: >= 1 } row }
                || row.Children[0] is not FontIcon check)
                continue;
            check.Visibility = _selectedBlendshapes.Contains(name, StringComparer.Ordinal)
                ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void UpdateBlendshapeButton()
    {
        BlendshapePickButton.Content = _selectedBlendshapes.Count > 0
            ? string.Join(", ", _selectedBlendshapes)
            : _strings["Abilities_DialogChooseBlendshape"];
        BlendshapeClearButton.Visibility = _selectedBlendshapes.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        RebuildBlendshapeValueRows();
    }

    /// Rebuilds one 0–100 slider per picked blendshape, with a readout
    /// beside it; every row captures its own name.
    private void RebuildBlendshapeValueRows()
    {
        BlendshapeValueRows.Children.Clear();
        BlendshapeValuePanel.Visibility = _selectedBlendshapes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (string name in _selectedBlendshapes)
        {
            // Absent values read as 100, the same default the save path uses.
            float value = _blendshapeValues.TryGetValue(name, out float stored) ? stored : 100f;
            var readout = new TextBlock
            {
                Text = FormatBlendshapeValue(value),
                MinWidth = 32, TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 4),
            };
            var slider = new Slider
            {
                Minimum = 0, Maximum = 100, StepFrequency = 1, Value = value,
                Header = name, HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            slider.ValueChanged += (_, args) =>
            {
                // The lambda captures this row's own name, so each slider writes only its own
                // entry; the rows are rebuilt whenever the picks change.
                _blendshapeValues[name] = (float)args.NewValue;
                readout.Text = FormatBlendshapeValue(args.NewValue);
            };
            var rowGrid = new Grid { ColumnSpacing = 8 };
            rowGrid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            rowGrid.Children.Add(slider);
            Grid.SetColumn(readout, 1);
            rowGrid.Children.Add(readout);
            BlendshapeValueRows.Children.Add(rowGrid);
        }
    }

    private void OnClearBlendshapeClicked(object sender, RoutedEventArgs e)
    {
        // Clearing drops only the picks; the stored values remain for a later re-pick.
        _selectedBlendshapes = new List<string>();
        UpdateBlendshapeButton();
        UpdateClippingHint();
    }

    /// Loads the project after the low-disk check, then re-reads both
    /// inventories. Closing the dialog cancels the check.
    private async void OnLoadProjectClicked(object sender, RoutedEventArgs e)
    {
        if (_loadProjectAsync == null) return;
        LoadProjectButton.Visibility = Visibility.Collapsed;
        bool confirmed;
        using (var closed = new CancellationTokenSource())
        {
            // Closing the dialog cancels the pending low-disk confirmation; the handler is
            // detached in the finally so a reused dialog gets no stale cancels.
            void OnClosed(ContentDialog dialog, ContentDialogClosedEventArgs args) => closed.Cancel();
            Closed += OnClosed;
            try
            {
                confirmed = await LoadProjectLowDiskBar.ConfirmAsync(
                    _abilities.SelectedAvatar?.UnityProjectPath, "abilityEditorLoad", closed.Token);
            }
            finally
            {
                Closed -= OnClosed;
                // The button comes back even when the check is declined or cancelled.
                LoadProjectButton.Visibility = Visibility.Visible;
            }
        }
        if (!confirmed) return;
        DisabledReason.SetText(LoadProjectButton, ReasonText.Of(AbilityEditorWhyNot.LoadProject(true), _strings));
        LoadProjectButton.Content = _strings["Abilities_DialogLoadingProject"];
        try
        {
            // A failed load shows its error and skips the re-read; the finally still puts the
            // button's label and reason back.
            await _loadProjectAsync();
        }
        catch (Exception ex)
        {
            ErrorText.Text = _abilities.DescribeError(ex);
            ErrorText.Visibility = Visibility.Visible;
            return;
        }
        finally
        {
            DisabledReason.SetText(LoadProjectButton, ReasonText.Of(AbilityEditorWhyNot.LoadProject(false), _strings));
            LoadProjectButton.Content = _strings["Abilities_DialogLoadProject"];
        }
        // Both inventories are re-read after a successful load so the gate and the pieces rows
        // pick up the project.
        await RefreshBlendshapeInventoryAsync();
        await RefreshPieceInventoryAsync();
    }

    /// <summary>Hides this dialog while the texture picker runs, then stages
    /// the picked file as the icon.</summary>
    private async void OnChooseIconClicked(object sender, RoutedEventArgs e)
    {
        var sources = new TexturePickerSources(_abilities.GetProjectTexturesAsync, _abilities.GetProjectThumbnailAsync,
            Array.Empty<string>(), _abilities.TextureLibrary, _abilities.Thumbnails, null);
        // This dialog must be hidden first, because only one ContentDialog can be open at a time;
        // it is shown again afterwards whether or not a file was picked.
        await DialogGate.HideAsync(this); // ceded to the chooser
        TexturePick? pick = await TexturePickerDialog.PickAsync(XamlRoot, _strings, sources, string.Empty);
        string? picked = pick switch
        {
            TexturePick.ProjectAsset project => _abilities.ResolveProjectTexturePath(project.AssetPath),
            TexturePick.FromLibrary library => _abilities.TextureLibrary.FilePath(library.Texture),
            TexturePick.FromDisk disk => disk.Path,
            _ => null,
        };
        if (picked != null)
        {
            if (_shipped != null) { _pendingOverrideIcon = picked; UpdateShippedIconRow(); }
            else { _toggle.IconSourcePath = picked; UpdateIconRow(); }
        }
        await DialogGate.TryShowAsync(this);
    }

    private void OnClearIconClicked(object sender, RoutedEventArgs e)
    {
        // A shipped socket's clear removes its icon on the next Save.
        if (_shipped is { IsOwnedSocket: true })
        { _pendingOverrideIcon = string.Empty; UpdateShippedIconRow(); return; }
        if (_shipped != null)
        {
            // A staged icon clears back to the shipped one; otherwise the
            // clear stages the shipped icon's removal.
            _pendingOverrideIcon = _pendingOverrideIcon is { Length: > 0 } ? null : string.Empty;
            UpdateShippedIconRow();
        }
        else
        { _toggle.IconSourcePath = null; UpdateIconRow(); }
    }

    /// Shipped mode's icon row: the staged icon, a staged removal, or the
    /// shipped icon.
    private void UpdateShippedIconRow()
    {
        BridgeMenuItem shippedItem = _shipped!.Node.Item;
        IconLabel.Text = _pendingOverrideIcon switch
        {
            { Length: > 0 } pickedFile => Path.GetFileName(pickedFile),
            "" => _strings["Abilities_DialogIconRemoved"],
            null when shippedItem.HasIcon => _strings["Abilities_DialogShippedIcon"],
            _ => _strings["Abilities_DialogNoIcon"],
        };
        IconClearButton.Visibility = (_pendingOverrideIcon is { Length: > 0 } || (_pendingOverrideIcon == null && shippedItem.HasIcon))
            ? Visibility.Visible : Visibility.Collapsed;
        // A staged file previews as a file; only the null state previews the shipped icon through
        // its project asset path.
        string? staged = _pendingOverrideIcon is { Length: > 0 } ? _pendingOverrideIcon : null;
        string? preview = _pendingOverrideIcon == null && shippedItem.IconPath is { Length: > 0 } effective ? effective : null;
        RefreshIconBox(staged, preview);
    }

    /// Control mode's icon row.
    private void UpdateIconRow()
    {
        IconLabel.Text = string.IsNullOrEmpty(_toggle.IconSourcePath)
            ? _strings["Abilities_DialogNoIcon"] : Path.GetFileName(_toggle.IconSourcePath);
        IconClearButton.Visibility = string.IsNullOrEmpty(_toggle.IconSourcePath)
            ? Visibility.Collapsed : Visibility.Visible;
        RefreshIconBox(string.IsNullOrEmpty(_toggle.IconSourcePath) ? null : _toggle.IconSourcePath, null);
    }

    /// Shows a file's (or a project asset's) thumbnail in the icon box,
    /// loading it in the background; an unchanged key is left alone.
    private void RefreshIconBox(string? file, string? assetPath)
    {
        // The asset: prefix keeps an asset path from matching a file path with the same text; an
        // empty key means no icon.
        string key = file ?? (assetPath == null ? string.Empty : "asset:" + assetPath);
        // An unchanged key keeps the current image, which avoids a reload and a flicker.
        if (string.Equals(key, _iconBoxKey, StringComparison.Ordinal)) return;
        _iconBoxKey = key;
        IconImage.Source = null;
        if (key.Length > 0)
            LoadIconBoxAsync(key, file, assetPath).FireAndForget("ability icon thumbnail", null);
    }

    private async Task LoadIconBoxAsync(string key, string? file, string? assetPath)
    {
        try
        {
            string? thumbnail = assetPath != null
                ? await _abilities.GetProjectThumbnailAsync(assetPath)
                : file != null && File.Exists(file)
                    ? await _abilities.Thumbnails.GetFileThumbnailAsync(file, 48)
                    : null;
            // A newer choice may have replaced this one meanwhile.
            if (thumbnail != null && string.Equals(key, _iconBoxKey, StringComparison.Ordinal))
                IconImage.Source = new BitmapImage(new Uri(thumbnail));
        }
        catch (Exception ex) when (ex is IOException or UriFormatException)
        {
            // No thumbnail: the icon box stays empty.
        }
    }

    /// Saves a shipped entry: a socket through its own path; any other entry
    /// as a move/icon override, or back to shipped when nothing differs.
    private void OnShippedSaveClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        try
        {
            if (_shipped!.IsSocket)
            {
                _abilities.SaveSocketMenu(_shipped, NameBox.Text, _pendingOverrideIcon);
                return;
            }
            MenuTreeNode node = _shipped.Node;
            BridgeMenuItem item = node.Item;
            string name = NameBox.Text.Trim();
            if (name.Length == 0)
                throw new ToggleException(ToggleError.InvalidName, "a shipped entry needs a name", null);
            // Renaming keeps the entry under the same parent menu and becomes a move; the same
            // path means no move.
            string newPath = MenuPaths.Join(MenuPaths.Parent(node.Path), name);
            string? moveTo = string.Equals(newPath, item.Path, StringComparison.Ordinal) ? null : newPath;
            // Removing an icon the shipped entry doesn't have changes nothing.
            string? icon = _pendingOverrideIcon is { Length: 0 } && !item.HasIcon ? null : _pendingOverrideIcon;
            // With nothing differing, an existing override is removed, and an unedited entry
            // writes nothing.
            if (moveTo == null && icon == null)
            {
                if (node.Override != null) _abilities.RestoreShipped(item.Path);
                return;
            }
            _abilities.SetShippedOverride(new MenuOverride { Path = item.Path, MoveTo = moveTo, IconSourcePath = icon });
        }
        catch (Exception ex) when (ex is ToggleException or CustomizationException)
        {
            ErrorText.Text = _abilities.DescribeError(ex);
            ErrorText.Visibility = Visibility.Visible;
            args.Cancel = true;
        }
    }

    private void OnResetToShippedClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        try
        {
            if (_shipped!.IsSocket)
            {
                _abilities.ResetSocketMenu(_shipped);
                return;
            }
            _abilities.RestoreShipped(_shipped.Node.Item.Path);
        }
        catch (Exception ex) when (ex is ToggleException or CustomizationException)
        {
            ErrorText.Text = _abilities.DescribeError(ex);
            ErrorText.Visibility = Visibility.Visible;
            args.Cancel = true;
        }
    }

    /// Writes the form into the toggle and saves it: as a conversion (the
    /// source entry is hidden, and restored if the add fails), as a
    /// materialized menu, as a new toggle, or as an update.
    private async void OnSaveClicked(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral keeps the dialog open until this async handler finishes, so setting
        // args.Cancel after an await still keeps the dialog showing; it is completed in the
        // finally on every path, including a throw.
        ContentDialogButtonClickDeferral deferral = args.GetDeferral();
        try
        {
            ToggleKind kind = SelectedKind;
            _toggle.Kind = kind;
            _toggle.Name = NameBox.Text.Trim();
            // DefaultOn is saved only for toggles, and Saved for every kind but menus, matching
            // which switches ApplyKindToLayout shows.
            _toggle.DefaultOn = kind == ToggleKind.Toggle && DefaultOnSwitch.IsOn;
            _toggle.Saved = kind != ToggleKind.Menu && SavedSwitch.IsOn;
            // Only toggles keep targets; a slider or menu saves empty target lists, even when rows
            // were picked before the kind changed.
            _toggle.TargetAssetIds = kind != ToggleKind.Toggle
                ? new List<Guid>()
                : TargetList.SelectedItems.OfType<ListViewItem>().Select(i => i.Tag).OfType<Guid>().ToList();
            // Piece targets come from the explicit picks, not from SelectedItems, so pieces shown
            // as selected only because an outfit or a parent piece covers them are not saved;
            // blocked rows are dropped as well.
            _toggle.PieceTargets = kind != ToggleKind.Toggle
                ? new List<AbilityPieceTarget>()
                : _pieceRows.Where(r => !r.Blocked && _explicitTargetKeys.Contains("piece|" + r.Piece.Path))
                    .Select(r => new AbilityPieceTarget { OutfitAssetId = r.Piece.OutfitAssetId, Path = r.Piece.Path, DisplayName = r.Piece.DisplayName })
                    .ToList();
            _toggle.Blendshapes = kind != ToggleKind.Menu
                ? _selectedBlendshapes.Select(name => new AbilityBlendshape
                {
                    Name = name,
                    Value = _blendshapeValues.TryGetValue(name, out float value) ? value : 100f,
                }).ToList()
                : new List<AbilityBlendshape>();
            // A conversion hides the shipped source entry before the add, so the source and the
            // new control never show together; if the add throws, the catch puts back the earlier
            // override (or the shipped state when there was none) and rethrows, so the
            // ToggleException handler below keeps the dialog open.
            if (_convertFrom?.Node?.Item is { } sourceItem)
            {
                MenuOverride? previous = _convertFrom.Node.Override;
                _abilities.SetShippedOverride(new MenuOverride { Path = sourceItem.Path, Hide = true });
                try
                {
                    _abilities.AddToggle(_toggle);
                    return;
                }
                catch
                {
                    // Without an earlier override, restoring the shipped entry removes the Hide
                    // override just written; otherwise the previous override is written back as it
                    // was.
                    if (previous == null) _abilities.RestoreShipped(sourceItem.Path);
                    else _abilities.SetShippedOverride(previous);
                    throw;
                }
            }
            if (_materialize != null)
            {
                // A materialized menu saves only the name and icon from this form; kind, targets,
                // blendshapes and the switches are not copied onto it.
                AbilityToggle materialized = _abilities.MaterializeMenu(_materialize);
                materialized.Name = _toggle.Name;
                materialized.IconSourcePath = _toggle.IconSourcePath;
                _abilities.UpdateToggle(materialized);
                return;
            }
            if (_isNew) _abilities.AddToggle(_toggle);
            else _abilities.UpdateToggle(_toggle);
        }
        catch (Exception ex) when (ex is ToggleException or CustomizationException)
        {
            ErrorText.Text = _abilities.DescribeError(ex);
            ErrorText.Visibility = Visibility.Visible;
            args.Cancel = true;
        }
        finally
        {
            deferral.Complete();
        }
    }

    /// A blendshape value as the readout shows it: a whole number.
    internal static string FormatBlendshapeValue(double value)
        => ((int)Math.Round(value)).ToString(CultureInfo.CurrentCulture);
}
