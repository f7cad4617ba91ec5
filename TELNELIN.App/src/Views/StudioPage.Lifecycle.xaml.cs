/*
 * Wires the studio page's view models, which are resolved from the service container, to each
 * other and to the XAML controls. Property-change handlers route streaming, recovery, modify-gate,
 * selection and gizmo changes into transform, abilities, history, the onboarding tour tips and the
 * go-live panel. Unsaved scene edits are resent through one lazily built restore trigger per page.
 * Its completion is posted back to the dispatcher and opens or closes a restore notice, which the
 * scene tracker's Recorded event and a re-check on Loaded can later close. Shutdown stops both
 * sync workers before returning the preview-stop task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using Windows.Foundation;
using Windows.UI;
using TELNELIN.App.DesignSystem;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// With IsSourceGrouped and ItemsPath "Items", each element of the source is a group whose
    /// Items property holds the tiles. The constructor points Source at WardrobeGroups and hands
    /// View to the grid.
    /// </summary>
    private readonly CollectionViewSource _groupedWardrobe = new()
    {
        IsSourceGrouped = true,
        ItemsPath = new PropertyPath("Items"),
    };

    internal BoundCollection<WardrobeAssetViewModel> FilteredBases { get; } = new();

    internal BoundCollection<StudioWardrobeGroup> WardrobeGroups { get; } = new();

    /// <summary>
    /// Lookup tables from view-model rows to their TreeViewNode, one table per tree.
    /// </summary>
    private readonly Dictionary<AbilityRowViewModel, TreeViewNode> _abilityNodes = new();
    private readonly Dictionary<BoneNodeViewModel, TreeViewNode> _boneNodes = new();
    private readonly Dictionary<TransformObjectRowViewModel, TreeViewNode> _objectNodes = new();

    public StudioPage()
    {
        // The view models are resolved before InitializeComponent so the properties bound in XAML
        // are already non-null when the markup loads.
        Vm = App.Services.GetRequiredService<PreviewViewModel>();
        Library = App.Services.GetRequiredService<WardrobeLibraryViewModel>();
        Abilities = App.Services.GetRequiredService<AbilitiesViewModel>();
        Transform = App.Services.GetRequiredService<TransformViewModel>();
        History = App.Services.GetRequiredService<HistoryViewModel>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        Viewport.Source = Vm;
        UpdateUploadGate();
        // Gives the view model a delegate through which it can ask the page to show the Unity
        // sign-in UI.
        Vm.UnitySignIn = ShowUnitySignInAsync;
        // The grab sink forwards pointer input to the bridge only while its predicate holds: test
        // mode is on, the editor is streaming and it is not recovering. Transform is the default
        // pointer sink; the TestModeActive branch below swaps between the two.
        _testGrabSink = new PhysBoneGrabPointerSink(
            App.Services.GetRequiredService<IUnityBridgeClient>(),
            () => Vm.TestModeActive && Vm.IsStreaming && !Vm.IsRecovering);
        Viewport.PointerSink = Transform;
        // The category and the MaterialEditorAdvanced setting are passed as lambdas, so they are
        // read at click time. InterfaceStore.Load runs on each evaluation rather than once here.
        _clickPicker = new StudioClickPicker(
            App.Services.GetRequiredService<IUnityBridgeClient>(),
            Vm,
            () => ActiveCategoryKey,
            () => InterfaceStore.Load().MaterialEditorAdvanced);
        // A picked material card is only remembered here; the Customize handler further down
        // brings it into view once the detail view closes. Picked parts are brought into view at
        // once.
        _clickPicker.MaterialPicked += (_, card) =>
        {
            _pickedStyleCard = card;
        };
        _clickPicker.PartPicked += (_, target) => BringPickedIntoView(target);
        Viewport.ClickSink = _clickPicker;
        _groupedWardrobe.Source = WardrobeGroups;
        WardrobeGrid.ItemsSource = _groupedWardrobe.View;
        // Any change to the library items schedules a rebuild instead of rebuilding inline, so a
        // burst of changes does not rebuild once per change.
        Library.Items.CollectionChanged += (_, _) => ScheduleRebuildLibraryViews();
        // Settings are loaded once to seed blendshape auto-adjust, frame rate and post-FX. The
        // toggle is inverted: checked means post-FX is on, so ViewportPostFxOff=true leaves it
        // unchecked.
        var interfaceSettings = InterfaceStore.Load();
        var autoAdjustShapes = interfaceSettings.AutoAdjustBlendshapes;
        Vm.Customize.AutoAdjustShapes = autoAdjustShapes;
        AutoAdjustShapesCheck.IsChecked = autoAdjustShapes;
        Vm.SetFrameRatePreference(interfaceSettings.ViewportFrameRate);
        Vm.SetPostFxQuickOff(interfaceSettings.ViewportPostFxOff);
        PostFxToggle.IsChecked = !interfaceSettings.ViewportPostFxOff;
        // An edit advances the StyleTweak tour step only while the studio detail view is visible;
        // at any other step, or with the detail view hidden, it is ignored.
        Vm.Customize.Edited += (_, _) =>
        {
            if (_tourStep == OnboardingTourStep.StyleTweak
                && Vm.Customize.StudioVisibility == Visibility.Visible)
            {
                TourStyleNextRequested?.Invoke(this, EventArgs.Empty);
            }
        };
        Vm.Customize.AttachmentChanged += (_, _) => Transform.NotifyAttachmentsChanged();
        Vm.Customize.LollipopsAdopted += (_, _) => Transform.NotifyLollipopsChanged();
        Vm.EditorResponded += (_, _) => Abilities.NotifyEditorResponded();
        // The else-if chain runs at most one branch per notification. The separate check at the
        // end then re-aims the tour tip for IsStreaming, CanModify and TestModeActive.
        Vm.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(PreviewViewModel.BackdropColor))
            {
                Viewport.SetBackdrop(Vm.BackdropColor.R, Vm.BackdropColor.G, Vm.BackdropColor.B);
            }
            else if (args.PropertyName == nameof(PreviewViewModel.IsStreaming))
            {
                // The editor counts as online only when streaming and not recovering. For example,
                // IsStreaming=true with IsRecovering=true reports offline.
                var editorOnline = Vm.IsStreaming && !Vm.IsRecovering;
                Transform.BusyReadBudget = Vm.MainThreadStallTimeout;
                Abilities.NotifyEditorAvailability(editorOnline);
                Transform.NotifyEditorAvailability(editorOnline);
                RefreshTransformToolbar();
                RestoreUnsavedSceneEdits();
            }
            else if (args.PropertyName == nameof(PreviewViewModel.IsRecovering) && Vm.IsStreaming)
            {
                Abilities.NotifyEditorAvailability(!Vm.IsRecovering);
                Transform.NotifyEditorAvailability(!Vm.IsRecovering);
                RestoreUnsavedSceneEdits();
            }
            else if (args.PropertyName == nameof(PreviewViewModel.CanModify))
            {
                // Transform sync is suspended whenever modifying is not allowed. The restore
                // trigger is also offered a chance, since its project-id provider requires
                // CanModify.
                Transform.SetSyncSuspended(!Vm.CanModify);
                UpdateModifyGate();
                RestoreUnsavedSceneEdits();
                if (GoLivePanel.Visibility == Visibility.Visible)
                {
                    RefreshGoLivePanel();
                }
            }
            else if (args.PropertyName == nameof(PreviewViewModel.ModifyWhyNot))
            {
                // The block reason feeds both the history gate and abilities sync suspension. The
                // upload gate is recomputed only while the go-live panel is shown.
                History.SetGate(Vm.ModifyBlock);
                Abilities.SetSyncSuspended(Vm.ModifyBlock);
                UpdateModifyGate();
                if (GoLivePanel.Visibility == Visibility.Visible)
                {
                    UpdateUploadGate();
                }
            }
            else if (args.PropertyName == nameof(PreviewViewModel.TestModeActive))
            {
                Viewport.PointerSink = Vm.TestModeActive ? _testGrabSink : Transform;
            }
            else if (args.PropertyName == nameof(PreviewViewModel.SelectedAvatar))
            {
                // History follows the newly selected avatar, which may be null. Any restore notice
                // belonged to the previous project, so it is closed.
                History.Attach(Vm.SelectedAvatar?.Id);
                CloseSceneRestoreNotice();
            }
            else if (
                (args.PropertyName == nameof(PreviewViewModel.LeftGestureIndex)
                    || args.PropertyName == nameof(PreviewViewModel.RightGestureIndex))
                && _tourStep == OnboardingTourStep.TryGesture
                && _tourGestureBaseline is { } baseline)
            {
                // While the view model is busy, the baseline moves to the current indices, so only
                // a change seen when not busy fires the tour. For example, with baseline (0,0), a
                // change to (0,3) while busy makes (0,3) the new baseline; a later (0,4) fires.
                if (Vm.IsBusy)
                {
                    // The wait is not the sender's doing — hold until the gesture lands.
                    _tourGestureBaseline = (Vm.LeftGestureIndex, Vm.RightGestureIndex);
                }
                else if (Vm.LeftGestureIndex != baseline.Left
                    || Vm.RightGestureIndex != baseline.Right)
                {
                    TourGestureTried?.Invoke(this, EventArgs.Empty);
                }
            }

            // A separate if, not part of the chain, so it runs after whichever branch above
            // matched.
            if (args.PropertyName
                is nameof(PreviewViewModel.IsStreaming)
                or nameof(PreviewViewModel.CanModify)
                or nameof(PreviewViewModel.TestModeActive))
            {
                RetargetTourTip();
            }
        };
        // Only the library's busy state matters here; it re-aims the tour tip.
        Library.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(WardrobeLibraryViewModel.IsBusy))
            {
                RetargetTourTip();
            }
        };
        // Abilities changes refresh the go-live panel only while it is visible, and only for
        // dirty, over-budget and budget-text changes.
        Abilities.PropertyChanged += (_, args) =>
        {
            if (
                GoLivePanel.Visibility == Visibility.Visible
                && args.PropertyName
                    is nameof(AbilitiesViewModel.DirtyVisibility)
                        or nameof(AbilitiesViewModel.IsOverBudget)
                        or nameof(AbilitiesViewModel.BudgetText)
            )
            {
                RefreshGoLivePanel();
            }
        };
        // The predicate reports an active gizmo interaction or an ability drag, so history can
        // tell when an interaction is in progress.
        History.SetInteractionGuard(() => Transform.IsInteracting || Abilities.DragActive);
        History.Restored += (_, args) => OnProjectRestored(args);
        History.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(HistoryViewModel.IsBusy))
            {
                // Mirrors history's busy state into the view model as RestoreInProgress.
                Vm.RestoreInProgress = History.IsBusy;
            }
        };
        Transform.TreeRebuilt += (_, _) => RebuildBoneTreeNodes();
        Transform.ObjectsRebuilt += (_, _) => RebuildObjectTreeNodes();
        Abilities.TreeChanged += (_, _) => ReconcileAbilityTreeNodes();
        // Called once directly so an ability tree that already exists gets its nodes before any
        // TreeChanged event.
        ReconcileAbilityTreeNodes();
        Transform.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(TransformViewModel.SelectedBone))
            {
                MirrorBoneSelection();
                // Selecting a bone dismisses the socket-row tour tip if it is open.
                if (TourSocketRowTip.IsOpen)
                {
                    TourSocketRowTip.IsOpen = false;
                }
            }
            else if (args.PropertyName == nameof(TransformViewModel.ScaleModeAvailable))
            {
                RefreshTransformToolbar();
            }
            else if (
                args.PropertyName
                is nameof(TransformViewModel.SocketEditVisibility)
                    or nameof(TransformViewModel.SocketSettingsVisibility)
                    or nameof(TransformViewModel.SocketModeVisibility)
            )
            {
                EvaluateSocketTips();
            }
            else if (args.PropertyName == nameof(TransformViewModel.SelectedObject))
            {
                MirrorObjectSelection();
            }
            else if (
                args.PropertyName
                is nameof(TransformViewModel.GizmoMode)
                    or nameof(TransformViewModel.GizmoSpace)
                    or nameof(TransformViewModel.GizmoPivot)
            )
            {
                // A mode, space or pivot change both updates the toolbar and sends the choice to
                // the editor.
                MirrorGizmoChoice();
                SendGizmoChoice();
            }
            else if (args.PropertyName == nameof(TransformViewModel.SurfaceOptions)
                && Transform.GizmoMode == BridgeGizmoMode.Surface)
            {
                // Surface options are only resent while the gizmo mode is Surface; in other modes
                // the change is not sent.
                SendGizmoChoice();
            }
            else if (args.PropertyName == nameof(TransformViewModel.ModalStatus))
            {
                MirrorGizmoChoice();
                RefreshModalReadout();
            }
            else if (
                args.PropertyName == nameof(TransformViewModel.DirtyVisibility)
                && GoLivePanel.Visibility == Visibility.Visible
            )
            {
                RefreshGoLivePanel();
            }
        };
        // Pushes the view model's starting gizmo choice to both the toolbar and the editor,
        // because the handler above only reacts to later changes.
        MirrorGizmoChoice();
        SendGizmoChoice();
        Transform.ViewportSelectionChanged += (_, args) =>
        {
            // Viewport selection is forwarded only while the transform category is active. Null
            // markers become BridgeViewportMarkerSet.None, and the call is not awaited.
            if (ActiveCategoryKey == "transform")
            {
                Vm.SetViewportSelectionAsync(args.Path, args.Markers ?? BridgeViewportMarkerSet.None).FireAndForget("viewport selection");
            }
        };
        Vm.Customize.PropertyChanged += (_, args) =>
        {
            // Leaving the detail view brings a card picked meanwhile into view.
            if (args.PropertyName == nameof(CustomizePanelViewModel.Studio)
                && Vm.Customize.Studio is null
                && _pickedStyleCard is { } card)
            {
                _pickedStyleCard = null;
                BringPickedIntoView(card);
            }
        };
        PanelScroll.ViewChanged += OnSocketTipViewChanged;
        TitleText.Text = _strings["AppTitle"];
        NameRailForAutomation();
        // The backdrop is applied directly because the BackdropColor branch above only reacts to
        // later changes.
        Vm.SetStageNightColor(ThemeSettings.StageNightColor);
        Viewport.SetBackdrop(Vm.BackdropColor.R, Vm.BackdropColor.G, Vm.BackdropColor.B);
        ApplyPopupThemes();
        ThemeSettings.Changed += (_, _) =>
        {
            Vm.SetStageNightColor(ThemeSettings.StageNightColor);
            ApplyPopupThemes();
        };
        // The page opens on the wardrobe category with the full-body camera preset marked.
        SetCategory(RailWardrobe);
        SetPresetVisual(PresetFullButton);
        Unloaded += (_, _) => HideTourTips();

        // The tracker is resolved once. Loaded detaches before attaching, so repeated Loaded
        // events never double-subscribe, and Unloaded detaches again.
        var sceneTracker = App.Services.GetRequiredService<UnsavedSceneTracker>();
        Loaded += (_, _) =>
        {
            sceneTracker.Recorded -= OnSceneSyncRecorded;
            sceneTracker.Recorded += OnSceneSyncRecorded;
            RecheckSceneRestoreNotice();
        };
        Unloaded += (_, _) => sceneTracker.Recorded -= OnSceneSyncRecorded;
    }

    public PreviewViewModel Vm { get; }
    public WardrobeLibraryViewModel Library { get; }
    public AbilitiesViewModel Abilities { get; }
    public TransformViewModel Transform { get; }
    public HistoryViewModel History { get; }

    // ITitleBarHost
    public UIElement? TitleBarDragRegion => TitleBarArea;

    public void SetPresenting(bool presenting) => Viewport.IsPaused = !presenting;
    public event EventHandler? HomeRequested;
    public event EventHandler? AppSettingsRequested;
    public event EventHandler? LibraryRequested;

    /// <summary>
    /// Null when no avatar is selected.
    /// </summary>
    public Guid? ActiveProjectId => Vm.SelectedAvatar?.Id;
    public string? ActiveProjectName => Vm.SelectedAvatar?.Name;

    /// <summary>
    /// Combines the view model's busy state with the editor busy tracker. IsProjectLoading is true
    /// for any block other than None.
    /// </summary>
    public ProjectLeaveBlock LeaveBlock => ProjectLeaveGate.Of(
        Vm.IsBusy,
        App.Services.GetRequiredService<IEditorBusyTracker>().IsBusy);

    public bool IsProjectLoading => LeaveBlock != ProjectLeaveBlock.None;

    public Task CloseProjectAsync() => Vm.CloseProjectAsync();

    // Every hand-off into the editor — opening a project, bringing the stage
    // back up — offers the sidecar whatever was saved unsent, so an edit made
    // while no editor stream existed reaches it.
    private void RestoreUnsavedSceneEdits()
    {
        // Run may return null, in which case nothing is started.
        SceneRestoreTrigger.Run()?.FireAndForget("unsaved scene restore");
    }

    // One coordinator per page: the caller-side trigger folds the foreground and
    // level triggers into a single attempt stream so a resume and an editor
    // restart cannot resend the same snapshot together.
    private UnsavedSceneRestoreTrigger SceneRestoreTrigger =>
        _sceneRestoreTrigger ??= NewSceneRestoreTrigger();

    /// <summary>
    /// The provider yields null, so nothing is sent, when the app has ended, the editor is not
    /// streaming, it is recovering or modifying is blocked. Otherwise it yields the selected
    /// avatar's id, which itself may be null. Actions and the Completed result are posted through
    /// DispatcherQueue, so OnSceneRestoreCompleted runs on the UI thread.
    /// </summary>
    private UnsavedSceneRestoreTrigger NewSceneRestoreTrigger()
    {
        var restore = new UnsavedSceneRestoreTrigger(
            App.Services.GetRequiredService<UnsavedSceneRestore>(),
            () => UiLifetime.App.HasEnded
                  || !Vm.IsStreaming
                  || Vm.IsRecovering
                  || !Vm.CanModify
                  ? null
                  : Vm.SelectedAvatar?.Id,
            action => DispatcherQueue.TryEnqueue(() => action()));
        restore.Completed += (projectId, result) => DispatcherQueue.TryEnqueue(
            () => OnSceneRestoreCompleted(projectId, result));
        return restore;
    }

    // A result for a project that is no longer selected is dropped; one that
    // leaves nothing to report closes the notice.
    private void OnSceneRestoreCompleted(Guid projectId, UnsavedSceneRestoreResult result)
    {
        if (UiLifetime.App.HasEnded || Vm.SelectedAvatar?.Id != projectId)
        {
            return;
        }

        // The project id and pending snapshot are kept so OnSceneSyncRecorded and
        // RecheckSceneRestoreNotice can later compare the stored record against them. Pending is
        // dereferenced with ! on this path.
        if (result.ShowsNotice)
        {
            _sceneRestoreNotice = new SceneRestoreNoticeState(projectId, result.Pending!);
            SceneRestoreNotice.IsOpen = true;
            return;
        }

        CloseSceneRestoreNotice();
    }

    // The sidecar acknowledging the working record — from a send, a resend, or a
    // restore that outran the coordinator's own completion signal — is the one
    // place every path agrees the reading is stale.
    private void OnSceneSyncRecorded(AvatarProject record)
    {
        // The notice closes only when it belongs to the recorded project and that record is no
        // longer pending against the kept snapshot. Closing is posted to the dispatcher so it
        // happens on the UI thread.
        if (_sceneRestoreNotice is { ProjectId: var projectId, Pending: var pending } notice
            && projectId == record.Id
            && !UnsavedSceneRestore.IsStillPending(record, pending))
        {
            DispatcherQueue.TryEnqueue(CloseSceneRestoreNotice);
        }
    }

    // Entering the page re-reads the stored record, so a change recorded
    // while this page could not hear about it is not announced.
    private void RecheckSceneRestoreNotice()
    {
        // With no notice open there is nothing to re-check.
        if (_sceneRestoreNotice is not { } notice)
        {
            return;
        }

        var project = App.Services.GetRequiredService<IAvatarProjectRepository>()
            .Find(notice.ProjectId);
        // A project that can no longer be found also closes the notice.
        if (project is null || !UnsavedSceneRestore.IsStillPending(project, notice.Pending))
        {
            CloseSceneRestoreNotice();
        }
    }

    private void CloseSceneRestoreNotice()
    {
        // The state is cleared before the ended check, so later checks see no notice even during
        // teardown.
        _sceneRestoreNotice = null;
        // The platform can run Closed while it tears this page down.
        if (!UiLifetime.App.HasEnded)
        {
            SceneRestoreNotice.IsOpen = false;
        }
    }

    /// <summary>
    /// The sync workers are stopped before the preview stop begins. The returned task is the
    /// preview stop alone.
    /// </summary>
    public Task ShutdownAsync()
    {
        // Cancel the sync-loop workers so none holds the UI thread past app
        // teardown; both workers exit on their next backoff cancellation check.
        Abilities.StopSyncForClose();
        Transform.StopSyncForClose();
        return Vm.StopPreviewAsync();
    }

    private void RefreshStageHeader(AvatarProject project)
    {
        // Skips the update once the app has ended.
        if (UiLifetime.App.Ended("stageHeader"))
        {
            return;
        }

        StageHeaderName.Text = project.Name;
        // A non-empty base name is formatted into the meta line; a null or empty one shows the
        // no-base text.
        StageHeaderMeta.Text = project.BaseInstanceName is { Length: > 0 } baseName
            ? _strings.Format("Studio_BaseMetaFormat", baseName)
            : _strings["Studio_NoBaseMeta"];
    }

    /// <summary>
    /// Appends "/Text" to a uid, the same resource key an x:Uid uses for the Text property, so
    /// automation names match the visible labels.
    /// </summary>
    private string UidText(string uid) => _strings[uid + "/Text"];

    /// <summary>
    /// Rail buttons reuse their label resources. The camera, turntable, lighting and post-FX
    /// controls get dedicated automation strings. The lighting buttons and the post-FX toggle also
    /// get tooltips, and the post-FX tooltip uses its own key.
    /// </summary>
    private void NameRailForAutomation()
    {
        AutomationProperties.SetName(RailHome, UidText("Studio_RailHomeText"));
        AutomationProperties.SetName(RailBase, UidText("Studio_RailBaseText"));
        AutomationProperties.SetName(RailWardrobe, UidText("Studio_RailWardrobeText"));
        AutomationProperties.SetName(RailStyle, UidText("Studio_RailStyleText"));
        AutomationProperties.SetName(RailMorph, UidText("Studio_RailMorphText"));
        AutomationProperties.SetName(RailPhysics, UidText("Studio_RailPhysicsText"));
        AutomationProperties.SetName(RailEquipped, UidText("Studio_RailEquippedText"));
        AutomationProperties.SetName(RailAbilities, UidText("Studio_RailAbilitiesText"));
        AutomationProperties.SetName(RailTransform, UidText("Studio_RailTransformText"));
        AutomationProperties.SetName(RailTryIt, UidText("Studio_RailTryItText"));
        AutomationProperties.SetName(RailGoLive, UidText("Studio_RailGoLiveText"));
        AutomationProperties.SetName(RailAppSettings, UidText("Studio_RailAppText"));
        AutomationProperties.SetName(PresetFullButton, _strings["Studio_CameraFullAutomationName"]);
        AutomationProperties.SetName(PresetFaceButton, _strings["Studio_CameraFaceAutomationName"]);
        AutomationProperties.SetName(PresetFeetButton, _strings["Studio_CameraFeetAutomationName"]);
        AutomationProperties.SetName(TurntableToggle, _strings["Studio_TurntableAutomationName"]);
        AutomationProperties.SetName(LightingPresetButton, _strings["Studio_LightingPresetAutomationName"]);
        ToolTipService.SetToolTip(LightingPresetButton, _strings["Studio_LightingPresetAutomationName"]);
        AutomationProperties.SetName(LightingEditButton, _strings["Studio_LightingEditAutomationName"]);
        ToolTipService.SetToolTip(LightingEditButton, _strings["Studio_LightingEditAutomationName"]);
        AutomationProperties.SetName(PostFxToggle, _strings["Studio_PostFxAutomationName"]);
        ToolTipService.SetToolTip(PostFxToggle, _strings["Studio_PostFxToolTip"]);
    }

    private void OnHomeClick(object sender, RoutedEventArgs e) => HomeRequested?.Invoke(this, EventArgs.Empty);

    private void OnAppSettingsClick(object sender, RoutedEventArgs e) => AppSettingsRequested?.Invoke(this, EventArgs.Empty);

    private void OnOpenLibraryClick(object sender, RoutedEventArgs e) => LibraryRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// The sender is cast to ToggleButton, so only toggle buttons can be wired to this handler.
    /// </summary>
    private void OnRailClick(object sender, RoutedEventArgs e) => SetCategory(
        (ToggleButton)sender);

    public void ShowWardrobePanel() => SetCategory(RailWardrobe);

    // The selection waits until the rig has been read.
    private void ShowTransformSocket(string socketPath)
    {
        // The category switches first; the socket selection is applied once the rig has been read.
        SetCategory(RailTransform);
        Transform.SelectByPathWhenRead(socketPath);
    }

    public event EventHandler? TourSkipRequested;
    public event EventHandler? TourStyleNextRequested;
    public event EventHandler? TourAutoSaveNextRequested;
    public event EventHandler? TourGestureTried;
    public event EventHandler? TourToggleTried;
    public event EventHandler? TourCameraNextRequested;
    public event EventHandler? TourGoLiveNextRequested;
    public event EventHandler? TourFinishRequested;

    // Named by the host, which knows the tour's sample assets.
    public void SetTourSampleAssets(Guid? baseAssetId, Guid? outfitAssetId)
    {
        // Either id may be null.
        _tourBaseAssetId = baseAssetId;
        _tourOutfitAssetId = outfitAssetId;
    }
}
