/*
 * Drives the socket part of the transform panel. It keeps editable socket fields, plus visibility
 * and text properties worked out from the selected bone's flags (IsSocket, IsOwnedSocket,
 * IsRemoved) and from the scene socket at that bone's path. Its commands add and rename a single
 * socket, and plan, add and remove a standard socket set, all through _customization. The three
 * standard-set operations share IsAddingStandardSockets: each returns at once while it is set, and
 * each streams stage progress into StandardSocketsStatusText. After a successful set edit, the
 * model reloads the selection from the store, re-raises RemoveStandardSocketsVisibility and
 * rebuilds the bone tree.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// Fold state is looked up under the current SelectionKind, so one section can be open for one
    /// kind of selection and closed for another.
    /// </summary>
    private bool IsSectionExpanded(TransformSection section) => _folds.IsExpanded(SelectionKind, section);

    // Only a change to the open row is worth remembering.
    private void RememberFold(TransformSection section, bool expanded, [CallerMemberName] string? property = null)
    {
        // Returning before Set means a two-way binding that writes back the value it just read
        // neither touches the store nor raises another PropertyChanged.
        if (IsSectionExpanded(section) == expanded)
        {
            return;
        }

        _folds.Set(SelectionKind, section, expanded);
        // CallerMemberName fills property with the name of the calling setter, such as
        // IsSocketExpanded, so the right binding is notified without the caller naming it.
        OnPropertyChanged(property);
    }

    /// <summary>
    /// When the selection kind changes, every header text and every fold flag must be read again,
    /// because IsSectionExpanded now answers for the new kind.
    /// </summary>
    private void RaiseSelectionSections()
    {
        OnPropertyChanged(nameof(SelectionKind));
        OnPropertyChanged(nameof(HeaderVisibility));
        OnPropertyChanged(nameof(SelectedBoneName));
        OnPropertyChanged(nameof(EditTargetText));
        OnPropertyChanged(nameof(EditTargetVisibility));
        OnPropertyChanged(nameof(SelectedBoneRole));
        OnPropertyChanged(nameof(SelectedBoneRoleVisibility));
        OnPropertyChanged(nameof(SelectionKindText));
        OnPropertyChanged(nameof(BreadcrumbText));
        OnPropertyChanged(nameof(BreadcrumbVisibility));
        OnPropertyChanged(nameof(IsSkeletonExpanded));
        OnPropertyChanged(nameof(IsObjectsExpanded));
        OnPropertyChanged(nameof(IsTransformExpanded));
        OnPropertyChanged(nameof(IsAttachmentExpanded));
        OnPropertyChanged(nameof(IsPlugExpanded));
        OnPropertyChanged(nameof(IsSocketExpanded));
        OnPropertyChanged(nameof(IsAnchorsExpanded));
        OnPropertyChanged(nameof(IsSurfaceExpanded));
    }

    [ObservableProperty]
    public partial ImageSource? SocketIconImage { get; set; }

    [ObservableProperty]
    public partial string? SocketName { get; set; }

    [ObservableProperty]
    public partial bool SocketDeformation { get; set; }

    [ObservableProperty]
    public partial int SocketModeIndex { get; set; }

    [ObservableProperty]
    public partial bool SocketLegacyCompatible { get; set; }

    [ObservableProperty]
    public partial bool SocketMenuToggle { get; set; }

    [ObservableProperty]
    public partial string? SocketMenuName { get; set; }

    [ObservableProperty]
    public partial bool SocketIncludeInAuto { get; set; }

    // The words behind the Mode selector, built once on first read.
    public IReadOnlyList<string> SocketModeNames => field ??=
    [
        _strings["Transform_SocketModeAutoWord"],
        _strings["Transform_SocketModeHoleWord"],
        _strings["Transform_SocketModeRingWord"],
        _strings["Transform_SocketModeRingOneWayWord"],
    ];

    // The header cards above the socket toggles.
    public IReadOnlyList<SocketSettingHeaderViewModel> SocketSettingHeaders => field ??=
    [
        SocketHeader(SocketSetting.Deformation, "Transform_SocketDeformationLabel"),
        SocketHeader(SocketSetting.Mode, "Transform_SocketModeLabel"),
        SocketHeader(SocketSetting.LegacyCompatible, "Transform_SocketLegacyLabel"),
        SocketHeader(SocketSetting.MenuToggle, "Transform_SocketMenuLabel"),
        SocketHeader(SocketSetting.MenuName, "Transform_SocketMenuNameLabel"),
        SocketHeader(SocketSetting.IncludeInAuto, "Transform_SocketAutoLabel"),
        SocketHeader(SocketSetting.Icon, "Transform_SocketIconLabel"),
    ];

    /// <summary>
    /// These fixed indices follow the order of the SocketSettingHeaders list above; reordering that
    /// list changes which card each named property returns.
    /// </summary>
    public SocketSettingHeaderViewModel SocketDeformationHeader => SocketSettingHeaders[0];

    public SocketSettingHeaderViewModel SocketModeHeader => SocketSettingHeaders[1];

    public SocketSettingHeaderViewModel SocketLegacyHeader => SocketSettingHeaders[2];

    public SocketSettingHeaderViewModel SocketMenuHeader => SocketSettingHeaders[3];

    public SocketSettingHeaderViewModel SocketMenuNameHeader => SocketSettingHeaders[4];

    public SocketSettingHeaderViewModel SocketAutoHeader => SocketSettingHeaders[5];

    public SocketSettingHeaderViewModel SocketIconHeader => SocketSettingHeaders[6];

    /// <summary>
    /// The shared section table decides whether the Socket section belongs to the current kind of
    /// selection at all.
    /// </summary>
    public Visibility SocketsSectionVisibility =>
        TransformPanelSections.AppliesTo(TransformSection.Socket, SelectionKind)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Adding is offered only on an ordinary bone, the same test AddSocket applies: no selection,
    /// an anchor or a socket hides it.
    /// </summary>
    public Visibility AddSocketVisibility =>
        SelectedBone is null || SelectedBone.IsAnchor || SelectedBone.IsSocket
            ? Visibility.Collapsed
            : Visibility.Visible;

    public Visibility SocketEditVisibility =>
        SelectedBone is null || !SelectedBone.IsSocket ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// A socket counts as owned when IsOwnedSocket is set; every other socket is treated as shipped
    /// by the properties below.
    /// </summary>
    public Visibility OwnedSocketVisibility =>
        SelectedBone is null || !SelectedBone.IsOwnedSocket ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ShippedSocketVisibility =>
        SelectedBone is null || !(SelectedBone.IsSocket && !SelectedBone.IsOwnedSocket)
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// Remove and Restore exist only for shipped sockets, and IsRemoved makes exactly one of them
    /// visible; owned sockets show neither.
    /// </summary>
    public Visibility RemoveSocketVisibility =>
        SelectedBone is null || !(SelectedBone.IsSocket && !SelectedBone.IsOwnedSocket && !SelectedBone.IsRemoved)
            ? Visibility.Collapsed
            : Visibility.Visible;

    public Visibility RestoreSocketVisibility =>
        SelectedBone is null || !(SelectedBone.IsSocket && !SelectedBone.IsOwnedSocket && SelectedBone.IsRemoved)
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// Settings are hidden for any removed socket, and for anything that is not a socket.
    /// </summary>
    public Visibility SocketSettingsVisibility =>
        SelectedBone is null || !SelectedBone.IsSocket || SelectedBone.IsRemoved
            ? Visibility.Collapsed
            : Visibility.Visible;

    /// <summary>
    /// The Mode selector appears only while deformation is on, and the menu-name field only while
    /// the menu toggle is on.
    /// </summary>
    public Visibility SocketModeVisibility =>
        SocketDeformation ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SocketMenuNameVisibility =>
        SocketMenuToggle ? Visibility.Visible : Visibility.Collapsed;

    // A shipped socket names itself; an owned socket's title stays empty.
    public string SocketTitle
    {
        get
        {
            // Only a shipped socket gets a title here; owned sockets, plain bones and an empty
            // selection all yield an empty string.
            if (SelectedBone is null || !SelectedBone.IsSocket || SelectedBone.IsOwnedSocket)
            {
                return string.Empty;
            }

            return SelectedBone.Name;
        }
    }

    public string SocketOnBoneText
    {
        get
        {
            // The text stays empty unless the selection is a socket and SocketBoneLabel gives a
            // non-empty label for it.
            if (SelectedBone is not { IsSocket: true } bone || SocketBoneLabel(bone) is not { Length: > 0 } label)
            {
                return string.Empty;
            }

            return _strings.Format("Transform_SocketOnBoneFormat", label);
        }
    }

    // The socket's state, written out once it has been removed.
    public string SocketStateText =>
        SelectedBone is { IsSocket: true, IsOwnedSocket: false, IsRemoved: true }
            ? _strings["Transform_SocketRemovedText"]
            : string.Empty;

    /// <summary>
    /// Visibility follows the text, so the getter above is the single place that decides when the
    /// removed state is shown.
    /// </summary>
    public Visibility SocketStateVisibility =>
        string.IsNullOrEmpty(SocketStateText) ? Visibility.Collapsed : Visibility.Visible;

    // What the Auto mode resolves to once deformation is on.
    public string SocketModeHintText
    {
        get
        {
            // A hint is shown only when Auto (index 0) is chosen, deformation is on and the scene
            // reports a resolved mode. For example, index 0 with ResolvedMode Ring gives
            // SocketModeNames[2] inside the hint format.
            if (SocketModeIndex != 0 || !SocketDeformation
                || SelectedBone is not { IsSocket: true } bone
                || SceneSocketAt(bone.Path) is not { ResolvedMode: { } mode })
            {
                return string.Empty;
            }

            // The mode is mapped to the same words used by the selector, so the hint matches the
            // list entries at indices 1 to 3.
            string name = mode switch
            {
                BridgeSocketMode.Hole => SocketModeNames[1],
                BridgeSocketMode.Ring => SocketModeNames[2],
                BridgeSocketMode.RingOneWay => SocketModeNames[3],
                _ => string.Empty,
            };
            // An unmapped mode yields an empty name, and then no hint at all rather than a format
            // with a blank in it.
            return name.Length == 0 ? string.Empty : _strings.Format("Transform_SocketModeHintFormat", name);
        }
    }

    public Visibility SocketModeHintVisibility =>
        string.IsNullOrEmpty(SocketModeHintText) ? Visibility.Collapsed : Visibility.Visible;

    // An owned socket names its own icon file; a shipped socket names its override, or the shipped icon.
    public string SocketIconText
    {
        get
        {
            // An owned socket stores its own icon path, so only the file name is shown, or the
            // no-icon word when the path is null or empty.
            if (OwnedSocket() is { } owned)
            {
                return !string.IsNullOrEmpty(owned.IconSourcePath)
                    ? Path.GetFileName(owned.IconSourcePath)
                    : _strings["Abilities_DialogNoIcon"];
            }

            if (SelectedBone is not { IsSocket: true } bone)
            {
                return string.Empty;
            }

            // An override path has three states. Null means there is no override, so the scene
            // decides between the shipped-icon and no-icon words. Empty means the override removed
            // the icon. Anything else is an override file, shown by its name.
            string? overridePath = SelectedSocketOverride()?.IconSourcePath;
            return overridePath switch
            {
                null => SceneSocketAt(bone.Path)?.IconPath != null
                    ? _strings["Abilities_DialogShippedIcon"]
                    : _strings["Abilities_DialogNoIcon"],
                { Length: 0 } => _strings["Abilities_DialogIconRemoved"],
                _ => Path.GetFileName(overridePath),
            };
        }
    }

    public Visibility SocketIconClearVisibility
    {
        get
        {
            // For an owned socket, the clear button needs a non-empty icon path.
            if (OwnedSocket() is { } owned)
            {
                return string.IsNullOrEmpty(owned.IconSourcePath) ? Visibility.Collapsed : Visibility.Visible;
            }

            if (SelectedBone is not { IsSocket: true } bone)
            {
                return Visibility.Collapsed;
            }

            string? overridePath = SelectedSocketOverride()?.IconSourcePath;
            // Same three-way reading as SocketIconText: an override of "" gives false, and a null
            // override with a scene IconPath gives true.
            bool hasIcon = overridePath is { Length: > 0 }
                || (overridePath is null && SceneSocketAt(bone.Path)?.IconPath != null);
            return hasIcon ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public string SocketPassthroughText
    {
        get
        {
            // Empty unless the scene socket for the selected bone reports passthrough rider
            // counts.
            if (SelectedBone is not { IsSocket: true } bone || SceneSocketAt(bone.Path) is not { Passthrough: { } riders })
            {
                return string.Empty;
            }

            var parts = new List<string>(2);
            // Each count gets a singular text at 1 and a formatted plural above 1. For example,
            // DepthActions 1 and ActiveActions 3 give the depth-one text and the active-many text
            // with 3, joined by the join string inside the passthrough format.
            if (riders.DepthActions > 0)
            {
                parts.Add(riders.DepthActions == 1
                    ? _strings["Transform_SocketDepthOneText"]
                    : _strings.Format("Transform_SocketDepthManyFormat", riders.DepthActions));
            }

            if (riders.ActiveActions > 0)
            {
                parts.Add(riders.ActiveActions == 1
                    ? _strings["Transform_SocketActiveOneText"]
                    : _strings.Format("Transform_SocketActiveManyFormat", riders.ActiveActions));
            }

            // When both counts are zero, no parts are added and the line stays empty, so
            // SocketPassthroughVisibility collapses it.
            return parts.Count == 0
                ? string.Empty
                : _strings.Format("Transform_SocketPassthroughFormat",
                    string.Join(_strings["Transform_SocketPassthroughJoin"], parts));
        }
    }

    public Visibility SocketPassthroughVisibility =>
        string.IsNullOrEmpty(SocketPassthroughText) ? Visibility.Collapsed : Visibility.Visible;

    // Scale takes every bone but the socket.
    public bool ScaleModeAvailable => SelectedBone is not { IsSocket: true };

    /// <summary>
    /// Does nothing without a project or when the selection is an anchor or a socket, matching
    /// AddSocketVisibility.
    /// </summary>
    public void AddSocket()
    {
        if (SelectedAvatar is not { } project
            || SelectedBone is not { IsAnchor: false, IsSocket: false } bone)
        {
            return;
        }

        Socket added;
        try
        {
            // The new socket takes the localized default name and is placed under the selected
            // bone's path and name.
            added = _customization.AddSocket(project.Id, _strings["Transform_SocketDefaultName"], bone.Path, bone.Name);
        }
        catch (CustomizationException ex)
        {
            ShowError(ex, "sockets");
            return;
        }

        // The parent is expanded first so the new socket is visible in the tree. Then the recipe
        // edit is applied, and the new socket is selected by the scene path worked out from the
        // returned socket.
        bone.IsExpanded = true;
        AfterRecipeEdit();
        SelectByPath(OwnedSocketScenePath(added));
    }

    [ObservableProperty]
    public partial string? StandardSocketsStatusText { get; set; }

    [ObservableProperty]
    public partial bool IsAddingStandardSockets { get; set; }

    public Visibility StandardSocketsStatusVisibility =>
        string.IsNullOrEmpty(StandardSocketsStatusText) ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// A null reason from TransformWhyNot means adding is allowed; StandardSocketsWhyNot turns a
    /// non-null reason into display text.
    /// </summary>
    public bool CanAddStandardSockets => !TransformWhyNot.StandardSockets(IsAddingStandardSockets).HasValue;

    public string StandardSocketsWhyNot => ReasonText.Of(TransformWhyNot.StandardSockets(IsAddingStandardSockets), _strings);

    // Offered exactly when the record names something to remove.
    public Visibility RemoveStandardSocketsVisibility =>
        SelectedAvatar?.StandardSocketSet is { Names.Count: > 0 } ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Returns null when there is no project, when another standard-set operation is running, or
    /// after a shown error. Otherwise it returns the plan from _customization.
    /// </summary>
    public async Task<BridgeStandardSocketPlan?> PlanStandardSocketsAsync()
    {
        if (SelectedAvatar is not { } project || IsAddingStandardSockets)
        {
            return null;
        }

        // The busy flag and the first stage text are set before the await, so the banner shows
        // Reading at once.
        IsAddingStandardSockets = true;
        StandardSocketsStatusText = StageText(CustomizationStage.Reading);
        try
        {
            // Progress<T> posts each report to the synchronization context captured when it was
            // created, here the caller's, so the status setter runs there.
            return await _customization.PlanStandardSocketsAsync(
                project.Id,
                new Progress<CustomizationStage>(stage => StandardSocketsStatusText = StageText(stage)));
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            // Only customization and bridge failures are caught and shown. Any other exception
            // goes to the caller, and the finally block still clears the flag.
            ShowError(ex, "sockets");
            return null;
        }
        finally
        {
            // Planning leaves no status behind: both the flag and the banner are cleared whether a
            // plan came back or not.
            IsAddingStandardSockets = false;
            StandardSocketsStatusText = string.Empty;
        }
    }

    public async Task AddStandardSocketsAsync(StandardSocketSet request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // This uses the same guard as planning and removing, so the shared flag stops a second
        // operation from starting while one is in flight.
        if (SelectedAvatar is not { } project || IsAddingStandardSockets)
        {
            return;
        }

        IsAddingStandardSockets = true;
        StandardSocketSetResult result;
        try
        {
            result = await _customization.AddStandardSocketsAsync(
                project.Id,
                request,
                new Progress<CustomizationStage>(stage => StandardSocketsStatusText = StageText(stage)));
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            // There is no finally block here, so the error path has to clear the banner and the
            // flag itself before returning.
            ShowError(ex, "sockets");
            StandardSocketsStatusText = string.Empty;
            IsAddingStandardSockets = false;
            return;
        }

        IsAddingStandardSockets = false;
        // On success the stage text is replaced by a count summary, which stays up until the next
        // operation writes the banner.
        StandardSocketsStatusText = Summarize(result);

        // The project record may now list a different set, so the selection is reloaded and the
        // remove button's visibility is raised again.
        RefreshSelectedFromStore();
        OnPropertyChanged(nameof(RemoveStandardSocketsVisibility));
        // Rebuilding the bone tree adds or drops sockets, and the refresh keeps the user on
        // the same bone across the rebuild.
        await RefreshBonesAsync();
    }

    public async Task RemoveStandardSocketsAsync()
    {
        if (SelectedAvatar is not { } project || IsAddingStandardSockets)
        {
            return;
        }

        IsAddingStandardSockets = true;
        StandardSocketRemoveResult result;
        try
        {
            // Reports go through StageText with removing set, so the final stage reads as removing
            // rather than syncing.
            result = await _customization.RemoveStandardSocketsAsync(
                project.Id,
                new Progress<CustomizationStage>(stage => StandardSocketsStatusText = StageText(stage, removing: true)));
        }
        catch (Exception ex) when (ex is CustomizationException or BridgeException)
        {
            ShowError(ex, "sockets");
            StandardSocketsStatusText = string.Empty;
            IsAddingStandardSockets = false;
            return;
        }

        IsAddingStandardSockets = false;
        StandardSocketsStatusText = Summarize(result);

        RefreshSelectedFromStore();
        OnPropertyChanged(nameof(RemoveStandardSocketsVisibility));
        await RefreshBonesAsync();
    }

    // Adding and removing share one banner, so the finishing-up line has to name which half is running.
    private string StageText(CustomizationStage stage, bool removing = false) => stage switch
    {
        CustomizationStage.InstallingPackages => _strings["Transform_StandardSocketsStageInstallingPackages"],
        CustomizationStage.StartingEditor => _strings["Transform_StandardSocketsStageStartingEditor"],
        CustomizationStage.Reading => _strings["Transform_StandardSocketsStageReading"],
        _ => _strings[removing
            ? "Transform_StandardSocketsStageRemoving"
            : "Transform_StandardSocketsStageSyncing"],
    };

    /// <summary>
    /// The removed count is always stated, and the kept count only when nonzero. For example, 5
    /// removed and 2 kept gives two phrases joined by a space.
    /// </summary>
    private string Summarize(StandardSocketRemoveResult result)
    {
        var parts = new List<string> { _strings.Format("Transform_StandardSocketsRemovedFormat", result.Removed.Count) };
        if (result.Kept.Count > 0)
        {
            parts.Add(_strings.Format("Transform_StandardSocketsKeptFormat", result.Kept.Count));
        }

        return string.Join(' ', parts);
    }

    /// <summary>
    /// The created count is always stated; skipped and fallback counts are added only when nonzero,
    /// in that order.
    /// </summary>
    private string Summarize(StandardSocketSetResult result)
    {
        var parts = new List<string> { _strings.Format("Transform_StandardSocketsAddedFormat", result.Created.Count) };
        if (result.Skipped.Count > 0)
        {
            parts.Add(_strings.Format("Transform_StandardSocketsSkippedFormat", result.Skipped.Count));
        }

        if (result.Fallbacks.Count > 0)
        {
            parts.Add(_strings.Format("Transform_StandardSocketsFallbackFormat", result.Fallbacks.Count));
        }

        return string.Join(' ', parts);
    }

    // An empty, slash-bearing or unchanged name resets the field to the socket's current name.
    public void RenameSocket(string? name)
    {
        // A null name is treated as empty, and surrounding spaces are trimmed before any check.
        string value = (name ?? string.Empty).Trim();
        Socket? socket = OwnedSocket();
        // Renaming applies only to owned sockets; with no owned socket selected, the field is
        // reset to empty.
        if (SelectedAvatar is not { } project || socket is null
            || value.Length == 0 || value.Contains('/')
            || string.Equals(value, socket.Name, StringComparison.Ordinal))
        {
            // Writing the current name back undoes the typed text. For example, "  Hip/L " trims
            // to "Hip/L", which contains a slash, so the field reverts.
            SocketName = socket?.Name ?? string.Empty;
            return;
        }

        Socket renamed;
        try
        {
            renamed = _customization.RenameSocket(project.Id, socket.Id, value);
        }
        catch (CustomizationException ex)
        {
            ShowError(ex, "sockets");
            return;
        }

        // The selection is made again from the renamed socket that the call returned, after the
        // recipe edit has been applied.
        AfterRecipeEdit();
        SelectByPath(OwnedSocketScenePath(renamed));
    }

}
