/*
 * Drives the Customize panel for one open project: it reads the project's materials, physics
 * chains, pieces and blendshapes from the customization service, builds the row view models
 * grouped by outfit, renderer or category, and applies each tab's search text to them. Rows call
 * back into the edit handlers, which write curation entries, set a per-domain dirty flag and raise
 * Edited. Commit starts background syncs for the material, piece and physics flags;
 * CommitBlendshapes handles blendshapes on its own. Each load carries a generation number and
 * throws its results away once a later open or Detach has bumped it. Opening a different project
 * commits the previous project's pending edits first.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>One material offered for replacement, with whether it is locked and whether it is
/// the current one.</summary>
internal sealed record MaterialReplaceChoice(string Path, string Name, string TexturePath, bool Locked, bool Current);

/// <summary>One section of the material picker's flyout: a header over its materials.</summary>
internal sealed record MaterialReplaceGroup(string Header, IReadOnlyList<MaterialReplaceChoice> Choices);

/// <summary>One preset line of a chain's preset picker; shows its label.</summary>
public sealed record ChainPresetOption(string PresetId, string Label)
{
    /// <summary>
    /// Returning the label lets any control that shows an item through ToString display the
    /// localized preset name instead of the record's generated member listing.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>The Studio's Customize panel: the open project's materials (Style), equipped pieces,
/// physics chains and blendshapes, each row's edits pushed through
/// <see cref="ICustomizationService"/> — previewed live while dragging and synced into the scene
/// on commit.</summary>
public sealed partial class CustomizePanelViewModel : BoundObject
{
    /// <summary>
    /// The size sent with every thumbnail request this panel makes, for project textures, picked
    /// files and vendor material previews alike.
    /// </summary>
    private const int ThumbnailSize = 128;

    private readonly ICustomizationService _customization;
    private readonly IToggleService _toggles;
    private readonly IAvatarProjectRepository _projects;
    private readonly IUnityBridgeClient _bridge;
    /// <summary>
    /// The open project. It is null before the first open and after Detach, and every edit handler
    /// returns without writing while it is null, so rows left over from a closed project change
    /// nothing.
    /// </summary>
    private Guid? _projectId;
    /// <summary>
    /// Bumped by every OpenAsync and Detach. A load remembers the value it started with and drops
    /// its rows, status and loading flag once the two differ. Example: open A (generation 1), then
    /// open B (generation 2) before A's reads return; A then sees 1 ≠ 2 and leaves B's rows alone.
    /// </summary>
    private int _loadGeneration;
    /// <summary>
    /// Set by edits that wrote stored entries and cleared at the moment Commit or CommitBlendshapes
    /// starts the matching sync, so each batch of edits triggers one sync per domain.
    /// </summary>
    private bool _materialsDirty;
    private bool _builtInsDirty;
    private bool _physBonesDirty;
    private bool _blendshapesDirty;

    /// <summary>
    /// Only stores its services; no project is loaded until OpenAsync runs.
    /// </summary>
    public CustomizePanelViewModel(
        ICustomizationService customization,
        IToggleService toggles,
        IAvatarProjectRepository projects,
        IUnityBridgeClient bridge,
        ILocalizedStrings strings,
        TextureLibraryService library,
        TextureThumbnailService thumbnails)
    {
        _customization = customization;
        _toggles = toggles;
        _projects = projects;
        _bridge = bridge;
        Strings = strings;
        Library = library;
        Thumbnails = thumbnails;
    }

    /// <summary>
    /// The source of every label and error text below; each lookup builds its key from a fixed
    /// prefix plus a code or name.
    /// </summary>
    internal ILocalizedStrings Strings { get; }

    /// <summary>The texture library a retexture can save into and pick from.</summary>
    public TextureLibraryService? Library { get; }

    public TextureThumbnailService Thumbnails { get; }

    /// <summary>Raised after every pushed edit.</summary>
    public event EventHandler? Edited;

    /// <summary>Raised when an item is attached elsewhere from an Equipped row.</summary>
    public event EventHandler? AttachmentChanged;

    /// <summary>Raised when opening the panel adopted lollipops the scene already carried.</summary>
    public event EventHandler? LollipopsAdopted;

    public BoundCollection<CustomizeMaterialViewModel> Materials { get; } = [];

    public BoundCollection<CustomizeMaterialGroupViewModel> MaterialGroups { get; } = [];

    public BoundCollection<CustomizeMaterialOutfitGroupViewModel> OutfitMaterialGroups { get; } = [];

    public BoundCollection<CustomizePartViewModel> Parts { get; } = [];

    public BoundCollection<CustomizePartGroupViewModel> OutfitPartGroups { get; } = [];

    public BoundCollection<CustomizeChainGroupViewModel> ChainGroups { get; } = [];

    public BoundCollection<CustomizeBlendshapeGroupViewModel> BlendshapeGroups { get; } = [];

    public BoundCollection<CustomizeBlendshapeOutfitGroupViewModel> OutfitBlendshapeGroups { get; } = [];

    /// <summary>The running load of the open project, null before the first open.</summary>
    public Task? LoadTask { get; private set; }

    /// <summary>
    /// Set when a load starts. Only the load whose generation is still current clears it, and
    /// Detach clears it because a stale load never will.
    /// </summary>
    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    /// <summary>
    /// The last failure shown to the operator. Each load and Detach empties it, and any failed
    /// load, edit, sync, import or attach overwrites it.
    /// </summary>
    [ObservableProperty]
    public partial string StatusText { get; set; } = string.Empty;

    /// <summary>Whether removing an outfit relaxes the shapes it had paired on the body.</summary>
    [ObservableProperty]
    public partial bool AutoAdjustShapes { get; set; }

    /// <summary>The material open in the Studio, null when the panel shows its lists.</summary>
    [ObservableProperty]
    public partial MaterialStudioViewModel? Studio { get; set; }

    [ObservableProperty]
    public partial string StyleSearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string EquippedSearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PhysicsSearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string BlendshapeSearchText { get; set; } = string.Empty;

    /// <summary>
    /// Recomputed through OnStudioChanged whenever a Studio is opened or closed.
    /// </summary>
    public Visibility StudioVisibility => Studio is null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>The open project's Unity folder, empty when none is open.</summary>
    public string UnityProjectPath => Project()?.UnityProjectPath ?? string.Empty;

    // ---- labels the rows read ---------------------------------------

    internal string PartHiddenLabel => Strings["Customize_PartHidden"];

    /// <summary>
    /// This label and the two tips below are plain string lookups that piece rows read for their
    /// rest-visibility eye.
    /// </summary>
    internal string PartRestsHiddenLabel => Strings["Customize_PartRestsHidden"];

    internal string PartRestShownTip => Strings["Customize_PartRestShownTip"];

    internal string PartRestHiddenTip => Strings["Customize_PartRestHiddenTip"];

    internal string ShapeSectionGeneralLabel => Strings["Customize_ShapeSectionGeneral"];

    /// <summary>
    /// Built anew on every read. Each chain row appends it after that chain's own presets, so
    /// Custom is always the last line of the picker.
    /// </summary>
    internal ChainPresetOption CustomPresetOption =>
        new(PhysBonePresetCatalog.CustomPresetId, PresetLabel(PhysBonePresetCatalog.CustomPresetId));

    /// <summary>
    /// The key is "Customize_Category" followed by the enum value's name, so every ChainCategory
    /// member needs a matching localized string.
    /// </summary>
    internal string ChainCategoryLabel(ChainCategory category) => Strings["Customize_Category" + category];

    /// <summary>
    /// Formats the chain and joint counts of a bone chain view into the row's detail line, which
    /// the chain search also matches against.
    /// </summary>
    internal string ChainPatternLabel(BoneChainView view) =>
        Strings.Format("Customize_ChainPatternFormat", view.Chains, view.Joints);

    /// <summary>
    /// Each preset id, Custom included, needs a "Customize_Preset_" string of its own.
    /// </summary>
    internal string PresetLabel(string presetId) => Strings["Customize_Preset_" + presetId];

    /// <summary>
    /// All three count labels are just the number in the current culture, with no wording around
    /// it.
    /// </summary>
    internal string ChainCountLabel(int count) => count.ToString(CultureInfo.CurrentCulture);

    internal string MaterialCountLabel(int count) => count.ToString(CultureInfo.CurrentCulture);

    internal string ShapeCountLabel(int count) => count.ToString(CultureInfo.CurrentCulture);

    /// <summary>A reserved shape (driven by the avatar's own systems) or one a toggle drives warns
    /// that an edit may be overwritten.</summary>
    internal string ShapeWarning(BlendshapeView shape) =>
        shape.DrivenByToggle ? Strings["Customize_ShapeWarningDriven"]
        : shape.Reserved ? Strings["Customize_ShapeWarningReserved"]
        : string.Empty;

    /// <summary>
    /// The default in-game toggle name for a piece, made from its name by a localized format.
    /// </summary>
    internal string PieceToggleName(string pieceName) => Strings.Format("Customize_PieceToggleNameFormat", pieceName);

    /// <summary>
    /// Only the leaf of the creator switch's scene path is passed on, together with whether that
    /// switch blocks at folder level. An empty string comes back when ReasonText finds nothing to
    /// say.
    /// </summary>
    internal string PieceToggleWhyNot(bool included, string? drivenBy, ShippedSwitchBlock? creatorSwitch) =>
        ReasonText.Of(EquippedWhyNot.PieceToggle(
            included,
            drivenBy,
            creatorSwitch is null ? null : ScenePathSegments.Leaf(creatorSwitch.Path),
            creatorSwitch?.Block == PieceSwitchBlock.FolderOnly), Strings) ?? string.Empty;

    /// <summary>The user-facing text of a failure: a customization error by its code, anything
    /// else by its message.</summary>
    public string DescribeError(Exception error) => error switch
    {
        CustomizationException customization => Strings["Customize_Error" + customization.Error],
        _ => error.Message,
    };

    // ---- colour and hue helpers ---------------------------------------

    /// <summary>A hue value's position in its band, as 0..100.</summary>
    public static double HueToPercent(MaterialHueView hue, double value) =>
        hue.To == hue.From ? 0 : Math.Clamp((value - hue.From) / (hue.To - hue.From) * 100, 0, 100);

    /// <summary>Reads #RRGGBB or #RRGGBBAA (Unity's order), with or without the leading #; white
    /// when unreadable.</summary>
    public static Windows.UI.Color ParseHex(string? hex)
    {
        // Trims whitespace, then every leading '#' (so "##FF0000" reads too); null turns into an
        // empty string, which falls through to white.
        var s = hex?.Trim().TrimStart('#') ?? string.Empty;
        // Only six or eight digits are accepted, so the three-digit shorthand "#FFF" gives white;
        // TryParse with HexNumber rejects any non-hex character.
        if ((s.Length != 6 && s.Length != 8)
            || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
        {
            return Windows.UI.Color.FromArgb(255, 255, 255, 255);
        }

        // With eight digits, alpha is the lowest byte: "#FF000080" gives v = 0xFF000080, R = 0xFF
        // (v >> 24), G = 0, B = 0, A = 0x80. With six digits, alpha is fixed at 255 and "#336699"
        // gives R = 0x33, G = 0x66, B = 0x99.
        return s.Length == 8
            ? Windows.UI.Color.FromArgb((byte)v, (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8))
            : Windows.UI.Color.FromArgb(255, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    /// <summary>#RRGGBB; opacity is not carried.</summary>
    public static string ToHex(Windows.UI.Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    // ---- open / close ---------------------------------------

    /// <summary>Opens <paramref name="projectId"/>'s customizations; a second open of the same
    /// project reloads it.</summary>
    public Task OpenAsync(Guid projectId)
    {
        // Switching projects commits the previous project's materials, pieces, physics and
        // blendshapes while _projectId still names it, since both commit methods read it.
        // Reopening the same project skips this, so its dirty flags carry into the reload.
        if (_projectId is { } previous && previous != projectId)
        {
            Commit();
            CommitBlendshapes();
        }

        _projectId = projectId;
        // The pre-increment makes the new load's generation the current one, which marks any load
        // still in flight as stale.
        LoadTask = LoadAsync(projectId, ++_loadGeneration);
        return LoadTask;
    }

    /// <summary>Leaves the open project: closes the Studio and drops its rows. Pending edits are
    /// committed by the panel's close before this.</summary>
    public void Detach()
    {
        // Closing the Studio commits pending edits, which needs _projectId, so it must run before
        // the id is cleared.
        CloseStudio();
        _projectId = null;
        // Bumping the generation makes an in-flight load discard its results instead of refilling
        // rows after the panel has let go of the project.
        _loadGeneration++;
        ClearRows();
        StatusText = string.Empty;
        // Cleared here because the stale load's finally block no longer matches the generation and
        // will leave the flag alone.
        IsLoading = false;
    }

    /// <summary>Reloads the panel after a history restore changed a customize domain.</summary>
    public Task OnProjectRestoredAsync(Guid projectId, IEnumerable<RecipeDomain> changed)
    {
        // A restore of another project, or one that changed no domain CustomizeReload cares about,
        // leaves the panel as it is.
        if (_projectId != projectId || !CustomizeReload.AfterRestore(changed))
        {
            return Task.CompletedTask;
        }

        // The restore already replaced the stored entries, so the flags are cleared first;
        // otherwise the Commit inside CloseStudio would start syncs for edits the restore has
        // undone.
        _materialsDirty = _builtInsDirty = _physBonesDirty = _blendshapesDirty = false;
        CloseStudio();
        return OpenAsync(projectId);
    }

    /// <summary>
    /// Empties the flat Materials and Parts lists together with every grouped collection, so
    /// nothing from a previous load is left before the rows are rebuilt.
    /// </summary>
    private void ClearRows()
    {
        Materials.Clear();
        MaterialGroups.Clear();
        OutfitMaterialGroups.Clear();
        Parts.Clear();
        OutfitPartGroups.Clear();
        ChainGroups.Clear();
        BlendshapeGroups.Clear();
        OutfitBlendshapeGroups.Clear();
    }

    /// <summary>
    /// The five reads run one after another. The generation is checked only after all of them,
    /// before any row is touched, so a superseded load changes nothing on screen.
    /// </summary>
    private async Task LoadAsync(Guid projectId, int generation)
    {
        IsLoading = true;
        StatusText = string.Empty;
        try
        {
            var slots = await _customization.GetMaterialsAsync(projectId);
            var chains = await _customization.GetBoneChainsAsync(projectId);
            var parts = await _customization.GetAvatarPartsAsync(projectId);
            var shapes = await _customization.GetBlendshapesAsync(projectId);
            var adopted = await _customization.AdoptLollipopsAsync(projectId);
            if (generation != _loadGeneration)
            {
                return;
            }

            // Rows are rebuilt from scratch, and ApplyQueries runs after all fills so the search
            // texts already typed also apply to the new rows.
            ClearRows();
            FillMaterials(projectId, slots);
            FillParts(parts);
            FillChains(chains);
            FillBlendshapes(shapes);
            ApplyQueries();
            // Attachment pickers hang off OutfitPartGroups, so they can only load after FillParts.
            // That method checks the generation again after its own bridge reads.
            await LoadAttachmentsAsync(projectId, generation);
            // LollipopsAdopted is raised only when the adopt step reports a count above zero.
            if (adopted > 0)
            {
                LollipopsAdopted?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException or OperationCanceledException)
        {
            // Only the current load reports its failure. Exceptions of any other type are not
            // caught here and fault LoadTask.
            if (generation == _loadGeneration)
            {
                StatusText = DescribeError(ex);
            }
        }
        finally
        {
            // Whichever way the load ends, the spinner is left to the newest load.
            if (generation == _loadGeneration)
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Builds one row per slot first, then the renderer groups reuse those rows through the
    /// dictionary. Each slot that MaterialGrouping returns must be one of the slots passed in, or
    /// the lookup throws KeyNotFoundException.
    /// </summary>
    private void FillMaterials(Guid projectId, IReadOnlyList<MaterialSlotView> slots)
    {
        var rows = new Dictionary<MaterialSlotView, CustomizeMaterialViewModel>();
        foreach (var slot in slots)
        {
            // Texture variant candidates are looked up only when the main texture has a non-empty
            // current path; otherwise the row gets an empty list.
            var variants = slot.MainTexture?.CurrentPath is { Length: > 0 } texture
                ? _customization.GetTextureVariantCandidates(projectId, texture)
                : [];
            var row = new CustomizeMaterialViewModel(this, slot, variants);
            rows[slot] = row;
            Materials.Add(row);
        }

        foreach (var group in MaterialGrouping.ByRenderer(slots))
        {
            var view = new CustomizeMaterialGroupViewModel(
                this, group, [.. group.Slots.Select(slot => rows[slot])], defaultExpanded: false);
            // A group with a null or empty outfit name belongs to the avatar itself. The others
            // gather under one outfit section per distinct name (compared with ==, which is
            // ordinal), in the order the names first appear.
            if (group.OutfitName is not { Length: > 0 } outfit)
            {
                MaterialGroups.Add(view);
                continue;
            }

            var section = OutfitMaterialGroups.FirstOrDefault(o => o.Header == outfit);
            if (section is null)
            {
                section = new CustomizeMaterialOutfitGroupViewModel(outfit);
                OutfitMaterialGroups.Add(section);
            }

            section.Groups.Add(view);
        }
    }

    /// <summary>
    /// The project is read once for all rows. Without one, no row offers an in-game toggle and
    /// DrivenBy stays unset.
    /// </summary>
    private void FillParts(IReadOnlyList<AvatarPartView> parts)
    {
        var project = Project();
        foreach (var part in parts)
        {
            var row = new CustomizePartViewModel(this, part)
            {
                InGameToggleOffered = project is not null && PieceToggle.Offered(project, part.Path),
            };
            if (project is not null)
            {
                // The name of the toggle that already drives this piece, or null when none does;
                // PieceToggleSeed refuses a seed while it is set.
                row.DrivenBy = PieceToggle.DrivenBy(project, part.Path)?.Name;
            }

            // Grouped the same way as the materials: pieces without an outfit go straight to
            // Parts, and the rest go to one group per outfit name.
            if (part.OutfitName is not { Length: > 0 } outfit)
            {
                Parts.Add(row);
                continue;
            }

            var group = OutfitPartGroups.FirstOrDefault(g => g.Header == outfit);
            if (group is null)
            {
                group = new CustomizePartGroupViewModel(outfit);
                OutfitPartGroups.Add(group);
            }

            group.Parts.Add(row);
        }
    }

    /// <summary>Gives each worn item's group the pickers of its attachable pieces (own spot, an
    /// anchor or a bone). A failed read leaves the groups without pickers.</summary>
    private async Task LoadAttachmentsAsync(Guid projectId, int generation)
    {
        // There is nothing to attach without outfit groups or without the base instance name the
        // bridge needs as its scene root.
        if (OutfitPartGroups.Count == 0 || Project() is not { BaseInstanceName: { Length: > 0 } root })
        {
            return;
        }

        // Both bridge reads must succeed. A BridgeException returns quietly and leaves the groups
        // without pickers; other exceptions propagate to LoadAsync.
        BridgeBoneList bones;
        IReadOnlyList<BridgeAttachmentInfo> attachables;
        try
        {
            bones = await _bridge.ListBonesAsync(root);
            attachables = await _bridge.ListAttachablesAsync(root, string.Empty);
        }
        catch (BridgeException)
        {
            return;
        }

        // Re-checked after the awaits because a newer open or a Detach may have happened
        // meanwhile; the project is read again for the same reason.
        if (generation != _loadGeneration || Project() is not { } project)
        {
            return;
        }

        // A group takes its owner from the first of its pieces that resolves to one. A group where
        // no piece resolves gets no pickers and keeps its instance name.
        foreach (var group in OutfitPartGroups)
        {
            // The group's worn item is the one that owns its pieces.
            var owner = group.Parts.Select(part => OutfitOwnership.Owner(project, part.Path)).FirstOrDefault(o => o is not null);
            if (owner is null)
            {
                continue;
            }

            var pickers = new List<CustomizeAttachmentViewModel>();
            // Only attachable objects owned by the same worn item as the group get a picker, each
            // labelled with the last segment of its scene path.
            foreach (var info in attachables.Where(a => a.IsAttachable && OutfitOwnership.Owner(project, a.Path) == owner))
            {
                var picker = new CustomizeAttachmentViewModel(info.Path, ScenePathSegments.Leaf(info.Path));
                // Each picker gets its own choice list built from the bones and project,
                // preselected with where the object currently sits.
                picker.Load(AttachChoiceList.Build(Strings, project, bones), AttachChoiceList.CurrentOf(info, project));
                // A pick starts AttachAsync without waiting for it; the picker and the status show
                // the outcome once it finishes.
                picker.AttachRequested += (_, request) =>
                    AttachAsync(projectId, picker, request).FireAndForget("customize attach");
                pickers.Add(picker);
            }

            // The instance name is set only for groups that received an owner, together with their
            // pickers.
            group.InstanceName = owner.InstanceName;
            group.SetAttachments(pickers);
        }
    }

    /// <summary>
    /// On success the picker settles on the new target and AttachmentChanged is raised. On a
    /// customization or bridge failure it returns to the previous target and the status explains
    /// why.
    /// </summary>
    private async Task AttachAsync(Guid projectId, CustomizeAttachmentViewModel picker, CustomizeAttachmentViewModel.AttachRequest request)
    {
        try
        {
            await _customization.AttachToAnchorAsync(projectId, picker.Path, request.Target.AnchorId, request.Target.BonePath);
            picker.Reload(request.Target);
            AttachmentChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            picker.Reload(request.Previous);
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>
    /// One group per chain category, in the order the categories first appear in the list, with the
    /// localized category name as header and collapsed at first.
    /// </summary>
    private void FillChains(IReadOnlyList<BoneChainView> chains)
    {
        foreach (var category in chains.GroupBy(chain => chain.Category))
        {
            ChainGroups.Add(new CustomizeChainGroupViewModel(
                this,
                ChainCategoryLabel(category.Key),
                [.. category.Select(view => new CustomizeChainViewModel(this, view))],
                defaultExpanded: false));
        }
    }

    /// <summary>
    /// Each renderer becomes one blendshape group. Renderers of an outfit collect under one section
    /// per outfit name, and the rest go to BlendshapeGroups.
    /// </summary>
    private void FillBlendshapes(IReadOnlyList<RendererBlendshapesView> renderers)
    {
        foreach (var renderer in renderers)
        {
            var group = new CustomizeBlendshapeGroupViewModel(this, renderer);
            if (renderer.OutfitName is not { Length: > 0 } outfit)
            {
                BlendshapeGroups.Add(group);
                continue;
            }

            var section = OutfitBlendshapeGroups.FirstOrDefault(o => o.Header == outfit);
            if (section is null)
            {
                section = new CustomizeBlendshapeOutfitGroupViewModel(outfit);
                OutfitBlendshapeGroups.Add(section);
            }

            section.Groups.Add(group);
        }
    }

    // ---- search ---------------------------------------

    partial void OnStyleSearchTextChanged(string value) => ApplyQueries();

    /// <summary>
    /// Any search box change reapplies all four tab queries, not only the changed one.
    /// </summary>
    partial void OnEquippedSearchTextChanged(string value) => ApplyQueries();

    partial void OnPhysicsSearchTextChanged(string value) => ApplyQueries();

    partial void OnBlendshapeSearchTextChanged(string value) => ApplyQueries();

    /// <summary>
    /// Returns the trimmed text, or an empty query when CustomizeSearch says the text doesn't
    /// engage a search. An empty query makes every row and group visible. Example: "  hair "
    /// becomes "hair" if it engages.
    /// </summary>
    private static string Query(string text) => CustomizeSearch.Engages(text.Trim()) ? text.Trim() : string.Empty;

    /// <summary>
    /// Each tab's query goes to its top-level rows and groups, which pass it on to their children;
    /// the chain groups forward it to every chain row.
    /// </summary>
    private void ApplyQueries()
    {
        var style = Query(StyleSearchText);
        foreach (var group in MaterialGroups) group.SetQuery(style);
        foreach (var outfit in OutfitMaterialGroups) outfit.SetQuery(style);
        var equipped = Query(EquippedSearchText);
        foreach (var part in Parts) part.SetQuery(equipped);
        foreach (var group in OutfitPartGroups) group.SetQuery(equipped);
        var physics = Query(PhysicsSearchText);
        foreach (var group in ChainGroups) group.SetQuery(physics);
        var shapes = Query(BlendshapeSearchText);
        foreach (var group in BlendshapeGroups) group.SetQuery(shapes);
        foreach (var outfit in OutfitBlendshapeGroups) outfit.SetQuery(shapes);
    }

    // ---- Studio ---------------------------------------

    /// <summary>Opens <paramref name="material"/> in the Studio, replacing any open one.</summary>
    public void OpenStudio(CustomizeMaterialViewModel material, bool advanced)
    {
        // The previous Studio is detached before the new one is built.
        Studio?.Detach();
        // The Studio is told how many slots share this material's source, so it can show how far a
        // linked edit reaches.
        var members = LinkedMemberCount(material);
        var studio = new MaterialStudioViewModel(material, Strings, advanced, members);
        // The description fetcher is attached only while a project is open. It captures the
        // project id and this material's renderer path and slot.
        if (_projectId is { } projectId)
        {
            studio.DescribeFetcher = () => _customization.GetMaterialDescriptionAsync(
                projectId, material.View.RendererPath, material.View.Slot);
        }

        Studio = studio;
        // Loads the current values and thumbnails for the new Studio's texture slots.
        RefreshStudioTexture();
    }

    public void CloseStudio()
    {
        // Closing with no Studio open is a no-op; otherwise pending edits are committed before the
        // Studio is detached.
        if (Studio is null)
        {
            return;
        }

        Commit();
        Studio.Detach();
        Studio = null;
    }

    /// <summary>
    /// Keeps StudioVisibility in step with Studio for the bound view.
    /// </summary>
    partial void OnStudioChanged(MaterialStudioViewModel? value) => OnPropertyChanged(nameof(StudioVisibility));

    /// <summary>Re-reads the open Studio's texture slots and their thumbnails after a texture
    /// changed outside them.</summary>
    public void RefreshStudioTexture()
    {
        if (Studio is null)
        {
            return;
        }

        // Each slot re-reads its current value first, so the thumbnail load that follows in the
        // background uses the new path.
        foreach (var slot in Studio.TextureSlots)
        {
            slot.RefreshCurrent();
            slot.LoadThumbnailAsync(GetProjectThumbnailAsync).FireAndForget("studio texture thumbnail");
        }
    }

    // ---- materials ---------------------------------------

    /// <summary>How many of the avatar's slots share <paramref name="material"/>'s source and edit
    /// together while linked.</summary>
    public int LinkedMemberCount(CustomizeMaterialViewModel material) =>
        material.View.OriginalPath is { Length: > 0 } original
            ? Materials.Count(m => string.Equals(m.View.OriginalPath, original, StringComparison.Ordinal))
            : 1;

    /// <summary>Writes <paramref name="material"/>'s current overrides as its curation entry (the
    /// shared group entry while linked), previews them, and on <paramref name="commit"/> syncs
    /// them into the scene.</summary>
    internal void PushEntry(CustomizeMaterialViewModel material, bool commit)
    {
        // No project means nothing is stored, previewed or synced.
        if (_projectId is not { } projectId)
        {
            return;
        }

        // A linked row writes the one group entry keyed by its original material path. The stored
        // entry's Id and CreatedAt are copied over, so the upsert replaces that entry and keeps
        // its creation time.
        if (material.IsLinked && material.View.OriginalPath is { Length: > 0 } original)
        {
            var existing = _customization.FindMaterialGroupCustomization(projectId, original);
            var entry = new MaterialGroupCustomization { MaterialName = material.View.MaterialName };
            if (existing is not null)
            {
                entry.Id = existing.Id;
                entry.CreatedAt = existing.CreatedAt;
            }

            // Every linked row with the same original path takes the saved id, so a later push
            // from any of them targets the same entry.
            Fill(entry, material);
            var saved = _customization.UpsertMaterialGroupCustomization(projectId, entry);
            foreach (var member in Materials.Where(m => m.IsLinked
                && string.Equals(m.View.OriginalPath, original, StringComparison.Ordinal)))
            {
                member.CustomizationId = saved.Id;
            }
        }
        else
        {
            // An unlinked row writes its own entry, identified by renderer path and slot, and
            // reuses its stored id when it has one.
            var entry = new MaterialCustomization
            {
                RendererPath = material.View.RendererPath,
                RendererName = material.View.RendererName,
                Slot = material.View.Slot,
            };
            if (material.CustomizationId is { } id)
            {
                entry.Id = id;
            }

            Fill(entry, material);
            material.CustomizationId = _customization.UpsertMaterialCustomization(projectId, entry).Id;
        }

        // Every push marks materials dirty and raises Edited, whether or not it commits.
        _materialsDirty = true;
        Edited?.Invoke(this, EventArgs.Empty);
        // A commit syncs every dirty domain into the scene. While dragging, only this material is
        // previewed in the background, and the scene sync waits for the commit.
        if (commit)
        {
            Commit();
        }
        else
        {
            PreviewAsync(projectId, material).FireAndForget("customize material preview");
        }
    }

    private async Task PreviewAsync(Guid projectId, CustomizeMaterialViewModel material)
    {
        // The preview sends this slot's current overrides as a single per-slot entry, built the
        // same way for linked and unlinked rows.
        var entry = new MaterialCustomization
        {
            RendererPath = material.View.RendererPath,
            RendererName = material.View.RendererName,
            Slot = material.View.Slot,
        };
        Fill(entry, material);
        try
        {
            await _customization.PreviewMaterialsAsync(projectId, [entry]);
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>Copies a material row's override lanes into a curation entry.</summary>
    private static void Fill(MaterialOverrideSet entry, CustomizeMaterialViewModel material)
    {
        // Assigns each list on the entry anew from the row, so a refill drops whatever the entry
        // held before.
        var view = material.View;
        // A slot without an original material path stores an empty string.
        entry.OriginalMaterialPath = view.OriginalPath ?? string.Empty;
        entry.ShaderName = material.ShaderNameOverride;
        entry.RenderQueue = material.RenderQueueOverride;
        entry.SwapMaterialPath = material.SwapOverride;
        // Stamped at every fill, previews included.
        entry.UpdatedAt = DateTimeOffset.UtcNow;
        entry.Colors = [.. material.ColorOverrides.Select(c => new MaterialColorEntry { Name = c.Key, Hex = c.Value })];
        entry.Floats = [.. material.FloatOverrides.Select(f => new MaterialFloatEntry { Name = f.Key, Value = f.Value })];
        var keywordsOn = new List<string>(material.KeywordsOnOverrides);
        // A hue override needs the view's hue band. The band's property gets the hue value, each
        // gate adds its property and value as floats, and each gate keyword joins KeywordsOn once.
        // Example: hue 0.3, band property P, one gate G = 1 with keyword K gives floats (P, 0.3)
        // and (G, 1), and K is added unless already on.
        if (material.HueOverride is { } hue && view.Hue is { } band)
        {
            entry.Floats.Add(new MaterialFloatEntry { Name = band.Property, Value = hue });
            foreach (var gate in band.Gates)
            {
                entry.Floats.Add(new MaterialFloatEntry { Name = gate.Property, Value = gate.Value });
                if (gate.Keyword is { Length: > 0 } keyword && !keywordsOn.Contains(keyword))
                {
                    keywordsOn.Add(keyword);
                }
            }
        }

        // The vector override array is read as X, Y, Z, W from indexes 0 to 3.
        entry.Vectors = [.. material.VectorOverrides.Select(v => new MaterialVectorEntry
        {
            Name = v.Key, X = v.Value[0], Y = v.Value[1], Z = v.Value[2], W = v.Value[3],
        })];
        entry.KeywordsOn = keywordsOn;
        entry.KeywordsOff = [.. material.KeywordsOffOverrides];
        // One texture entry per property name (ordinal), so a main texture, a property override
        // and a tiling override for the same property merge into a single entry.
        var textures = new Dictionary<string, MaterialTextureEntry>(StringComparer.Ordinal);
        MaterialTextureEntry Texture(string name) =>
            textures.TryGetValue(name, out var existing) ? existing : textures[name] = new MaterialTextureEntry { Name = name };
        // A main texture override of "" clears the texture; any other value is the asset path to
        // use. Example: "" gives Clear true and AssetPath "".
        if (material.TextureOverride is { } main && view.MainTexture is { } mainView)
        {
            var texture = Texture(mainView.Property);
            texture.Clear = main.Length == 0;
            texture.AssetPath = main;
        }

        foreach (var (name, path) in material.TexturePropOverrides)
        {
            var texture = Texture(name);
            texture.Clear = path.Length == 0;
            texture.AssetPath = path;
        }

        // Tiling arrays are read in the order scale X, scale Y, offset X, offset Y.
        foreach (var (name, tiling) in material.TextureTilingOverrides)
        {
            var texture = Texture(name);
            texture.ScaleX = tiling[0];
            texture.ScaleY = tiling[1];
            texture.OffsetX = tiling[2];
            texture.OffsetY = tiling[3];
        }

        // The merged entries are stored in dictionary enumeration order.
        entry.Textures = [.. textures.Values];
    }

    /// <summary>Puts an unlinked material back on its shared group entry, adopting that entry's
    /// overrides.</summary>
    internal async Task RelinkMaterialAsync(CustomizeMaterialViewModel material)
    {
        // Ignored with no project, when the row is already linked, or while a relink for it is
        // still running; IsRelinking stops a second click from starting another while the sync is
        // awaited.
        if (_projectId is not { } projectId || material.IsLinked || material.IsRelinking)
        {
            return;
        }

        material.IsRelinking = true;
        try
        {
            // The row's own per-slot entry is removed first, so it can no longer override the
            // group's values.
            if (material.CustomizationId is { } own)
            {
                _customization.RemoveMaterialCustomization(projectId, own);
            }

            // A row without an original path, or with no stored group entry, ends up linked with
            // no customization id and adopts a null override set.
            var group = material.View.OriginalPath is { Length: > 0 } original
                ? _customization.FindMaterialGroupCustomization(projectId, original)
                : null;
            material.CustomizationId = group?.Id;
            material.IsLinked = true;
            material.AdoptOverrideSet(group);
            _materialsDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            // Synced at once rather than on the next Commit. _materialsDirty stays set, so the
            // next Commit syncs materials again.
            await SyncMaterialsAsync(projectId);
        }
        finally
        {
            // Cleared even when the sync throws, so the row can be relinked again later.
            material.IsRelinking = false;
        }
    }

    /// <summary>Syncs every pending edit (materials, pieces, physics) into the scene.</summary>
    public void Commit()
    {
        // Each dirty domain has its flag cleared and then its sync started without being awaited.
        // The syncs can overlap, and Commit returns before any of them finishes. Blendshapes are
        // left to CommitBlendshapes.
        if (_projectId is not { } projectId)
        {
            return;
        }

        if (_materialsDirty)
        {
            _materialsDirty = false;
            SyncMaterialsAsync(projectId).FireAndForget("customize material sync");
        }

        if (_builtInsDirty)
        {
            _builtInsDirty = false;
            SyncStepAsync(() => _customization.SyncBuiltInsAsync(projectId)).FireAndForget("customize pieces sync");
        }

        if (_physBonesDirty)
        {
            _physBonesDirty = false;
            SyncStepAsync(() => _customization.SyncPhysBonesAsync(projectId)).FireAndForget("customize physics sync");
        }
    }

    /// <summary>Syncs pending blendshape edits into the scene.</summary>
    public void CommitBlendshapes()
    {
        // Does nothing unless a project is open and a blendshape edit is pending.
        if (_projectId is not { } projectId || !_blendshapesDirty)
        {
            return;
        }

        _blendshapesDirty = false;
        SyncStepAsync(() => _customization.SyncBlendshapesAsync(projectId)).FireAndForget("customize blendshape sync");
    }

    private Task SyncMaterialsAsync(Guid projectId) =>
        SyncStepAsync(() => _customization.SyncMaterialsAsync(projectId));

    /// <summary>
    /// The sync's result is discarded. Customization and bridge failures become status text, while
    /// any other exception faults the returned task.
    /// </summary>
    private async Task SyncStepAsync<T>(Func<Task<T>> sync)
    {
        try
        {
            await sync();
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>Unity's lock on a material can't be undone from the Studio's own controls: this
    /// unlocks it and reloads the panel so its rows become editable.</summary>
    public async Task UnlockMaterialAsync(CustomizeMaterialViewModel material)
    {
        // Unlocking needs the material's original asset path; rows without one are ignored.
        if (_projectId is not { } projectId || material.View.OriginalPath is not { Length: > 0 } path)
        {
            return;
        }

        try
        {
            await _customization.SetMaterialLockedAsync(projectId, path, locked: false);
            // Records whether this material is open in the Studio, and in which mode, before
            // CloseStudio clears Studio.
            var reopen = Studio?.Material == material;
            var advanced = Studio?.AdvancedMode ?? false;
            CloseStudio();
            // The reload builds new row objects, so the reopened Studio looks up the reloaded row
            // by renderer path and slot rather than reusing the old one.
            await OpenAsync(projectId);
            if (reopen && Materials.FirstOrDefault(m => m.View.RendererPath == material.View.RendererPath
                && m.View.Slot == material.View.Slot) is { } reloaded)
            {
                OpenStudio(reloaded, advanced);
            }
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
        }
    }

    public Task UnlockStudioMaterialAsync() =>
        Studio?.Material is { } material ? UnlockMaterialAsync(material) : Task.CompletedTask;

    /// <summary>Adds an in-game slider that turns <paramref name="material"/>'s hue, synced into
    /// the avatar's menu.</summary>
    public async Task MakeHueRadialAsync(CustomizeMaterialViewModel material)
    {
        // A slider needs the material's hue band; without one, or without a project, nothing is
        // added.
        if (_projectId is not { } projectId || material.View.Hue is null)
        {
            return;
        }

        try
        {
            // The slider toggle is named after the material and aims at this renderer's hue. It is
            // stored and then synced into the avatar's menu.
            _toggles.AddToggle(projectId, new AbilityToggle
            {
                Name = material.MaterialName,
                Kind = ToggleKind.Slider,
                HueRendererPaths = [material.View.RendererPath],
            });
            await _toggles.SyncAsync(projectId);
            Edited?.Invoke(this, EventArgs.Empty);
        }
        catch (ToggleException ex)
        {
            // Toggle failures are described from the abilities error strings, keyed by their error
            // code.
            StatusText = Strings["Abilities_Error" + ex.Error];
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>
    /// Goes through the row, which clears its own swap override.
    /// </summary>
    public void RemoveMaterialSwap(CustomizeMaterialViewModel material) => material.ClearMaterialSwap();

    /// <summary>Replaces the material with <paramref name="path"/>: the whole linked group, or
    /// only this slot when <paramref name="onlyThis"/>.</summary>
    public void ReplaceMaterial(CustomizeMaterialViewModel material, string path, bool onlyThis)
    {
        // Replacing only this slot unlinks it first, so the swap lands on this row's own entry;
        // otherwise the row keeps its link state.
        if (onlyThis)
        {
            material.Unlink();
        }

        // A swap that MaterialReplacement.SwapFor returns is set on the row; a null result clears
        // any existing swap.
        if (MaterialReplacement.SwapFor(path, material.View.OriginalPath) is { } swap)
        {
            material.SetMaterialSwap(swap);
        }
        else
        {
            material.ClearMaterialSwap();
        }
    }

    /// <summary>The avatar's own materials a slot can be replaced with, one section per outfit
    /// (the avatar's first), each material once.</summary>
    internal IEnumerable<MaterialReplaceGroup> AvatarReplaceChoices(CustomizeMaterialViewModel material)
    {
        // The current choice is the active swap or, without one, the slot's original material.
        var current = material.SwapOverride ?? material.View.OriginalPath;
        // Offerable materials are grouped by outfit name, with an empty key for the avatar's own.
        // Ordering by whether the key is non-empty puts the avatar's section first, and because
        // OrderBy is stable the outfits keep the order they first appeared in.
        foreach (var section in Materials
            .Where(m => MaterialReplacement.IsOfferable(m.View.OriginalPath))
            .GroupBy(m => m.View.OutfitName ?? string.Empty)
            .OrderBy(g => g.Key.Length > 0))
        {
            // DistinctBy keeps the first row for each original path, so a material shared by
            // several slots is offered once; Current marks the choice whose path equals the
            // current one.
            var choices = section
                .DistinctBy(m => m.View.OriginalPath, StringComparer.Ordinal)
                .Select(m => new MaterialReplaceChoice(
                    m.View.OriginalPath!, m.MaterialName, m.View.MainTexture?.CurrentPath ?? string.Empty,
                    m.View.Locked, string.Equals(m.View.OriginalPath, current, StringComparison.Ordinal)))
                .ToList();
            // An outfit section is headed by its name, and the avatar's own section by a localized
            // header.
            yield return new MaterialReplaceGroup(
                section.Key.Length > 0 ? section.Key : Strings["MaterialReplace_AvatarHeader"], choices);
        }
    }

    /// <summary>The project's materials that the avatar does not already use; null when the
    /// editor can't list them.</summary>
    internal async Task<IReadOnlyList<BridgeProjectMaterial>?> GetElsewhereMaterialsAsync()
    {
        // Without a project there is nothing to list; a failure sets the status and also returns
        // null.
        if (_projectId is not { } projectId)
        {
            return null;
        }

        try
        {
            var project = await _customization.GetProjectMaterialsAsync(projectId);
            return MaterialReplacement.Elsewhere(
                project, Materials.Select(m => m.View.OriginalPath).OfType<string>());
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
            return null;
        }
    }

    /// <summary>
    /// The thumbnail comes from the texture path; without a texture the result is null.
    /// </summary>
    internal Task<string?> GetMaterialThumbnailAsync(string materialPath, string? texturePath) =>
        texturePath is { Length: > 0 } ? GetProjectThumbnailAsync(texturePath) : Task.FromResult<string?>(null);

    // ---- textures ---------------------------------------

    public Task<IReadOnlyList<string>> GetProjectTexturesAsync() =>
        _projectId is { } projectId
            ? Task.Run(() => _customization.GetProjectTextures(projectId))
            : Task.FromResult<IReadOnlyList<string>>([]);

    /// <summary>
    /// Thumbnails are requested per project, so without an open project the result is null.
    /// </summary>
    public Task<string?> GetProjectThumbnailAsync(string assetPath) =>
        _projectId is { } projectId
            ? Thumbnails.GetThumbnailAsync(projectId, assetPath, ThumbnailSize)
            : Task.FromResult<string?>(null);

    /// <summary>Saves a project texture into the texture library.</summary>
    public async Task SaveTextureToLibraryAsync(string assetPath)
    {
        // Saving needs both an open project and a library; otherwise the call does nothing.
        if (_projectId is { } projectId && Library is not null)
        {
            await Library.ImportFromProjectAsync(projectId, assetPath);
        }
    }

    /// <summary>Imports a texture file into the project and puts it on <paramref name="material"/>:
    /// the main texture, or <paramref name="property"/>'s slot. False when the import failed (the
    /// status tells why).</summary>
    public async Task<bool> ApplyRetextureAsync(CustomizeMaterialViewModel material, string file, string? property)
    {
        // Without a project nothing is imported and false is returned.
        if (_projectId is not { } projectId)
        {
            return false;
        }

        try
        {
            var assetPath = await _customization.ImportTextureAsync(projectId, file);
            // With no property, or with the main texture's own property, the import replaces the
            // main texture; any other property gets it in that texture slot.
            if (property is null || property == material.View.MainTexture?.Property)
            {
                material.SetImportedTexture(assetPath);
            }
            else
            {
                material.SetTextureProp(property, assetPath);
            }

            return true;
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException or IOException)
        {
            // IOException is caught here too, since the file is read from disk; DescribeError
            // falls back to its message.
            StatusText = DescribeError(ex);
            return false;
        }
    }

    /// <summary>
    /// Library textures go through the same import path as picked files.
    /// </summary>
    public Task<bool> ApplyLibraryTextureAsync(CustomizeMaterialViewModel material, LibraryTexture texture, string? property) =>
        Library is null
            ? Task.FromResult(false)
            : ApplyRetextureAsync(material, Library.FilePath(texture), property);

    /// <summary>Imports a vendor material from the item's files into the project and swaps
    /// <paramref name="material"/> to it.</summary>
    public async Task ApplyMaterialSwapAsync(CustomizeMaterialViewModel material, Guid assetId, RetextureMaterialOption option)
    {
        // The vendor .mat file goes through ImportTextureAsync, and the returned asset path
        // becomes the row's material swap.
        if (_projectId is not { } projectId)
        {
            return;
        }

        try
        {
            var assetPath = await _customization.ImportTextureAsync(projectId, option.FilePath);
            material.SetMaterialSwap(assetPath);
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException or IOException)
        {
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>One vendor material offered by the retexture dialog.</summary>
    public sealed record RetextureMaterialOption(string FilePath, string Name);

    /// <summary>
    /// Compared case-insensitively below, so ".PNG" matches as well as ".png".
    /// </summary>
    private static readonly string[] TextureExtensions = [".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp"];

    /// <summary>The texture files an item's extracted folder holds.</summary>
    public static IReadOnlyList<string> RetextureFiles(Asset asset) =>
        asset.ExtractedPath is { } root && Directory.Exists(root)
            ? [.. Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
                .Where(f => TextureExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .Order(StringComparer.OrdinalIgnoreCase)]
            : [];

    /// <summary>The materials (.mat) an item's extracted folder holds.</summary>
    public IReadOnlyList<RetextureMaterialOption> RetextureVendorMaterials(Asset asset) =>
        asset.ExtractedPath is { } root && Directory.Exists(root)
            ? [.. Directory.EnumerateFiles(root, "*.mat", SearchOption.AllDirectories)
                .Order(StringComparer.OrdinalIgnoreCase)
                .Select(f => new RetextureMaterialOption(f, Path.GetFileNameWithoutExtension(f)))]
            : [];

    /// <summary>A preview image per vendor material: the texture beside it whose name starts with
    /// the material's name.</summary>
    public static Task<IReadOnlyDictionary<string, string>> RetextureVendorPreviewPaths(
        IReadOnlyList<RetextureMaterialOption> materials) => Task.Run(() =>
    {
        // For each material, the first file enumerated in its own folder (not subfolders) with a
        // texture extension whose name starts with the material's name, ignoring case. Example:
        // "Body.mat" beside "body_col.png" gets that image.
        var previews = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var material in materials)
        {
            var folder = Path.GetDirectoryName(material.FilePath);
            if (folder is null || !Directory.Exists(folder))
            {
                continue;
            }

            var image = Directory.EnumerateFiles(folder)
                .FirstOrDefault(f => TextureExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)
                    && Path.GetFileName(f).StartsWith(material.Name, StringComparison.OrdinalIgnoreCase));
            if (image is not null)
            {
                previews[material.FilePath] = image;
            }
        }

        // The cast lets the lambda's result match the interface type the method returns.
        return (IReadOnlyDictionary<string, string>)previews;
    });

    /// <summary>A file tile of the retexture dialog: thumbnail over name, tagged with the file.</summary>
    public static FrameworkElement RetexturePickTile(TextureThumbnailService thumbnails, string path, string name) =>
        Tile(thumbnails.GetFileThumbnailAsync(path, ThumbnailSize), name, path);

    /// <summary>A vendor material tile of the retexture dialog, tagged with its option.</summary>
    public static FrameworkElement RetextureMaterialTile(
        TextureThumbnailService thumbnails, Task<IReadOnlyDictionary<string, string>> previews, RetextureMaterialOption option) =>
        Tile(PreviewOf(thumbnails, previews, option), option.Name, option);

    /// <summary>
    /// Every tile awaits the same previews task, and a thumbnail is requested only for a material
    /// that has a preview image.
    /// </summary>
    private static async Task<string?> PreviewOf(
        TextureThumbnailService thumbnails, Task<IReadOnlyDictionary<string, string>> previews, RetextureMaterialOption option) =>
        (await previews).TryGetValue(option.FilePath, out var image)
            ? await thumbnails.GetFileThumbnailAsync(image, ThumbnailSize)
            : null;

    /// <summary>
    /// The tile comes back at once with an empty image that fills when the thumbnail task yields a
    /// file. Tag holds the file path or the vendor option, so a click handler can tell which was
    /// picked.
    /// </summary>
    private static FrameworkElement Tile(Task<string?> thumbnail, string name, object tag)
    {
        var image = new Microsoft.UI.Xaml.Controls.Image { Width = 96, Height = 96 };
        var tile = new Microsoft.UI.Xaml.Controls.StackPanel { Tag = tag, Width = 110, Spacing = 4 };
        tile.Children.Add(image);
        tile.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock
        {
            Text = name,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        async Task LoadAsync()
        {
            if (await thumbnail is { } file)
            {
                // The thumbnail result is a file path turned into a URI for the bitmap.
                image.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(file));
            }
        }

        LoadAsync().FireAndForget("retexture tile thumbnail");
        return tile;
    }

    // ---- pieces ---------------------------------------

    /// <summary>A piece row's include box: excluded pieces are hidden from the build, included
    /// ones shown again.</summary>
    internal void OnPartToggled(CustomizePartViewModel part)
    {
        // No project means the checkbox change is not stored.
        if (_projectId is not { } projectId)
        {
            return;
        }

        try
        {
            // Including removes the stored hide override, if the row has one, and clears its id.
            // Excluding stores a hide override and keeps its id for the later show.
            if (part.IsIncluded)
            {
                if (part.OverrideId is { } id)
                {
                    _customization.ShowPart(projectId, id);
                }

                part.OverrideId = null;
            }
            else
            {
                part.OverrideId = _customization.HidePart(projectId, part.Path, part.Name).Id;
            }

            // Piece changes commit at once, so the scene follows the checkbox without waiting for
            // the panel to close.
            _builtInsDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            Commit();
        }
        catch (CustomizationException ex)
        {
            // On failure the row goes back to included, and the status shows the error.
            part.RevertToIncluded();
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>A piece row's eye: whether the piece shows at rest in-game.</summary>
    internal void OnPartRestToggled(CustomizePartViewModel part)
    {
        if (_projectId is not { } projectId)
        {
            return;
        }

        try
        {
            // A null result from SetPartRest leaves the row with no override id.
            part.OverrideId = _customization.SetPartRest(projectId, part.Path, part.Name, part.RestVisible)?.Id;
            _builtInsDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            Commit();
        }
        catch (CustomizationException ex)
        {
            // On failure the eye returns to the piece's authored rest state.
            part.ResetRestToAuthored();
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>The toggle the piece editor starts from, seeded from the piece; null while the row
    /// says why it can't have one (<see cref="PieceToggleWhyNot"/>).</summary>
    public AbilityToggle? PieceToggleSeed(CustomizePartViewModel part)
    {
        // No seed without a project, when no in-game toggle is offered, when the piece is
        // excluded, when another toggle drives it, or when a creator switch governs it.
        var project = Project();
        if (project is null || !part.InGameToggleOffered || !part.IsIncluded || part.DrivenBy is not null
            || part.CreatorSwitch is not null)
        {
            return null;
        }

        return PieceToggle.Seed(project, part.Path, part.Name, part.RestVisible);
    }

    /// <summary>
    /// Without a project this yields the default revisions.
    /// </summary>
    public RecipeRevisions PieceEditorRevisions() =>
        Project() is { } project ? new RecipeRevisions(project.TogglesRevision, project.BuiltInsRevision) : default;

    /// <summary>Reloads the pieces when the ability editor changed toggles or pieces.</summary>
    public async Task AfterPieceToggleEditorAsync(RecipeRevisions before)
    {
        // Reloads only when CustomizeReload finds that the toggle or piece revisions warrant it.
        if (_projectId is { } projectId && CustomizeReload.AfterAbilityEditor(before, PieceEditorRevisions()))
        {
            await OpenAsync(projectId);
        }
    }

    // ---- physics ---------------------------------------

    internal void OnChainChanged(CustomizeChainViewModel chain)
    {
        // No project means the chain change is not stored.
        if (_projectId is not { } projectId)
        {
            return;
        }

        try
        {
            // Without a stored selection, a new one is keyed by the chain's root path and name.
            // PresetId is empty when nothing is picked, and Custom is null unless the row is on
            // Custom.
            var selection = chain.View.Selection ?? new PhysBoneSelection { RootPath = chain.View.RootPath, ChainName = chain.View.Name };
            selection.PresetId = chain.SelectedPreset?.PresetId ?? string.Empty;
            selection.Custom = chain.CustomValues();
            _customization.SetPhysBonePreset(projectId, selection);
            _physBonesDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            // Physics changes commit at once, both on a preset pick and on each Custom knob
            // change.
            Commit();
        }
        catch (CustomizationException ex)
        {
            StatusText = DescribeError(ex);
        }
    }

    // ---- blendshapes ---------------------------------------

    internal void OnBlendshapeChanged(CustomizeBlendshapeViewModel shape, bool commit)
    {
        // Nothing is stored while the shape has no override weight, or with no project open.
        if (_projectId is not { } projectId || shape.OverrideWeight is not { } weight)
        {
            return;
        }

        var group = shape.Group;
        // The author's weight goes in as OriginalWeight beside the new weight, and the stored id
        // is reused so the upsert replaces the shape's entry.
        var entry = new BlendshapeCustomization
        {
            RendererPath = group.RendererPath,
            RendererName = group.RendererName,
            ShapeName = shape.Name,
            Weight = weight,
            OriginalWeight = shape.View.AuthorWeight,
        };
        if (shape.CustomizationId is { } id)
        {
            entry.Id = id;
        }

        try
        {
            // Dragging stores each new weight but syncs only when commit is true; the dirty flag
            // carries the pending sync until then.
            shape.CustomizationId = _customization.UpsertBlendshapeCustomization(projectId, entry).Id;
            _blendshapesDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            if (commit)
            {
                CommitBlendshapes();
            }
        }
        catch (CustomizationException ex)
        {
            StatusText = DescribeError(ex);
        }
    }

    internal void OnBlendshapeReset(CustomizeBlendshapeViewModel shape)
    {
        // A reset only acts when the shape has a stored entry to remove.
        if (_projectId is not { } projectId || shape.CustomizationId is not { } id)
        {
            return;
        }

        try
        {
            // Removing the entry also clears the row's id, and the blendshape sync starts at once.
            _customization.RemoveBlendshapeCustomization(projectId, id);
            shape.CustomizationId = null;
            _blendshapesDirty = true;
            Edited?.Invoke(this, EventArgs.Empty);
            CommitBlendshapes();
        }
        catch (CustomizationException ex)
        {
            StatusText = DescribeError(ex);
        }
    }

    /// <summary>The shapes the avatar's FX pairs with an outfit instance (raised with it), read
    /// before the outfit comes off; empty when the editor can't list them.</summary>
    public async Task<IReadOnlyList<string>> CaptureOutfitPairedShapesAsync(Guid projectId, string instancePath)
    {
        // Either read may return null when the editor can't answer; then no shapes are paired.
        var inventory = await _toggles.TryGetMenuInventoryAsync(projectId);
        var abilities = await _toggles.TryGetAbilityEffectsAsync(projectId);
        return inventory is null || abilities is null
            ? []
            : AbilityEffects.Build(inventory.Items, abilities).PairedBlendshapeNames(instancePath, sameOutfitFallback: true);
    }

    /// <summary>After an outfit came off, drops the base's shape edits that only served it (when
    /// <see cref="AutoAdjustShapes"/> is on).</summary>
    public async Task RelaxShapesAfterOutfitRemovalAsync(Guid projectId, IReadOnlyList<string> pairedShapes)
    {
        // Does nothing while AutoAdjustShapes is off or when the outfit paired no shapes.
        if (!AutoAdjustShapes || pairedShapes.Count == 0)
        {
            return;
        }

        try
        {
            // The blendshapes are read fresh, and RemovalShapeRelax.Plan picks which stored
            // entries to drop for the paired shapes.
            var renderers = await _customization.GetBlendshapesAsync(projectId);
            var relaxed = RemovalShapeRelax.Plan(pairedShapes, renderers);
            foreach (var id in relaxed)
            {
                _customization.RemoveBlendshapeCustomization(projectId, id);
            }

            // Sync and reload happen only when something was removed, and the reload only while
            // that project is still the one open.
            if (relaxed.Count > 0)
            {
                await _customization.SyncBlendshapesAsync(projectId);
                if (_projectId == projectId)
                {
                    await OpenAsync(projectId);
                }
            }
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            StatusText = DescribeError(ex);
        }
    }

    // ---- helpers ---------------------------------------

    private AvatarProject? Project() => _projectId is { } id ? _projects.Find(id) : null;
}
