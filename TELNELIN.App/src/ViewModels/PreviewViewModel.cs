/*
 * Runs the Unity viewport preview for the selected avatar project. It starts the tracked editor,
 * asks the bridge to stream the viewport into a ring that a ViewportFrameReader reads, and keeps
 * that stream alive with a watchdog that ends recovery, resends owed follow-ups and retries stage
 * retargets. Around that core sit several features: compile-failure offers that repair, remove or
 * take off a culprit and then restart; a try-it test mode with a polled expressions menu, gestures
 * and radials; and the backdrop and lighting-preset editors. Camera, backdrop, lighting and radial
 * changes each pass through a latest-value slot and one pump guarded by an Interlocked flag, so
 * one bridge call per kind is in flight. Settings, backdrop, lighting body, turntable, overlay and
 * gizmo live in fields so a stream start can send them again, while IsBusy, _streamLifetime and
 * _testTransition decide which public operations may run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Lighting;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>Drives the Unity viewport preview. The avatar behind the stage comes from the open
/// project.</summary>
public sealed partial class PreviewViewModel : BoundObject, IViewportFrameSource
{
    /// <summary>
    /// Speed sent to the bridge when the turntable is on. SetTurntableAsync sends zero to stop it,
    /// and a stream start resends this speed as the Turntable follow-up.
    /// </summary>
    private const double TurntableDegreesPerSecond = 30;

    /// <summary>
    /// Gap between the watchdog's status polls. Each round waits this long before asking, so the
    /// first check comes two seconds after the stream starts.
    /// </summary>
    private static readonly TimeSpan WatchdogInterval = TimeSpan.FromSeconds(2);

    /// <summary>Panel resizes arrive continuously while dragged, so only the size the panel settles on
    /// is sent.</summary>
    private static readonly TimeSpan ResizeDebounce = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Regular gap between thumbnail captures while a stream runs. An avatar without a capture yet
    /// waits FirstCaptureSettle instead, until one capture succeeds.
    /// </summary>
    private static readonly TimeSpan ThumbnailRefreshInterval = TimeSpan.FromMinutes(5);

    /// <summary>While the avatar has no saved picture yet, the first capture comes in far sooner than
    /// the regular refresh.</summary>
    private static readonly TimeSpan FirstCaptureSettle = TimeSpan.FromSeconds(20);

    /// <summary>What one close spends at most on the final capture.</summary>
    private static readonly TimeSpan CloseCaptureBudget = TimeSpan.FromSeconds(15);

    /// <summary>How often the try-it menu is re-read while it is open.</summary>
    private static readonly TimeSpan TestMenuPollInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>A slider the user touched within this gap owns its value over a live read.</summary>
    private const long RadialInputQuietMs = 1500;

    /// <summary>
    /// Services and collaborators are held for the view model's whole lifetime. None of them is
    /// disposed or replaced here.
    /// </summary>
    private readonly IAvatarProjectRepository _projects;
    private readonly IUnityEditorHost _editorHost;
    private readonly IUnityBridgeClient _bridge;
    private readonly IAvatarTestService _testService;
    private readonly IEditorBusyTracker _editorBusy;
    private readonly IAvatarThumbnailService _thumbnails;
    /// <summary>
    /// Holds the stage text shown while IsBusy is set. ReportStage writes it together with
    /// StatusText, OnIsBusyChanged switches it on and off, and the busy, modify and test why-not
    /// texts read it.
    /// </summary>
    private readonly BusyStage _busyStage = new();
    private readonly ILocalizedStrings _strings;
    private readonly IProjectDoctor _projectDoctor;
    private readonly ISessionJournal _journal;
    private readonly IUnityLicenseProbe _license;
    private readonly OpenProjectTracker _openProject;
    private readonly IWardrobeService _wardrobe;
    /// <summary>
    /// Dispatcher queue of the constructing thread. Post and NoteOptionalPackages use it to run
    /// property updates back on that thread.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;
    /// <summary>
    /// The culprit behind the current compile offer, or null when no offer names one.
    /// RepairableCompileCulprit, RemovableCompileCulprit and TakeOffCompileCulprit each read it by
    /// kind or flag, so clearing it withdraws all three actions.
    /// </summary>
    private CompileCulprit? _compileCulprit;
    /// <summary>
    /// Embedded package ids the current offer would remove. OfferEmbeddedPackageRemoval fills it,
    /// RemoveEmbeddedPackagesAndRetryAsync works through it, and ClearCompileOffer empties it.
    /// </summary>
    private IReadOnlyList<string> _compileRemovable = Array.Empty<string>();
    /// <summary>
    /// Editor session from the last successful StartAsync. CloseProjectAsync drops it, and
    /// TrackedEditorIsDeadAsync and MainThreadStallTimeout read it.
    /// </summary>
    private UnityEditorSession? _session;
    /// <summary>
    /// Lifetime of the current stream. It is set at the very start of StartPreviewAsync, so it is
    /// non-null during a start in progress too. TearDownStreamAsync cancels it, which ends the
    /// watchdog and thumbnail loops started with its token. StopPreviewAsync uses its presence to
    /// tell whether there is anything to stop.
    /// </summary>
    private CancellationTokenSource? _streamLifetime;
    /// <summary>
    /// Scene object the stream is pointed at. StageRealign.Target recomputes it when a start begins
    /// and when the stored project is re-read.
    /// </summary>
    private string? _targetObjectName;
    /// <summary>
    /// Holds a stop-and-restart request for when the stage root is replaced. RetargetStreamAsync
    /// carries a request out directly, and the watchdog's OnAnsweredStatusAsync can carry it out
    /// later. TearDownStreamAsync clears it.
    /// </summary>
    private readonly StreamRetargeter _retarget = new();

    /// <summary>The last handshake answered during a stream start. Null until Hello answered.</summary>
    private BridgeHello? _startHello;

    /// <summary>True from a start that is still preparing until recovery ends.</summary>
    private volatile bool _streamPreparing;

    /// <summary>Optional follow-ups the started stream has not confirmed yet, by
    /// <see cref="StreamFollowUp"/>.</summary>
    private int _pendingFollowUps;

    /// <summary>Set while the stream is being taken down on purpose — entering or leaving the test.</summary>
    private volatile bool _testTransition;

    /// <summary>The stop of a stream whose avatar selection changed, awaited before the next start.</summary>
    private Task? _pendingStreamStop;

    /// <summary>
    /// Set when the customize panel was asked to open while CanModify was false. OnCanModifyChanged
    /// opens the panel once modification is allowed again.
    /// </summary>
    private bool _customizeOpenDeferred;
    /// <summary>
    /// Raised by ResetGestureSelections, so putting both gesture pickers back to 0 sends no gesture
    /// to the editor.
    /// </summary>
    private bool _suppressGestureEvents;
    /// <summary>
    /// Guard for the radial pump: 1 while PumpRadialsAsync runs, 0 otherwise. It is swapped with
    /// Interlocked so only one pump sends radial values.
    /// </summary>
    private int _radialPumpRunning;
    /// <summary>
    /// Cancel source of the running menu poll. PollTestMenuAsync publishes it, and StopTestMenuPoll
    /// cancels it and clears the field.
    /// </summary>
    private CancellationTokenSource? _testMenuPoll;
    /// <summary>
    /// True while ApplyLiveStates copies editor values into the rows. QueueRadial ignores slider
    /// changes during that time, so a live read is not echoed back to the editor as user input.
    /// </summary>
    private bool _applyingLiveMenu;
    /// <summary>
    /// Camera deltas gathered since the pump last drained them, guarded by _inputGate. Yaw, pitch
    /// and pan add up, while zoom is kept separately in _pendingZoom and multiplies.
    /// </summary>
    private double _pendingYaw;
    private double _pendingPitch;
    private double _pendingPanX;
    private double _pendingPanY;
    /// <summary>
    /// Guard for the camera pump, 0 or 1, so at most one PumpCameraAsync runs.
    /// </summary>
    private int _pumpRunning;
    /// <summary>
    /// Bumped on every change to the viewport's framing: camera moves, panel resizes, presets,
    /// turntable switches and stream starts. It is read through CameraRevision with Interlocked.
    /// </summary>
    private long _cameraRevision;
    /// <summary>
    /// Overlay selection, kept so a stream start can resend it as the Overlay follow-up. It goes
    /// with _overlayMarkers and a slot that is kept only while a path is set.
    /// </summary>
    private string? _overlayPath;
    private int? _overlaySlot;
    /// <summary>
    /// Gizmo state. Any mode other than None makes NonDefaultFollowUps include Gizmo, so each
    /// stream start sends it again with the stored space, surface and pivot.
    /// </summary>
    private BridgeGizmoMode _gizmoMode;
    private BridgeGizmoSpace _gizmoSpace;
    private BridgeSurfaceOptions? _gizmoSurface;
    private BridgeGizmoPivot? _gizmoPivot;
    /// <summary>
    /// Replaced on each RequestResolution, after the previous source is cancelled, so only the last
    /// size within the debounce window reaches the editor.
    /// </summary>
    private CancellationTokenSource? _resizeDebounce;
    /// <summary>
    /// Cancel source of a test start in progress. CancelTestStart cancels it, and
    /// EnterTestModeAsync clears it when it finishes.
    /// </summary>
    private CancellationTokenSource? _testStartCancel;
    /// <summary>
    /// Last panel size in physical pixels. It is kept so a frame-rate change can recompute the
    /// stream size, and stays 0 until the first RequestResolution.
    /// </summary>
    private int _panelWidth;
    private int _panelHeight;

    /// <summary>True after the sign-in prompt was answered, so the start it resumes does not ask again.</summary>
    private bool _signInJustAnswered;

    /// <summary>
    /// Last frame rate the view reported through ReportPresentedFps.
    /// </summary>
    private double _presentedFps;

    /// <summary>The newest backdrop color waiting for the pump.</summary>
    private string? _pendingBackdrop;

    /// <summary>
    /// Guard for the backdrop pump, 0 or 1.
    /// </summary>
    private int _backdropPumpRunning;
    /// <summary>
    /// Set once by InitializeLighting from the constructor. Every member that reads _lightingEditor
    /// with the ! operator depends on that.
    /// </summary>
    private LightingPresetLibraryService? _lightingPresets;
    private LightingPresetEditor? _lightingEditor;
    /// <summary>
    /// Newest lighting body not yet sent by the pump. StartStreamAsync and ResendLightingAsync
    /// clear it because they send _lightingBody themselves.
    /// </summary>
    private BridgeViewportLighting? _pendingLighting;
    /// <summary>
    /// Guard for the lighting pump, 0 or 1.
    /// </summary>
    private int _lightingPumpRunning;

    /// <summary>True while the editor's draft is being copied into the controls, so their change
    /// handlers do not count as edits.</summary>
    private bool _loadingLighting;

    /// <summary>Value of the transient quick switch, not of the saved preset.</summary>
    private bool _postFxOff;

    /// <summary>
    /// Optional hold that reports play-mode state. When present, its Changed event drives the
    /// play-mode notice.
    /// </summary>
    private readonly PlayModeHold? _playModeHold;
    /// <summary>
    /// Created lazily by the Notice property on first use.
    /// </summary>
    private PlayModeNotice? _playModeNotice;

    /// <summary>
    /// Latest menu tree read from the editor. RebuildTestMenu flattens it into TestMenuItems.
    /// </summary>
    private IReadOnlyList<BridgeTestMenuItem> _testMenuRoot = Array.Empty<BridgeTestMenuItem>();
    /// <summary>
    /// Row view models keyed by menu address. Rows are reused across rebuilds, so open, checked and
    /// slider state survive a fold or unfold. The cache is emptied when a new menu is loaded and
    /// when test mode ends.
    /// </summary>
    private readonly Dictionary<string, TestMenuItemViewModel> _testItemCache = new(StringComparer.Ordinal);
    /// <summary>
    /// Addresses of expanded sub-menus. A row created later starts expanded when its address is in
    /// this set.
    /// </summary>
    private readonly HashSet<string> _expandedTestAddresses = new(StringComparer.Ordinal);
    /// <summary>
    /// Guards _pendingRadials between the UI thread and the radial pump.
    /// </summary>
    private readonly Lock _radialGate = new();
    /// <summary>
    /// Latest normalized amount per radial address. Several moves of one slider collapse into one
    /// call carrying the newest value.
    /// </summary>
    private readonly Dictionary<string, double> _pendingRadials = new(StringComparer.Ordinal);
    /// <summary>
    /// Guards the five pending camera fields between the gesture handlers and the camera pump.
    /// </summary>
    private readonly Lock _inputGate = new();
    /// <summary>
    /// Pending zoom factor. The value 1 means no zoom change, and the pump resets it to 1 after
    /// each drain.
    /// </summary>
    private double _pendingZoom = 1;
    private BridgeViewportMarkerSet _overlayMarkers = BridgeViewportMarkerSet.None;
    /// <summary>
    /// Stream size asked of the editor, derived by RequestResolution. It stays 1280x720 until the
    /// first panel size arrives.
    /// </summary>
    private int _desiredWidth = 1280;
    private int _desiredHeight = 720;
    /// <summary>
    /// Frame-rate plan resolved from the "60" preference until SetFrameRatePreference replaces it.
    /// It supplies MaxFps and the resolution class height used to scale the stream.
    /// </summary>
    private ViewportFrameRatePlan _framePlan = ViewportFrameRatePolicy.Resolve("60");

    /// <summary>The backdrop currently shown.</summary>
    private string _backdropChoice = "stage-night";

    /// <summary>The last lighting body delivered to the stream; a start resends it.</summary>
    private BridgeViewportLighting _lightingBody = BridgeViewportLighting.Scene;

    /// <summary>The open project's own backdrop, underlying any preset that brings none.</summary>
    private string _projectBackdrop = "stage-night";

    /// <summary>
    /// Wires the services and builds the fixed parts of the view: backdrop swatches, the first
    /// backdrop, the lighting editor and eight gesture names. It must run on a thread that has a
    /// DispatcherQueue, because Post and NoteOptionalPackages later go through the queue captured
    /// here.
    /// </summary>
    public PreviewViewModel(
        IAvatarProjectRepository projects,
        IUnityEditorHost editorHost,
        IUnityBridgeClient bridge,
        IAvatarTestService testService,
        IEditorBusyTracker editorBusy,
        IAvatarThumbnailService thumbnails,
        CustomizePanelViewModel customize,
        ILocalizedStrings strings,
        IProjectDoctor projectDoctor,
        ISessionJournal journal,
        LightingPresetLibraryService lightingPresets,
        IUnityLicenseProbe license,
        OpenProjectTracker openProject,
        IWardrobeService wardrobe,
        PlayModeHold? playModeHold = null)
    {
        // The partial properties get non-null values before any handler reads them.
        LightingPresetName = string.Empty;
        LightingIsBuiltIn = true;
        PlayModeNoticeText = string.Empty;
        _wardrobe = wardrobe;
        _projects = projects;
        _editorHost = editorHost;
        _bridge = bridge;
        _testService = testService;
        _editorBusy = editorBusy;
        _thumbnails = thumbnails;
        Customize = customize;
        _strings = strings;
        _projectDoctor = projectDoctor;
        _journal = journal;
        _license = license;
        _openProject = openProject;
        _dispatcher = DispatcherQueue.GetForCurrentThread();
        _playModeHold = playModeHold;
        // With a hold present, its changes are posted to the dispatcher and refresh the play-mode
        // notice.
        if (playModeHold is not null)
        {
            playModeHold.Changed += OnPlayModeHoldChanged;
        }

        // Swatches follow the order of StudioBackgrounds.SwatchIds. BackdropNameKey throws for any
        // id outside its five known ones, so that list and that switch must agree. Index 0 is
        // treated elsewhere as the stage-night swatch.
        Backdrops = [.. StudioBackgrounds.SwatchIds.Select(id =>
            new BackdropSwatch(id, strings[BackdropNameKey(id)], FixedBackdropColor(id)))];
        // Runs after Backdrops exists, because ApplyBackdrop looks colors up in it. With no stream
        // yet, only the color and the swatch selection change.
        ApplyBackdrop("stage-night");
        // Creates the preset editor and copies its draft into the lighting controls. Nothing is
        // sent to a viewport yet.
        InitializeLighting(lightingPresets);

        // Names come from the keys Preview_Gesture0 through Preview_Gesture7. The index picked in
        // the UI is the gesture number passed to SetGestureAsync.
        GestureNames = [.. Enumerable.Range(0, 8).Select(i => strings["Preview_Gesture" + i.ToString()])];
    }

    public BoundCollection<AvatarProject> Avatars { get; } = new();
    public BoundCollection<TestMenuItemViewModel> TestMenuItems { get; } = new();
    public BoundCollection<LightingPresetRow> LightingPresets { get; } = new();

    public IReadOnlyList<BackdropSwatch> Backdrops { get; }

    /// <summary>
    /// A new selection runs OnSelectedAvatarChanged. That handler resets panels, loads the
    /// project's lighting, and stops any running test and stream.
    /// </summary>
    [ObservableProperty] private AvatarProject? _selectedAvatar;

    [ObservableProperty]
    public partial Windows.UI.Color BackdropColor { get; private set; }

    [ObservableProperty] private bool _isStreaming;
    [ObservableProperty] private bool _isRecovering;

    public event EventHandler? EditorResponded;

    /// <summary>
    /// Changing it also raises RetryOfferEnabled and, through OnIsBusyChanged, the start, test and
    /// modify gates.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(RetryOfferEnabled))] private bool _isBusy;
    [ObservableProperty] private string _statusText = string.Empty;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CompileOfferVisibility))]
    private string _compileOfferText = string.Empty;

    /// <summary>
    /// The compile offer shows whenever it has any text, whichever action flag goes with it.
    /// </summary>
    public Visibility CompileOfferVisibility => CompileOfferText.Length > 0
        ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CompileRemoveVisibility), nameof(RetryOfferVisibility))]
    private bool _compileRemoveOffered;

    public Visibility CompileRemoveVisibility => CompileRemoveOffered
        ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CompileShowVisibility))]
    private bool _compileShowOffered;

    public Visibility CompileShowVisibility => CompileShowOffered
        ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CompileRepairVisibility))]
    private bool _compileRepairOffered;

    public Visibility CompileRepairVisibility => CompileRepairOffered
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The pinned package Repair-and-retry reinstalls.</summary>
    public CompileCulprit? RepairableCompileCulprit
        => _compileCulprit is { Kind: "pinnedPackage" } culprit ? culprit : null;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CompileTakeOffVisibility), nameof(RetryOfferVisibility))]
    private bool _compileTakeOffOffered;

    public Visibility CompileTakeOffVisibility => CompileTakeOffOffered
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The culprit Remove-and-retry takes off.</summary>
    public CompileCulprit? RemovableCompileCulprit
        => _compileCulprit is { Removable: true } culprit ? culprit : null;

    /// <summary>The catalog item Take off and retry takes off and strips.</summary>
    public CompileCulprit? TakeOffCompileCulprit
        => _compileCulprit is { TakeOff: true } culprit ? culprit : null;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(RetryOfferVisibility), nameof(RetryOfferEnabled))]
    private bool _retryOffered;

    /// <summary>
    /// Retry is hidden while a remove or take-off offer is shown. RetryOfferEnabled still follows
    /// IsBusy.
    /// </summary>
    public Visibility RetryOfferVisibility => RetryOffered && !CompileRemoveOffered && !CompileTakeOffOffered
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Enabled only when a retry is offered and nothing is running. RetryPreviewAsync checks the
    /// same value before it starts.
    /// </summary>
    public bool RetryOfferEnabled => !IsBusy && RetryOffered;

    /// <summary>
    /// Text for why busy-gated controls are grayed. It is built from the busy flag and the current
    /// stage text.
    /// </summary>
    public string BusyWhyNot => ReasonText.Of(StudioWhyNot.WhileBusy(IsBusy, _busyStage.Text), _strings);

    /// <summary>Small readout for the machine controls — render target, frame rate, drops.</summary>
    [ObservableProperty] private string _diagnosticsText = string.Empty;

    /// <summary>Whether readback is carrying the frames instead of the shared-memory publish.</summary>
    [ObservableProperty] private bool _syncFallbackActive;

    [ObservableProperty] private bool _turntableOn;

    /// <summary>Test mode: the built avatar running on the same stage, controlled by the toggles and an
    /// expressions menu.</summary>
    [ObservableProperty] private bool _testModeActive;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(TestStartCancelVisibility))] private bool _testStartInProgress;

    public Visibility TestStartCancelVisibility => TestStartInProgress ? Visibility.Visible : Visibility.Collapsed;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(TestStartErrorVisibility))]
    private string _testStartErrorText = string.Empty;

    public Visibility TestStartErrorVisibility => string.IsNullOrEmpty(TestStartErrorText)
        ? Visibility.Collapsed
        : Visibility.Visible;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(TestStartWardrobeVisibility))]
    private MissingFileItem? _testStartWardrobeItem;

    public Visibility TestStartWardrobeVisibility => TestStartWardrobeItem is null
        ? Visibility.Collapsed
        : Visibility.Visible;

    [ObservableProperty] private int _leftGestureIndex;
    [ObservableProperty] private int _rightGestureIndex;

    public IReadOnlyList<string> GestureNames { get; }

    public CustomizePanelViewModel Customize { get; }

    [ObservableProperty] private bool _customizePanelActive;

    /// <summary>
    /// Editing is allowed exactly when ModifyBlock is null.
    /// </summary>
    public bool CanModify => ModifyBlock is null;

    /// <summary>
    /// StudioWhyNot.Modify weighs the busy state and stage, a restore in progress and test mode,
    /// and returns the blocking reason or null. ModifyWhyNot turns that reason into text.
    /// </summary>
    internal ReasonKey? ModifyBlock => StudioWhyNot.Modify(IsBusy, _busyStage.Text, RestoreInProgress, TestModeActive);
    public string ModifyWhyNot => ReasonText.Of(ModifyBlock, _strings);

    [ObservableProperty] private bool _restoreInProgress;

    public Visibility CustomizePanelVisibility => CustomizePanelActive ? Visibility.Visible : Visibility.Collapsed;

    public ViewportFrameReader? Reader { get; private set; }

    /// <summary>
    /// Start needs no running work, no stream and a previewable selection. The same conditions
    /// appear as the early return of StartPreviewAsync.
    /// </summary>
    public bool CanStart => !IsBusy && !IsStreaming && SelectedAvatarIsPreviewable;

    /// <summary>Why the try-it control is grayed — blocked and offered, never hidden.</summary>
    public bool CanTest => TestBlock is null;

    public string TestWhyNot => ReasonText.Of(TestBlock, _strings);

    /// <summary>
    /// Null when the try-it control can be used. Otherwise it holds the first blocking reason
    /// StudioWhyNot.Test finds among selection, previewability, busy state, restore and test mode.
    /// </summary>
    private ReasonKey? TestBlock => StudioWhyNot.Test(
        SelectedAvatar is not null, SelectedAvatarIsPreviewable,
        IsBusy, _busyStage.Text, RestoreInProgress, TestModeActive);

    public Visibility StartVisibility => IsStreaming ? Visibility.Collapsed : Visibility.Visible;
    public Visibility RecoveryOverlayVisibility => IsRecovering ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The ceiling a main-thread freeze takes before the editor is called dead. Falls back to
    /// the launcher's own default when no session is running yet.</summary>
    public TimeSpan MainThreadStallTimeout => _session?.MainThreadStallTimeout
        ?? new UnityLaunchOptions().MainThreadStallTimeout;

    public Visibility StopVisibility => IsStreaming ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ControlsVisibility => IsStreaming ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TestPanelVisibility => TestModeActive ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TestButtonVisibility => TestModeActive ? Visibility.Collapsed : Visibility.Visible;

    public Visibility ExitTestButtonVisibility => TestModeActive ? Visibility.Visible : Visibility.Collapsed;

    public Visibility NotPreviewableHintVisibility => SelectedAvatar is not null && !SelectedAvatarIsPreviewable
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// A project is previewable when it has both a Unity project path and a base instance name.
    /// These are the two values StartPreviewAsync destructures.
    /// </summary>
    private bool SelectedAvatarIsPreviewable
        => SelectedAvatar is { UnityProjectPath: not null, BaseInstanceName: not null };

    /// <summary>
    /// Reloads the avatar list, newest use first. The previous selection is kept by id when it is
    /// still listed; otherwise the first project is chosen, or null when the list is empty.
    /// </summary>
    public void Load()
    {
        var selectedId = SelectedAvatar?.Id;
        Avatars.Clear();
        foreach (var project in _projects.GetAll().OrderByDescending(p => p.LastUsedAt))
        {
            Avatars.Add(project);
        }

        // Assigning SelectedAvatar runs OnSelectedAvatarChanged, which can stop a running stream
        // when the chosen object differs.
        SelectedAvatar = Avatars.FirstOrDefault(p => p.Id == selectedId) ?? Avatars.FirstOrDefault();
    }

    public void MarkOpened(AvatarProject project) => _openProject.Opened(project);

    /// <summary>Asks the user to sign in to Unity or continue. The flag tells whether a license wall was
    /// hit; null means the question was dismissed.</summary>
    public Func<bool, string?, Task<bool?>>? UnitySignIn { get; set; }

    /// <summary>
    /// Returns false only when the user explicitly answers false to the sign-in prompt. With no
    /// prompt hook, a probe that throws anything other than cancellation, or a probe saying the
    /// cold start will not pause, it returns true without asking. A dismissed prompt (null) also
    /// counts as continue.
    /// </summary>
    public async Task<bool> PassUnitySignInPauseAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        var signIn = UnitySignIn;
        if (signIn is null)
        {
            return true;
        }

        bool pauses;
        try
        {
            // The license probe and the liveness check run on a worker thread. Cancellation from
            // the token still reaches the caller, because the filter lets it pass.
            pauses = await Task.Run(() => _license.PausesColdStart(_editorHost.IsTrackedEditorAlive(projectPath)), cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return true;
        }

        if (!pauses)
        {
            return true;
        }

        // false tells the prompt that no license wall has been hit yet; this is only the pre-start
        // pause.
        var answer = await signIn(false, null);
        return answer != false;
    }

    /// <summary>
    /// Starts the editor and the stream for the selected avatar. It does nothing while busy, while
    /// streaming, or when the selection is not previewable. On success the stream runs, or is still
    /// preparing behind the recovery overlay, and the watchdog and thumbnail loops run on the new
    /// lifetime token. On failure the status explains why, a compile culprit may be offered, and
    /// the stream is torn down. A license wall ends with a sign-in prompt and, when it is accepted,
    /// one more start.
    /// </summary>
    public async Task StartPreviewAsync()
    {
        if (IsBusy || IsStreaming
            || SelectedAvatar is not { UnityProjectPath: { } projectPath, BaseInstanceName: { } target })
        {
            return;
        }

        // Clears what the last start left behind: the fallback flag, the compile offer, the retry
        // offer and the recorded handshake.
        IsBusy = true;
        SyncFallbackActive = false;
        ClearCompileOffer();
        RetryOffered = false;
        _startHello = null;
        // A fresh lifetime for each start, stored before any await. StopPreviewAsync can therefore
        // cancel a start in progress through TearDownStreamAsync, since the editor start and
        // stream start use this token.
        var lifetime = new CancellationTokenSource();
        _streamLifetime = lifetime;
        // Records whether the stream start was reached. The failure path uses it to decide whether
        // teardown calls StopViewportAsync.
        var streamStarting = false;
        BridgeException? licenseWall = null;
        try
        {
            // A start resumed right after the sign-in prompt skips the pause check once. The flag
            // is consumed here whatever happens next.
            var answered = _signInJustAnswered;
            _signInJustAnswered = false;
            if (!answered && !await PassUnitySignInPauseAsync(projectPath, lifetime.Token))
            {
                // Goes through the shared failure path as a license error. licenseWall stays null
                // on this path, so no second prompt follows.
                throw new BridgeException(BridgeErrorCode.LicenseRequired,
                    "the Unity sign-in pause was cancelled before the editor start");
            }

            ReportStage(_strings["Preview_StatusStartingEditor"]);
            // Narration steps from the editor start are turned into stage texts as they arrive.
            var narration = new Progress<EditorStartupNarration>(step =>
                ReportStage(EditorNarrationStrings.Describe(_strings, step)));
            try
            {
                _session = await _editorHost.StartAsync(projectPath, null, narration, lifetime.Token);
            }
            catch (BridgeException exception) when (exception.Code == BridgeErrorCode.LicenseRequired)
            {
                // Kept so the prompt can be shown after the finally block has cleared IsBusy.
                licenseWall = exception;
                throw;
            }

            // Prefers the current selection's base instance name and falls back to the
            // destructured one.
            _targetObjectName = StageRealign.Target(SelectedAvatar?.BaseInstanceName, target);
            ReportStage(_strings["Preview_StatusStartingStream"]);
            streamStarting = true;
            // True means the ring is attached but a first frame is not assured. The overlay then
            // stays up, and _streamPreparing makes the watchdog keep recovery until frames are
            // published.
            var stillPreparing = await StartStreamWithLivenessWaitAsync(lifetime.Token);
            if (stillPreparing)
            {
                IsRecovering = true;
                _streamPreparing = true;
            }

            IsStreaming = true;
            StatusText = stillPreparing ? _strings["Preview_StatusStillPreparing"] : _strings["Preview_StatusStreaming"];
            _journal.Record(JournalEventKind.App, "PreviewStarted", null);
            // Both loops are fire-and-forget on the lifetime token and end when
            // TearDownStreamAsync cancels it.
            _ = WatchdogAsync(lifetime.Token);
            _ = ThumbnailRefreshAsync(lifetime.Token);
        }
        catch (Exception exception)
        {
            // The stage text is dropped first, so the status below is not replaced by stale
            // progress.
            _busyStage.Report(null);
            var cancelled = BridgeException.IsCancellation(exception);
            CompileCulprit? culprit = null;
            // For compile failures, the culprits the editor reported are combined with a wardrobe
            // lookup when CompileCulpritFinder asks for one. The chosen culprit is attached to the
            // exception, so the status text and the journal name it.
            if (exception is BridgeException { Code: BridgeErrorCode.CompileFailed } compileFailure)
            {
                var hosts = compileFailure.CompileCulprit;
                var library = CompileCulpritFinder.ShouldAskLibrary(hosts)
                    ? await FindCompileCulpritAsync(SelectedAvatar, compileFailure)
                    : null;
                culprit = CompileCulpritFinder.Choose(hosts, library);
                exception = compileFailure.WithCompileCulprit(culprit);
            }

            // Cancellation reads as stopped. A bridge error gets its own description, and anything
            // else shows its message.
            StatusText = cancelled
                ? _strings["Preview_StatusStopped"]
                : exception is BridgeException bridgeFailure
                    ? EditorNarrationStrings.DescribeBridgeError(_strings, bridgeFailure)
                    : _strings.Format("Error_UnexpectedFormat", exception.Message);
            if (culprit is not null)
            {
                OfferCompileFix(projectPath, culprit);
            }

            // Neither a cancellation nor ProjectInUse gets a retry offer.
            RetryOffered = !cancelled && exception is not BridgeException { Code: BridgeErrorCode.ProjectInUse };
            if (!cancelled)
            {
                // Journals the failure with its code, reason, bridge call and any handshake
                // answered during the start.
                _journal.Record(JournalEventKind.App, "PreviewStartFailed", WithHello(JournalError.WithBridgeCall(
                    JournalError.WithReason(new Dictionary<string, string>
                    {
                        ["where"] = "start",
                        ["error"] = JournalError.Code(exception),
                        ["retryOffered"] = RetryOffered ? "true" : "false",
                    }, exception), exception), _startHello));
            }

            // A stop call is sent only when the stream start had begun and the failure was not a
            // timeout.
            var timedOut = exception is BridgeException { Code: BridgeErrorCode.Timeout };
            await TearDownStreamAsync(streamStarting && !timedOut);
        }
        finally
        {
            // IsBusy drops before the license prompt, so the nested start below is not refused by
            // its own busy check.
            IsBusy = false;
        }

        // true tells the prompt that a license wall was hit, together with its reason. Only an
        // explicit true restarts, with _signInJustAnswered set so the restart skips the pause
        // prompt.
        if (licenseWall is not null && UnitySignIn is { } signIn && await signIn(true, licenseWall.Reason) == true)
        {
            _signInJustAnswered = true;
            await StartPreviewAsync();
        }
    }

    /// <summary>
    /// Collects the project's unresolved embedded packages as the removal list and writes offer
    /// text naming them. A diagnosis failing with an I/O, access or invalid-operation error leaves
    /// an empty list and no text.
    /// </summary>
    private void OfferEmbeddedPackageRemoval(string projectPath)
    {
        try
        {
            _compileRemovable = [.. _projectDoctor.Diagnose(projectPath).Issues
                .Where(i => i.Kind == ProjectIssueKind.EmbeddedPackageUnresolved)
                .Select(i => i.Detail)];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _compileRemovable = Array.Empty<string>();
        }

        CompileOfferText = _compileRemovable.Count > 0
            ? _strings.Format("Preview_CompileRemovableFormat", string.Join(", ", _compileRemovable))
            : string.Empty;
        if (_compileRemovable.Count > 0)
        {
            // Only the count is journaled, not the package ids.
            _journal.Record(JournalEventKind.Editor, "EmbeddedPackageRemovalOffered", new Dictionary<string, string>
            {
                ["count"] = _compileRemovable.Count.ToString(CultureInfo.InvariantCulture),
            });
        }
    }

    /// <summary>
    /// Withdraws every compile offer and forgets the culprit. RetryOfferVisibility is raised
    /// explicitly because it reads two of the cleared flags.
    /// </summary>
    private void ClearCompileOffer()
    {
        _compileRemovable = Array.Empty<string>();
        _compileCulprit = null;
        CompileOfferText = string.Empty;
        CompileRemoveOffered = false;
        CompileShowOffered = false;
        CompileRepairOffered = false;
        CompileTakeOffOffered = false;
        OnPropertyChanged(nameof(RetryOfferVisibility));
    }

    /// <summary>
    /// Asks the wardrobe, on a worker thread, which catalog item owns the files named by the
    /// compile errors. A missing project or a wardrobe, I/O or access failure gives
    /// CompileCulprit.Nothing instead of an exception, so the start's failure path keeps going.
    /// </summary>
    private async Task<CompileCulprit> FindCompileCulpritAsync(AvatarProject? project, BridgeException failure)
    {
        if (project is null)
        {
            return CompileCulprit.Nothing;
        }

        try
        {
            return await Task.Run(() => _wardrobe.FindCompileCulprit(project.Id,
                [.. failure.CompileErrors.Select(error => error.Path)]));
        }
        catch (Exception exception) when (exception is WardrobeException or IOException or UnauthorizedAccessException)
        {
            return CompileCulprit.Nothing;
        }
    }

    /// <summary>
    /// Turns a chosen culprit into one offer. The plan receives a callback that scans for embedded
    /// packages only if it needs to. When the plan picks RemoveEmbedded, that scan has already set
    /// the text and list, _compileCulprit stays null, and only the remove flag is raised. Otherwise
    /// the offer's primary action raises at most one of the remove, take-off, show-folder or repair
    /// flags; show-folder also needs a label.
    /// </summary>
    private void OfferCompileFix(string projectPath, CompileCulprit culprit)
    {
        var plan = CompileCulpritCopy.PlanStageFix(_strings, culprit, () =>
        {
            OfferEmbeddedPackageRemoval(projectPath);
            return _compileRemovable.Count > 0;
        });
        if (plan.Kind == CompileFixKind.RemoveEmbedded)
        {
            CompileRemoveOffered = true;
            return;
        }

        // With no offer, nothing is shown and the culprit is not kept.
        if (plan.Offer is not { } offer)
        {
            return;
        }

        _compileCulprit = culprit;
        CompileOfferText = offer.Body;
        CompileRemoveOffered = offer.Primary == CompileCulpritAction.Remove;
        CompileTakeOffOffered = offer.Primary == CompileCulpritAction.TakeOffAndRemove;
        CompileShowOffered = offer.Primary == CompileCulpritAction.ShowFolder && offer.PrimaryLabel is not null;
        CompileRepairOffered = offer.Primary == CompileCulpritAction.RepairPackage;
        _journal.Record(JournalEventKind.Editor, "CompileCulpritOffered", new Dictionary<string, string>
        {
            ["where"] = "start",
            ["culprit"] = culprit.Kind,
            ["removable"] = culprit.Removable ? "true" : "false",
            ["fix"] = CompileCulpritCopy.OfferToken(offer),
        });
    }

    /// <summary>
    /// Null without a project path. Otherwise CompileCulpritCopy resolves the culprit's folder
    /// against that project.
    /// </summary>
    public string? CompileFolderToShow => SelectedAvatar?.UnityProjectPath is { } projectPath
        ? CompileCulpritCopy.FolderOnDisk(projectPath, _compileCulprit?.Folder)
        : null;

    /// <summary>
    /// Reinstalls the pinned package named by the culprit's folder, then restarts the preview. Any
    /// failure of the listed kinds counts as not repaired: the message names the package and a
    /// retry is offered.
    /// </summary>
    public async Task RepairCompileCulpritAndRetryAsync()
    {
        if (IsBusy || SelectedAvatar?.UnityProjectPath is not { } projectPath
            || RepairableCompileCulprit?.Folder is not { } folder)
        {
            return;
        }

        // The package id comes from the culprit's folder, not from a separate field.
        var packageId = CompileCulpritCopy.PackageIdOf(folder);
        _journal.Record(JournalEventKind.Editor, "CompileCulpritRepairTaken", new Dictionary<string, string> { ["where"] = "start" });
        IsBusy = true;
        ReportStage(_strings["Preview_StageRepairingPackage"]);
        bool repaired;
        try
        {
            repaired = await _editorHost.RepairPinnedPackageAsync(projectPath, packageId);
        }
        catch (Exception exception) when (exception is BridgeException or InvalidOperationException or IOException
            or UnauthorizedAccessException or HttpRequestException)
        {
            repaired = false;
        }
        finally
        {
            IsBusy = false;
        }

        // The stage and the offers are cleared whether or not the repair worked.
        _busyStage.Report(null);
        ClearCompileOffer();
        if (!repaired)
        {
            StatusText = _strings.Format("CompileCulprit_RepairFailedFormat", packageId);
            RetryOffered = true;
            return;
        }

        // IsBusy is already false here, so the restart is not refused.
        await StartPreviewAsync();
    }

    /// <summary>
    /// Rolls back the import behind a removable culprit and, when the rollback settled, restarts. A
    /// thrown failure only sets the message. Unlike a rollback that returns unsettled, it keeps the
    /// current offer and offers no new retry.
    /// </summary>
    public async Task RemoveCompileCulpritAndRetryAsync()
    {
        if (IsBusy || SelectedAvatar is not { } project || RemovableCompileCulprit is not { } culprit)
        {
            return;
        }

        _journal.Record(JournalEventKind.Editor, "CompileCulpritRemoveTaken", new Dictionary<string, string> { ["where"] = "start" });
        IsBusy = true;
        ReportStage(_strings["Wardrobe_StageRollingBackImport"]);
        WardrobeRollbackResult result;
        try
        {
            result = await _wardrobe.RemoveCompileCulpritAsync(project.Id, culprit);
        }
        catch (Exception exception) when (exception is WardrobeException or InvalidOperationException or IOException
            or UnauthorizedAccessException)
        {
            _busyStage.Report(null);
            StatusText = _strings.Format("CompileCulprit_RemoveFailedFormat", culprit.AssetName ?? string.Empty);
            return;
        }
        finally
        {
            IsBusy = false;
        }

        await AfterCompileFixAsync(result, culprit);
    }

    /// <summary>
    /// Runs the caller's take-off for a take-off culprit, relaying stage texts while it runs, then
    /// restarts through AfterCompileFixAsync. A stale culprit goes straight to a fresh start, a
    /// refusal re-offers the culprit without take-off, other failures describe the error, and a
    /// null result puts back the earlier status.
    /// </summary>
    public async Task TakeOffCompileCulpritAndRetryAsync(
        Func<CompileCulprit, IProgress<string>, Task<WardrobeRollbackResult?>> takeOff)
    {
        ArgumentNullException.ThrowIfNull(takeOff);
        if (IsBusy || SelectedAvatar is null || TakeOffCompileCulprit is not { } culprit)
        {
            return;
        }

        _journal.Record(JournalEventKind.Editor, "CompileCulpritTakeOffTaken", new Dictionary<string, string> { ["where"] = "start" });
        // The status shown before the take-off. It is restored when the take-off is refused or
        // returns null.
        var verdict = StatusText;
        IsBusy = true;
        ReportStage(_strings["Wardrobe_StageStartingEditor"]);
        // Progress<T> posts its callbacks, so stage texts can arrive after the take-off has ended.
        // live is cleared on every exit, so those late texts cannot overwrite the final status.
        var live = true;
        WardrobeRollbackResult? result;
        try
        {
            result = await takeOff(culprit, new Progress<string>(text =>
            {
                if (live)
                {
                    ReportStage(text);
                }
            }));
        }
        catch (WardrobeException exception) when (exception.Error == WardrobeError.CompileCulpritStale)
        {
            live = false;
            // IsBusy drops here, ahead of the finally block, so the start below is not refused as
            // busy.
            IsBusy = false;
            _busyStage.Report(null);
            _journal.Record(JournalEventKind.Editor, "CompileCulpritStale", new Dictionary<string, string> { ["where"] = "start" });
            ClearCompileOffer();
            await StartPreviewAsync();
            return;
        }
        catch (WardrobeException exception) when (CompileCulpritCopy.IsRefusal(exception.Error))
        {
            live = false;
            _busyStage.Report(null);
            StatusText = verdict;
            // The previous verdict stays, and the offer is rebuilt for the refusal.
            OfferRefusedCulprit(culprit, exception.Error);
            return;
        }
        catch (Exception exception) when (exception is WardrobeException or BridgeException or IOException
            or UnauthorizedAccessException)
        {
            live = false;
            _busyStage.Report(null);
            StatusText = EditorNarrationStrings.DescribeWardrobeError(_strings, exception);
            return;
        }
        finally
        {
            live = false;
            IsBusy = false;
        }

        // Reached only after the take-off returned; every exception path has already left.
        _busyStage.Report(null);
        if (result is null)
        {
            StatusText = verdict;
            return;
        }

        await AfterCompileFixAsync(result, culprit);
    }

    /// <summary>Runs a compile culprit's offered fix (<paramref name="title"/> names it on the
    /// stage) and starts the preview again. True only when the fix ran and the preview came up.</summary>
    public async Task<bool> RetryCompileCulpritAsync(string title, string label, Func<IProgress<string>, Task> fix)
    {
        ArgumentNullException.ThrowIfNull(fix);
        if (IsBusy || SelectedAvatar is null)
        {
            return false;
        }

        // The caller's label is journaled as the chosen fix.
        _journal.Record(JournalEventKind.Editor, "CompileCulpritRetryTaken", new Dictionary<string, string>
        {
            ["where"] = "start",
            ["fix"] = label,
        });
        IsBusy = true;
        ReportStage(title);
        var live = true;
        try
        {
            // As for a take-off, stage texts posted after the fix ended are dropped.
            await fix(new Progress<string>(text =>
            {
                if (live)
                {
                    ReportStage(text);
                }
            }));
        }
        catch (Exception exception) when (exception is WardrobeException or BridgeException or IOException
            or UnauthorizedAccessException)
        {
            live = false;
            _busyStage.Report(null);
            StatusText = EditorNarrationStrings.DescribeWardrobeError(_strings, exception);
            return false;
        }
        finally
        {
            live = false;
            IsBusy = false;
        }

        // Offers are cleared only after the fix succeeded; a failed fix keeps them.
        _busyStage.Report(null);
        ClearCompileOffer();
        await StartPreviewAsync();
        // The result is read from IsStreaming, because StartPreviewAsync reports failure only
        // through state.
        return IsStreaming;
    }

    /// <summary>
    /// Re-offers a culprit whose take-off the wardrobe refused. The kept copy has TakeOff cleared,
    /// so TakeOffCompileCulprit becomes null. Only show-folder can remain, when the refusal offer
    /// carries a label. A null offer leaves the previous offer as it was.
    /// </summary>
    private void OfferRefusedCulprit(CompileCulprit culprit, WardrobeError error)
    {
        var kept = culprit with { TakeOff = false };
        var offer = CompileCulpritCopy.Refused(_strings, kept, error);
        if (offer is null)
        {
            return;
        }

        _compileCulprit = kept;
        CompileOfferText = offer.Body;
        CompileTakeOffOffered = false;
        CompileRemoveOffered = false;
        CompileShowOffered = offer.PrimaryLabel is not null;
        OnPropertyChanged(nameof(RetryOfferVisibility));
        _journal.Record(JournalEventKind.Editor, "CompileCulpritOffered", new Dictionary<string, string>
        {
            ["where"] = "start",
            ["culprit"] = kept.Kind,
            ["removable"] = "false",
            ["fix"] = CompileCulpritCopy.OfferToken(offer),
            ["refused"] = error.ToString(),
        });
    }

    /// <summary>
    /// Shared tail of remove and take-off. It clears the stage and the offers, then restarts only
    /// when RemoveSettled judges the rollback complete; otherwise it names the asset and offers a
    /// retry.
    /// </summary>
    private async Task AfterCompileFixAsync(WardrobeRollbackResult result, CompileCulprit culprit)
    {
        _busyStage.Report(null);
        ClearCompileOffer();
        if (!CompileCulpritCopy.RemoveSettled(result))
        {
            StatusText = _strings.Format("CompileCulprit_RemoveFailedFormat", culprit.AssetName ?? string.Empty);
            RetryOffered = true;
            return;
        }

        await StartPreviewAsync();
    }

    /// <summary>
    /// Gated by RetryOfferEnabled, so it runs only while a retry is offered and nothing is busy.
    /// </summary>
    public async Task RetryPreviewAsync()
    {
        if (!RetryOfferEnabled)
        {
            return;
        }

        _journal.Record(JournalEventKind.Editor, "PreviewStartRetryTaken", null);
        await StartPreviewAsync();
    }

    /// <summary>
    /// Removes each listed embedded package in turn. A package that fails with an I/O or access
    /// error is journaled and the rest are still tried. The preview restarts when at least one
    /// removal reported success; for example, two ids with one failure still restart.
    /// </summary>
    public async Task RemoveEmbeddedPackagesAndRetryAsync()
    {
        if (IsBusy || SelectedAvatar?.UnityProjectPath is not { } projectPath || _compileRemovable.Count == 0)
        {
            return;
        }

        _journal.Record(JournalEventKind.Editor, "EmbeddedPackageRemovalTaken", new Dictionary<string, string>
        {
            ["count"] = _compileRemovable.Count.ToString(CultureInfo.InvariantCulture),
        });
        var removed = 0;
        foreach (var id in _compileRemovable)
        {
            try
            {
                if (_projectDoctor.RemoveEmbeddedPackage(projectPath, id))
                {
                    removed++;
                    _journal.Record(JournalEventKind.Editor, "EmbeddedPackageRemoved", new Dictionary<string, string> { ["id"] = id });
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                _journal.Record(JournalEventKind.Editor, "EmbeddedPackageRemoveFailed", new Dictionary<string, string>
                {
                    ["id"] = id,
                    ["error"] = exception.GetType().Name,
                });
            }
        }

        // The offer is withdrawn even when nothing was removed, leaving no way to try the same
        // list again from here.
        ClearCompileOffer();
        if (removed > 0)
        {
            await StartPreviewAsync();
        }
    }

    /// <summary>
    /// Stops the stream when a lifetime exists. A test session is stopped first, with three seconds
    /// allowed, and its menu state is cleared. RetryOffered is cleared even when nothing is
    /// running.
    /// </summary>
    public async Task StopPreviewAsync()
    {
        RetryOffered = false;
        if (_streamLifetime is null)
        {
            return;
        }

        if (TestModeActive || _testTransition)
        {
            await StopTestBestEffortAsync(TimeSpan.FromSeconds(3));
            ClearTestState();
        }

        await TearDownStreamAsync();
        StatusText = _strings["Preview_StatusStopped"];
    }

    /// <summary>
    /// Order matters here. A pending stop from a selection change is awaited first. The thumbnail
    /// capture runs while the stream is still up, because it needs IsStreaming. The project path is
    /// read before the selection is cleared, and the tracked editor is stopped only after the
    /// stream is down.
    /// </summary>
    public async Task CloseProjectAsync()
    {
        if (_pendingStreamStop is { } pendingStop)
        {
            _pendingStreamStop = null;
            await pendingStop;
        }

        await CaptureThumbnailsBestEffortAsync();
        var path = SelectedAvatar?.UnityProjectPath;
        await StopPreviewAsync();
        _session = null;
        if (!string.IsNullOrEmpty(path))
        {
            // The editor stop runs on a worker thread, with ProjectClosed as the reason.
            await Task.Run(() => _editorHost.StopTrackedEditor(path, EditorStopReason.ProjectClosed));
        }

        // Clearing the selection runs OnSelectedAvatarChanged with null. That leaves lighting
        // untouched and finds the stream already stopped.
        SelectedAvatar = null;
        _openProject.Closed();
    }

    /// <summary>
    /// Re-reads the selected project's base fields from the repository, then realigns the stream.
    /// StageRealign.Decide picks start, stop or retarget from the streaming state, previewability
    /// and whether the root was replaced. When RequestsRetarget says so, the retargeter also
    /// records a request the watchdog can carry out later. While busy, the method stops after that.
    /// </summary>
    public async Task SyncPreviewToSelectedAsync(bool rootReplaced = false)
    {
        var project = SelectedAvatar;
        if (project is null)
        {
            return;
        }

        // The bound project object is updated in place, so views holding it see the stored base
        // values.
        var stored = _projects.Find(project.Id);
        if (stored is not null)
        {
            project.BaseAssetId = stored.BaseAssetId;
            project.BasePrefabPath = stored.BasePrefabPath;
            project.BaseSceneRoot = stored.BaseSceneRoot;
            project.BasePackagePath = stored.BasePackagePath;
            project.BaseInstanceName = stored.BaseInstanceName;
            _targetObjectName = StageRealign.Target(stored.BaseInstanceName, _targetObjectName);
            OnPropertyChanged(nameof(CanStart));
            OnPropertyChanged(nameof(CanTest));
            OnPropertyChanged(nameof(NotPreviewableHintVisibility));
        }

        // The request is recorded before the busy check, so it is not lost while a start or fix is
        // running.
        if (StageRealign.RequestsRetarget(rootReplaced, IsStreaming, IsBusy))
        {
            _retarget.Request();
        }

        if (IsBusy)
        {
            return;
        }

        switch (StageRealign.Decide(IsStreaming, SelectedAvatarIsPreviewable, rootReplaced))
        {
            case StageRealignStep.Start:
                await StartPreviewAsync();
                break;
            case StageRealignStep.Stop:
                await StopPreviewAsync();
                break;
            case StageRealignStep.Restart:
                await RetargetStreamAsync();
                break;
        }
    }

    /// <summary>
    /// Runs one retarget now. Without a stream lifetime, it hands the retargeter an
    /// already-cancelled token.
    /// </summary>
    private async Task RetargetStreamAsync()
    {
        var token = _streamLifetime?.Token ?? new CancellationToken(true);
        ReportRetarget(await _retarget.RetargetAsync(
            ct => _bridge.StopViewportAsync(ct),
            ct => StartStreamAsync(ct),
            token), "stage");
    }

    /// <summary>
    /// Journals any retarget outcome other than cancelled, including the bridge call of a failure.
    /// Outcomes that StageRealign says need follow-ups queue Align plus the non-default extras for
    /// the watchdog. Any outcome short of Restarted shows the reconnecting overlay, posted through
    /// the dispatcher queue.
    /// </summary>
    private void ReportRetarget((StreamRetargetOutcome Outcome, BridgeException? Failure) result, string via)
    {
        if (result.Outcome == StreamRetargetOutcome.Cancelled)
        {
            return;
        }

        var data = new Dictionary<string, string>
        {
            ["outcome"] = StageRealign.OutcomeWord(result.Outcome),
            ["via"] = via,
        };
        if (result.Failure is { } failure)
        {
            data["error"] = failure.JournalCode;
            data = JournalError.WithBridgeCall(data, failure);
        }

        _journal.Record(JournalEventKind.Editor, "PreviewStreamRetargeted", data);
        if (StageRealign.QueuesFollowUps(result.Outcome))
        {
            QueueFollowUps(StreamFollowUp.Align | NonDefaultFollowUps());
        }

        if (result.Outcome != StreamRetargetOutcome.Restarted)
        {
            Post(() =>
            {
                IsRecovering = true;
                StatusText = _strings["Preview_StatusReconnecting"];
            });
        }
    }

    /// <summary>Starts the stream; when the start call times out, waits for the ring while the editor
    /// is alive, reissuing the start when the policy says so. True when the first frame is still
    /// awaited.</summary>
    private async Task<bool> StartStreamWithLivenessWaitAsync(CancellationToken cancellationToken)
    {
        // Timestamp of the first attempt, for the firstAttemptMs journal field.
        var first = Stopwatch.GetTimestamp();
        BridgeException timedOut;
        try
        {
            // Normal path: the start answered in time, and its status tells whether the first
            // frame is still awaited.
            return PreviewStartPolicy.AwaitsFirstFrame(await StartStreamAsync(cancellationToken));
        }
        catch (BridgeException exception) when (exception.Code == BridgeErrorCode.Timeout)
        {
            timedOut = exception;
        }

        // From here the start call has timed out, but the editor may still have begun streaming.
        // The wait is measured from this point against the main-thread stall budget.
        var waitStart = Stopwatch.GetTimestamp();
        var stallBudget = MainThreadStallTimeout;
        var hello = await TryHelloAsync(cancellationToken);
        // A ring that already exists means the stream came up despite the timeout, and the loop
        // below is skipped.
        var ringFound = TryAttachReader();
        _journal.Record(JournalEventKind.Editor, "PreviewStreamStartRetried", WithHello(JournalError.WithBridgeCall(
            new Dictionary<string, string>
            {
                ["firstAttemptMs"] = Milliseconds(Stopwatch.GetElapsedTime(first)),
                ["ring"] = ringFound ? "found" : "absent",
            }, timedOut), hello));
        var reissues = 0;
        while (!ringFound)
        {
            StatusText = _strings["Preview_StatusStreamStartRetrying"];
            // Each round the policy weighs editor liveness, the latest handshake, the time waited,
            // the stall budget and the busy threshold. It answers Fail, Reissue or keep waiting.
            var decision = PreviewStartPolicy.Decide(!await TrackedEditorIsDeadAsync(cancellationToken), hello,
                Stopwatch.GetElapsedTime(waitStart), stallBudget, UnityEditorHost.BusySignalThreshold);
            if (decision.Step == PreviewStartStep.Fail)
            {
                JournalStartWaitFailed(waitStart, timedOut, decision.Verdict, reissues, hello);
                // The rethrown exception is the most recent start timeout.
                throw timedOut;
            }

            if (decision.Step == PreviewStartStep.Reissue)
            {
                reissues++;
                _journal.Record(JournalEventKind.Editor, "PreviewStreamStartReissued", WithHello(new Dictionary<string, string>
                {
                    ["waitedMs"] = Milliseconds(Stopwatch.GetElapsedTime(waitStart)),
                    ["reissue"] = reissues.ToString(CultureInfo.InvariantCulture),
                }, hello));
                try
                {
                    // mayBeAdopted is passed through to the follow-up alignment, for a stream that
                    // was asked to start more than once.
                    var status = await StartStreamAsync(cancellationToken, mayBeAdopted: true);
                    JournalStartWaitSucceeded(waitStart, "reissue", reissues);
                    return PreviewStartPolicy.AwaitsFirstFrame(status);
                }
                catch (BridgeException exception) when (exception.Code == BridgeErrorCode.Timeout)
                {
                    // A reissue that times out again goes another round, unless its ring has
                    // turned up in the meantime.
                    timedOut = exception;
                    ringFound = TryAttachReader();
                }
                catch (BridgeException exception)
                {
                    // Any other bridge error from a reissue ends the wait at once.
                    JournalStartWaitFailed(waitStart, exception, "callFailed", reissues, hello);
                    throw;
                }
            }
            else
            {
                // Waiting rounds sleep for the policy's poll interval before asking again.
                await Task.Delay(PreviewStartPolicy.PollInterval, cancellationToken);
            }

            if (!ringFound)
            {
                // A fresh handshake feeds the next decision and the journal.
                hello = await TryHelloAsync(cancellationToken);
            }
        }

        JournalStartWaitSucceeded(waitStart, "ring", reissues);
        // When only the ring was found, no start status was seen. Alignment and extras are
        // therefore queued for the watchdog to send once the editor answers.
        QueueFollowUps(StreamFollowUp.Align | NonDefaultFollowUps());
        // Returns true: the first frame is still awaited.
        return true;
    }

    private void JournalStartWaitSucceeded(long waitStart, string via, int reissues)
    {
        _journal.Record(JournalEventKind.Editor, "PreviewStreamStartRetrySucceeded", new Dictionary<string, string>
        {
            ["retryMs"] = Milliseconds(Stopwatch.GetElapsedTime(waitStart)),
            ["via"] = via,
            ["reissues"] = reissues.ToString(CultureInfo.InvariantCulture),
        });
    }

    private void JournalStartWaitFailed(long waitStart, BridgeException failure, string verdict, int reissues, BridgeHello? hello)
    {
        _journal.Record(JournalEventKind.Editor, "PreviewStreamStartRetryFailed", WithHello(JournalError.WithBridgeCall(
            new Dictionary<string, string>
            {
                ["retryMs"] = Milliseconds(Stopwatch.GetElapsedTime(waitStart)),
                ["error"] = failure.JournalCode,
                ["verdict"] = verdict,
                ["reissues"] = reissues.ToString(CultureInfo.InvariantCulture),
            }, failure), hello));
    }

    /// <summary>
    /// Whole milliseconds without culture effects; for example, 1234.6 ms gives "1235".
    /// </summary>
    private static string Milliseconds(TimeSpan elapsed)
        => elapsed.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture);

    /// <summary>
    /// A bridge error gives null. A successful handshake is also kept in _startHello for the
    /// start-failure journal.
    /// </summary>
    private async Task<BridgeHello?> TryHelloAsync(CancellationToken cancellationToken)
    {
        try
        {
            var hello = await _bridge.HelloAsync(cancellationToken);
            _startHello = hello;
            return hello;
        }
        catch (BridgeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Adds the editor state (only when it is a wire word), ms since the main tick and, when known,
    /// ms since the last publish. It changes and returns the same dictionary, and leaves it as it
    /// is for a null handshake.
    /// </summary>
    private static Dictionary<string, string> WithHello(Dictionary<string, string> data, BridgeHello? hello)
    {
        if (hello is null)
        {
            return data;
        }

        if (JournalError.IsWireWord(hello.EditorState))
        {
            data["editorState"] = hello.EditorState;
        }

        data["msSinceMainTick"] = hello.MsSinceMainTick.ToString(CultureInfo.InvariantCulture);
        if (hello.MsSinceLastPublish is { } sinceLastPublish)
        {
            data["msSinceLastPublish"] = sinceLastPublish.ToString(CultureInfo.InvariantCulture);
        }

        return data;
    }

    /// <summary>
    /// Opens the viewport ring once and raises Reader so the view can attach. It returns true when
    /// a reader exists, and false while the ring is not there yet.
    /// </summary>
    private bool TryAttachReader()
    {
        if (Reader is not null)
        {
            return true;
        }

        Reader = ViewportFrameReader.TryOpen("TELNELIN_Viewport");
        if (Reader is null)
        {
            return false;
        }

        OnPropertyChanged(nameof(Reader));
        return true;
    }

    /// <summary>
    /// Asks the editor to stream at the current size, frame rate, backdrop and lighting, then waits
    /// up to about two seconds (20 polls of 100 ms) for the ring. Without a reader it fails with
    /// NoSharedMemory. Follow-ups are applied at once, and those still owed go into
    /// _pendingFollowUps for the watchdog.
    /// </summary>
    private async Task<BridgeViewportStatus> StartStreamAsync(CancellationToken cancellationToken, bool mayBeAdopted = false)
    {
        // A new stream counts as a framing change.
        NoteCameraMoved();
        // The start carries _lightingBody itself, so any unsent pump body is dropped rather than
        // sent after it.
        Interlocked.Exchange(ref _pendingLighting, null);
        var status = await _bridge.StartViewportAsync(_targetObjectName, StreamSettings(),
            Volatile.Read(in _lightingBody), cancellationToken);
        // The start status also reports which optional packages the project lacks.
        NoteOptionalPackages(status);
        for (var attempt = 0; !TryAttachReader() && attempt < 20; attempt++)
        {
            await Task.Delay(100, cancellationToken);
        }

        if (Reader is null)
        {
            throw new BridgeException(BridgeErrorCode.NoSharedMemory, _strings["Preview_ErrorNoSharedMemory"]);
        }

        QueueFollowUps(await ApplyFollowUpsAsync(StreamFollowUp.Align | NonDefaultFollowUps(), status, mayBeAdopted, cancellationToken));
        return status;
    }

    /// <summary>
    /// Full settings: stream size, the plan's frame-rate ceiling and the current backdrop literal.
    /// </summary>
    private BridgeViewportSettings StreamSettings()
        => new(_desiredWidth, _desiredHeight, _framePlan.MaxFps, BackdropHtml);

    /// <summary>
    /// Extras the editor does not have after a plain start: turntable when on, overlay when there
    /// is a path or markers, and gizmo when a mode is armed. For example, turntable on with a gizmo
    /// armed gives Turntable|Gizmo.
    /// </summary>
    private StreamFollowUp NonDefaultFollowUps()
        => (TurntableOn ? StreamFollowUp.Turntable : StreamFollowUp.None)
            | (_overlayPath is not null || _overlayMarkers != BridgeViewportMarkerSet.None ? StreamFollowUp.Overlay : StreamFollowUp.None)
            | (_gizmoMode != BridgeGizmoMode.None ? StreamFollowUp.Gizmo : StreamFollowUp.None);

    /// <summary>
    /// Merged into the owed set with Interlocked.Or, because the watchdog swaps that set out from
    /// other continuations.
    /// </summary>
    private void QueueFollowUps(StreamFollowUp followUps)
    {
        if (followUps != StreamFollowUp.None)
        {
            Interlocked.Or(ref _pendingFollowUps, (int)followUps);
        }
    }

    /// <summary>Sends the wanted follow-ups in order. Returns the ones still owed: on a failure, the
    /// failed step and those after it — the failed step itself only when the failure is transient.</summary>
    private async Task<StreamFollowUp> ApplyFollowUpsAsync(StreamFollowUp wanted, BridgeViewportStatus status,
        bool mayBeAdopted, CancellationToken cancellationToken)
    {
        // Tracks the step being sent, so a failure knows where the chain stopped.
        var step = StreamFollowUp.None;
        try
        {
            if (wanted.HasFlag(StreamFollowUp.Align))
            {
                step = StreamFollowUp.Align;
                await AlignStreamAsync(status, mayBeAdopted, cancellationToken);
            }

            // Each step checks its live field again, so an extra switched off since it was queued
            // is skipped.
            if (wanted.HasFlag(StreamFollowUp.Turntable) && TurntableOn)
            {
                step = StreamFollowUp.Turntable;
                await _bridge.SetViewportTurntableAsync(TurntableDegreesPerSecond, cancellationToken);
            }

            if (wanted.HasFlag(StreamFollowUp.Overlay)
                && (_overlayPath is not null || _overlayMarkers != BridgeViewportMarkerSet.None))
            {
                step = StreamFollowUp.Overlay;
                await _bridge.SelectInViewportAsync(_overlayPath, _overlayMarkers, _overlaySlot, cancellationToken);
            }

            if (wanted.HasFlag(StreamFollowUp.Gizmo) && _gizmoMode != BridgeGizmoMode.None)
            {
                step = StreamFollowUp.Gizmo;
                await _bridge.SetViewportGizmoAsync(_gizmoMode, _gizmoSpace, surface: _gizmoSurface, pivot: _gizmoPivot,
                    cancellationToken: cancellationToken);
            }

            return StreamFollowUp.None;
        }
        catch (BridgeException exception)
        {
            // A transient error keeps the failed step owed. Any other error drops it and keeps
            // only the later steps.
            var kept = PreviewStartPolicy.IsTransient(exception.Code);
            _journal.Record(JournalEventKind.Editor, "PreviewStreamFollowUpDeferred", JournalError.WithBridgeCall(
                new Dictionary<string, string>
                {
                    ["step"] = FollowUpWord(step),
                    ["error"] = exception.JournalCode,
                    ["kept"] = kept ? "true" : "false",
                }, exception));
            // Flags rise in send order, so step - 1 masks all earlier steps and ~(step - 1) keeps
            // the failed step and those after it. Example: wanted is Align|Overlay|Gizmo (13) and
            // Overlay (4) fails. Then 4 - 1 = 3, and 13 & ~3 = 12 (Overlay|Gizmo). A transient
            // error keeps 12; any other gives 12 & ~4 = 8 (Gizmo).
            var remaining = wanted & ~(step - 1);
            return kept ? remaining : remaining & ~step;
        }
    }

    /// <summary>
    /// Sends only what PreviewStartPolicy.Align flags against the reported status. Full settings
    /// already include the backdrop, so the backdrop-only call is skipped when settings go out.
    /// Lighting is sent separately when flagged.
    /// </summary>
    private async Task AlignStreamAsync(BridgeViewportStatus status, bool mayBeAdopted, CancellationToken cancellationToken)
    {
        var alignment = PreviewStartPolicy.Align(status, _desiredWidth, _desiredHeight, _framePlan.MaxFps,
            Volatile.Read(in _lightingBody), mayBeAdopted);
        if (alignment.HasFlag(PreviewStreamAlignment.Settings))
        {
            await _bridge.ConfigureViewportAsync(StreamSettings(), cancellationToken);
        }
        else if (alignment.HasFlag(PreviewStreamAlignment.Background))
        {
            await _bridge.ConfigureViewportAsync(new BridgeViewportSettings(null, null, null, BackdropHtml), cancellationToken);
        }

        if (alignment.HasFlag(PreviewStreamAlignment.Lighting))
        {
            await ResendLightingAsync(cancellationToken);
        }
    }

    private static string FollowUpWord(StreamFollowUp step) => step switch
    {
        StreamFollowUp.Align => "align",
        StreamFollowUp.Turntable => "turntable",
        StreamFollowUp.Overlay => "overlay",
        StreamFollowUp.Gizmo => "gizmo",
        _ => "none",
    };

    /// <summary>
    /// Takes the whole owed set atomically and tries it, then queues whatever remains again. The
    /// journal records a resend only when all of it went through.
    /// </summary>
    private async Task ResendPendingFollowUpsAsync(BridgeViewportStatus status, CancellationToken cancellationToken)
    {
        var pending = (StreamFollowUp)Interlocked.Exchange(ref _pendingFollowUps, 0);
        if (pending == StreamFollowUp.None)
        {
            return;
        }

        var remaining = await ApplyFollowUpsAsync(pending, status, true, cancellationToken);
        QueueFollowUps(remaining);
        if (remaining == StreamFollowUp.None)
        {
            _journal.Record(JournalEventKind.Editor, "PreviewStreamFollowUpsResent", new Dictionary<string, string>
            {
                ["steps"] = FollowUpSteps(pending),
            });
        }
    }

    /// <summary>
    /// Names set steps in send order; for example, Align|Gizmo gives "align,gizmo".
    /// </summary>
    private static string FollowUpSteps(StreamFollowUp steps)
        => string.Join(',', new[] { StreamFollowUp.Align, StreamFollowUp.Turntable, StreamFollowUp.Overlay, StreamFollowUp.Gizmo }
            .Where(step => steps.HasFlag(step))
            .Select(FollowUpWord));

    /// <summary>
    /// Ends the current stream lifetime, which stops the watchdog and thumbnail loops. It clears
    /// streaming, recovery, owed follow-ups and any retarget request, and releases the reader.
    /// Unless told not to, it asks the editor to stop streaming and ignores bridge errors from that
    /// call. The lifetime is detached before the await, so a second teardown finds none.
    /// </summary>
    private async Task TearDownStreamAsync(bool stopViewport = true)
    {
        var lifetime = _streamLifetime;
        if (lifetime is not null)
        {
            _streamLifetime = null;
            await lifetime.CancelAsync();
            lifetime.Dispose();
        }

        IsStreaming = false;
        IsRecovering = false;
        Interlocked.Exchange(ref _pendingFollowUps, 0);
        _retarget.Clear();
        Reader?.Dispose();
        Reader = null;
        OnPropertyChanged(nameof(Reader));
        if (!stopViewport)
        {
            return;
        }

        try
        {
            await _bridge.StopViewportAsync();
        }
        catch (BridgeException)
        {
        }
    }

    /// <summary>
    /// Ends the recovery overlay when StageRealign allows it, which includes there being no pending
    /// retarget, and shows the streaming status again.
    /// </summary>
    private void EndRestartRecovery()
    {
        if (StageRealign.RecoveryEnds(IsRecovering, false, _retarget.Pending))
        {
            IsRecovering = false;
            StatusText = _strings["Preview_StatusStreaming"];
        }
    }

    /// <summary>
    /// Dead only when a session exists, its process is gone, and the host's own check also says the
    /// tracked editor is not alive. No session, a live process, or any exception from the check
    /// (cancellation included) counts as not dead.
    /// </summary>
    private async Task<bool> TrackedEditorIsDeadAsync(CancellationToken cancellationToken)
    {
        var session = _session;
        if (session is null || session.IsProcessAlive)
        {
            return false;
        }

        try
        {
            var projectPath = session.ProjectPath;
            return !await Task.Run(() => _editorHost.IsTrackedEditorAlive(projectPath), cancellationToken);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Watches a running stream until its lifetime ends: every <see cref="WatchdogInterval"/> the
    /// editor is asked for the viewport's status. An answer ends a recovery once the first frame is
    /// in, sends the follow-ups still owed and retries a pending retarget, unless a Test transition
    /// or editor work holds it. No answer from an editor whose process is gone leaves the stream for
    /// the exited editor; any other missed answer shows the reconnecting overlay until one comes.
    /// </summary>
    private async Task WatchdogAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(WatchdogInterval, cancellationToken);
                BridgeViewportStatus status;
                try
                {
                    status = await _bridge.GetViewportStatusAsync(cancellationToken);
                }
                catch (BridgeException exception) when (!BridgeException.IsCancellation(exception))
                {
                    // Only a gone editor ends the watchdog. It leaves through
                    // LeaveForExitedEditorAsync, which tears down without a stop call.
                    if (await TrackedEditorIsDeadAsync(cancellationToken))
                    {
                        StatusText = _strings["Preview_StatusEditorExited"];
                        await LeaveForExitedEditorAsync();
                        return;
                    }

                    // A missed answer from a live editor only shows the overlay; the next answer
                    // may end it.
                    IsRecovering = true;
                    StatusText = _strings["Preview_StatusReconnecting"];
                    continue;
                }

                // While a still-preparing start has published no frame, recovery is kept. Once
                // frames are counted, or for an ordinary recovery, the answer may end it.
                if (!(_streamPreparing && status.PublishedFrames == 0))
                {
                    EndRestartRecovery();
                }

                // Owed follow-ups go out on each answered round, with mayBeAdopted set.
                await ResendPendingFollowUpsAsync(status, cancellationToken);
                // The hold flag stops a pending retarget during a test transition or editor work;
                // it is tried again on a later answer.
                if (await _retarget.OnAnsweredStatusAsync(
                        status.Streaming,
                        StageRealign.HoldsRetarget(_testTransition, _editorBusy.IsBusy),
                        ct => _bridge.StopViewportAsync(ct),
                        ct => StartStreamAsync(ct),
                        cancellationToken) is { } retargeted)
                {
                    ReportRetarget(retargeted, "watchdog");
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Captures thumbnails while the stream lives. The first wait is FirstCaptureSettle when the
    /// avatar has no capture yet, and stays that short until one capture succeeds; after that the
    /// wait is five minutes. Rounds are skipped while not streaming, in test mode or its
    /// transition, or while the editor is busy. Bridge, I/O and access errors from a capture are
    /// ignored.
    /// </summary>
    private async Task ThumbnailRefreshAsync(CancellationToken cancellationToken)
    {
        var project = SelectedAvatar;
        var pendingFirst = project is not null && !_thumbnails.HasCapture(project.Id);
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // pendingFirst was decided for the avatar selected when the loop began, while each
                // capture targets the current selection.
                await Task.Delay(pendingFirst ? FirstCaptureSettle : ThumbnailRefreshInterval, cancellationToken);
                if (!IsStreaming || TestModeActive || _testTransition || _editorBusy.IsBusy)
                {
                    continue;
                }

                if (SelectedAvatar is not { } current)
                {
                    continue;
                }

                await _thumbnails.CaptureAsync(current.Id, cancellationToken);
                pendingFirst = false;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception) when (exception is BridgeException or IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    public Task RefreshThumbnailsAfterUploadAsync() => CaptureThumbnailsBestEffortAsync();

    /// <summary>
    /// One capture limited to 15 seconds. It is skipped in the same states as the periodic capture,
    /// and bridge, I/O, access and cancellation failures are ignored.
    /// </summary>
    private async Task CaptureThumbnailsBestEffortAsync()
    {
        if (!IsStreaming || TestModeActive || _testTransition || _editorBusy.IsBusy || SelectedAvatar is not { } project)
        {
            return;
        }

        try
        {
            using var budget = new CancellationTokenSource(CloseCaptureBudget);
            await _thumbnails.CaptureAsync(project.Id, budget.Token);
        }
        catch (Exception exception) when (exception is BridgeException or OperationCanceledException or IOException
            or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Adds orbit degrees to the pending deltas and wakes the camera pump, so a fast drag adds up
    /// into one call. Deltas added while no stream runs wait until a gesture during a stream kicks
    /// the pump.
    /// </summary>
    public void AddOrbit(double yawDegrees, double pitchDegrees)
    {
        lock (_inputGate)
        {
            _pendingYaw += yawDegrees;
            _pendingPitch += pitchDegrees;
        }

        NoteCameraMoved();
        KickPump();
    }

    /// <summary>
    /// Zoom factors multiply; for example, 1.1 then 0.9 sends 0.99 in one call.
    /// </summary>
    public void AddZoom(double factor)
    {
        lock (_inputGate)
        {
            _pendingZoom *= factor;
        }

        NoteCameraMoved();
        KickPump();
    }

    /// <summary>
    /// Pan amounts add up like orbit deltas until the pump drains them.
    /// </summary>
    public void AddPan(double panX, double panY)
    {
        lock (_inputGate)
        {
            _pendingPanX += panX;
            _pendingPanY += panY;
        }

        NoteCameraMoved();
        KickPump();
    }

    /// <summary>
    /// Read atomically, because the camera, resize and stream-start paths bump it from different
    /// places.
    /// </summary>
    public long CameraRevision => Interlocked.Read(ref _cameraRevision);

    private void NoteCameraMoved() => Interlocked.Increment(ref _cameraRevision);

    public (string? Path, int? Slot) ViewportSelection => (_overlayPath, _overlaySlot);

    /// <summary>Selection drives the viewport outline.</summary>
    public async Task SetViewportSelectionAsync(string? path, BridgeViewportMarkerSet markers,
        int? slot = null)
    {
        // The selection is stored first, so a later stream start resends it as the Overlay
        // follow-up even when no stream runs now. Bridge errors on the live send are ignored.
        _overlayPath = path;
        _overlayMarkers = markers;
        _overlaySlot = path is null ? null : slot;
        if (!IsStreaming)
        {
            return;
        }

        try
        {
            await _bridge.SelectInViewportAsync(path, markers, _overlaySlot);
        }
        catch (BridgeException)
        {
        }
    }

    /// <summary>Arms the live transform gizmo; the mode is resent when the stream restarts.</summary>
    public async Task SetViewportGizmoAsync(BridgeGizmoMode mode, BridgeGizmoSpace space,
        BridgeSurfaceOptions? surface = null, BridgeGizmoPivot? pivot = null)
    {
        // Stored first for the same reason: a stream start resends any mode other than None as the
        // Gizmo follow-up.
        _gizmoMode = mode;
        _gizmoSpace = space;
        _gizmoSurface = surface;
        _gizmoPivot = pivot;
        if (!IsStreaming)
        {
            return;
        }

        try
        {
            await _bridge.SetViewportGizmoAsync(mode, space, surface: surface, pivot: pivot);
        }
        catch (BridgeException)
        {
        }
    }

    /// <summary>
    /// Starts the pump only while streaming and only when none is running. The compare-exchange
    /// sets the flag to 1 atomically.
    /// </summary>
    private void KickPump()
    {
        if (!IsStreaming || Interlocked.CompareExchange(ref _pumpRunning, 1, 0) != 0)
        {
            return;
        }

        _ = PumpCameraAsync();
    }

    /// <summary>
    /// Drains all pending deltas under the lock, sends them as one move, and repeats until nothing
    /// new has built up during the call. A failed call ends the pump, and the drained deltas are
    /// not sent again.
    /// </summary>
    private async Task PumpCameraAsync()
    {
        try
        {
            while (true)
            {
                double yaw, pitch, zoom, panX, panY;
                lock (_inputGate)
                {
                    yaw = _pendingYaw;
                    pitch = _pendingPitch;
                    zoom = _pendingZoom;
                    panX = _pendingPanX;
                    panY = _pendingPanY;
                    _pendingYaw = 0;
                    _pendingPitch = 0;
                    _pendingZoom = 1;
                    _pendingPanX = 0;
                    _pendingPanY = 0;
                }

                // All values at identity mean there is nothing to send.
                if (yaw == 0 && pitch == 0 && zoom == 1 && panX == 0 && panY == 0)
                {
                    return;
                }

                try
                {
                    await _bridge.MoveViewportCameraAsync(yaw, pitch, zoom, panX, panY);
                }
                catch (BridgeException)
                {
                    return;
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _pumpRunning, 0);
            // A gesture landing between the loop's final empty read and the flag going down found the
            // guard still set and left; checking once here keeps at most one pump alive.
            bool pending;
            lock (_inputGate)
            {
                pending = _pendingYaw != 0 || _pendingPitch != 0 || _pendingZoom != 1
                    || _pendingPanX != 0 || _pendingPanY != 0;
            }

            if (pending)
            {
                KickPump();
            }
        }
    }

    /// <summary>
    /// Enters try-it mode on the stage stream. It first waits for a pending stop, starts a preview
    /// when none runs, and then has the test service build and run the avatar. After that the
    /// stream is started again, the menu is loaded, gestures are reset and polling begins. Every
    /// failure leaves test mode off, and the finally block clears the transition and busy flags.
    /// </summary>
    public async Task EnterTestModeAsync()
    {
        if (IsBusy || TestModeActive || _testTransition || SelectedAvatar is not { } project
            || !SelectedAvatarIsPreviewable)
        {
            return;
        }

        // A prior selection change stops the stream asynchronously — wait for that stop first.
        if (_pendingStreamStop is { } pendingStop)
        {
            // The field is cleared before awaiting, so a second caller does not wait on the same
            // stop.
            _pendingStreamStop = null;
            await pendingStop;
        }

        // Test mode runs on the stream, so one is started first; if that start fails, the method
        // gives up.
        if (!IsStreaming)
        {
            await StartPreviewAsync();
            if (!IsStreaming)
            {
                return;
            }
        }

        CustomizePanelActive = false;
        // From here the watchdog holds retargets and thumbnails pause until the finally block
        // clears the flag.
        _testTransition = true;
        IsBusy = true;
        // The user's cancel source. It is kept in _testStartCancel for CancelTestStart and
        // disposed when the method returns.
        using var userCancel = new CancellationTokenSource();
        _testStartCancel = userCancel;
        TestStartInProgress = true;
        TestStartErrorText = string.Empty;
        TestStartWardrobeItem = null;
        try
        {
            var progress = new Progress<AvatarTestStage>(stage => ReportStage(TestStageText(stage)));
            // Stage reports from the test start become stage texts on the status line.
            await _testService.StartAsync(project.Id, progress, userCancel.Token);

            // Set before the stream start and the menu load. A failure below clears it again.
            TestModeActive = true;
            var lifetime = _streamLifetime;
            if (lifetime is not null)
            {
                try
                {
                    // The stream is started again on the current lifetime once the test avatar is
                    // running. A bridge error here is ignored.
                    await StartStreamAsync(lifetime.Token);
                }
                catch (BridgeException)
                {
                }
            }

            await LoadTestMenuAsync();
            ResetGestureSelections();
            StartTestMenuPoll();
            StatusText = _strings["Preview_StatusTestReady"];
        }
        catch (OperationCanceledException) when (userCancel.IsCancellationRequested)
        {
            StatusText = _strings["Preview_StatusTestCancelled"];
            TestModeActive = false;
        }
        catch (OperationCanceledException)
        {
            StatusText = _strings["Preview_StatusStopped"];
            TestModeActive = false;
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException or ToggleException)
        {
            var testFailure = TryItFailureCopy.Describe(exception, _strings);
            StatusText = TryItFailureCopy.StartStatus(exception, _strings);
            TestStartErrorText = testFailure;
            TestStartWardrobeItem = MissingFilesCopy.WardrobeItem(exception);
            TestModeActive = false;
            _journal.Record(JournalEventKind.App, "TestModeFailed", JournalError.TestModeFailed(exception));
            // An exited editor cannot keep the stream, so it is torn down and a retry is offered.
            if (exception is AvatarTestException { Error: AvatarTestError.EditorExited })
            {
                await LeaveForExitedEditorAsync();
            }
        }
        finally
        {
            TestStartInProgress = false;
            _testStartCancel = null;
            _testTransition = false;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Does nothing when no test start is running.
    /// </summary>
    public void CancelTestStart() => _testStartCancel?.Cancel();

    /// <summary>Teardown after the editor has exited on its own; the stream cannot survive it.</summary>
    private async Task LeaveForExitedEditorAsync()
    {
        // The verdict already shown is put back after teardown, and a retry is offered.
        var verdict = StatusText;
        await TearDownStreamAsync(stopViewport: false);
        StatusText = verdict;
        RetryOffered = true;
    }

    /// <summary>
    /// Stops test mode and clears its menu state whatever the outcome. While the stream is still
    /// up, the status reads reconnecting.
    /// </summary>
    public async Task ExitTestModeAsync()
    {
        if (_testTransition || !TestModeActive)
        {
            return;
        }

        _testTransition = true;
        IsBusy = true;
        try
        {
            var progress = new Progress<AvatarTestStage>(stage => ReportStage(TestStageText(stage)));
            await _testService.StopAsync(progress);
            // With a stream up, the status reads reconnecting; otherwise it reads stopped.
            StatusText = IsStreaming ? _strings["Preview_StatusReconnecting"] : _strings["Preview_StatusStopped"];
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            StatusText = TryItFailureCopy.StopStatus(exception, _strings);
            if (exception is AvatarTestException { Error: AvatarTestError.EditorExited })
            {
                await LeaveForExitedEditorAsync();
            }
        }
        finally
        {
            ClearTestState();
            _testTransition = false;
            IsBusy = false;
        }
    }

    /// <summary>Expands or collapses a sub-menu row.</summary>
    public void ToggleSubMenu(TestMenuItemViewModel item)
    {
        ArgumentNullException.ThrowIfNull(item);
        if (!item.IsSubMenu)
        {
            return;
        }

        // Folding rebuilds the flattened list from the cached rows, so expanded addresses and row
        // states persist.
        item.IsExpanded = !item.IsExpanded;
        if (item.IsExpanded)
        {
            _expandedTestAddresses.Add(item.Address);
        }
        else
        {
            _expandedTestAddresses.Remove(item.Address);
        }

        RebuildTestMenu();
    }

    public async Task FireToggleAsync(TestMenuItemViewModel item)
    {
        ArgumentNullException.ThrowIfNull(item);
        try
        {
            var result = await _testService.FireControlAsync(item.Address);
            // Checked when the editor reports the row's target value and that value is non-zero.
            // For example, with target 3, a value of 3 checks the box, while 0 or 2 clears it.
            item.ForceToggleState(result.Value != 0 && result.Value == item.TargetValue);
            await RefreshAfterFireAsync();
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            // A refusal puts the checkbox back where the editor says it still is.
            item.ForceToggleState(item.IsChecked);
            StatusText = TryItFailureCopy.ControlStatus(exception, _strings);
        }
    }

    public async Task FireButtonAsync(TestMenuItemViewModel item)
    {
        ArgumentNullException.ThrowIfNull(item);
        try
        {
            // A button fire only refreshes live state afterwards.
            await _testService.FireControlAsync(item.Address);
            await RefreshAfterFireAsync();
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            StatusText = TryItFailureCopy.ControlStatus(exception, _strings);
        }
    }

    public async Task CloseRadialAsync(TestMenuItemViewModel item)
    {
        ArgumentNullException.ThrowIfNull(item);
        using (_radialGate.EnterScope())
        {
            // Any unsent value for this radial is dropped first, so it is not sent after the
            // close.
            _pendingRadials.Remove(item.Address);
        }

        try
        {
            await _testService.CloseRadialAsync(item.Address);
            item.IsOpen = false;
            await RefreshAfterFireAsync();
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            StatusText = TryItFailureCopy.ControlStatus(exception, _strings);
        }
    }

    /// <summary>
    /// Waits 150 ms after a control fire before reading the menu, then refreshes the live states.
    /// </summary>
    private async Task RefreshAfterFireAsync()
    {
        await Task.Delay(150);
        await RefreshTestMenuStateAsync();
    }

    private void StartTestMenuPoll()
    {
        // Cancels any earlier poll, so only one poll runs.
        StopTestMenuPoll();
        PollTestMenuAsync().FireAndForget("try it menu poll");
    }

    private void StopTestMenuPoll()
    {
        _testMenuPoll?.Cancel();
        _testMenuPoll = null;
    }

    /// <summary>
    /// Reads the menu again every half second until cancelled. The cancel source is published
    /// before the first await, that is, before StartTestMenuPoll returns. On exit the field is
    /// cleared only when it still holds this poll's source, so an older poll cannot clear a newer
    /// one's.
    /// </summary>
    private async Task PollTestMenuAsync()
    {
        using var poll = new CancellationTokenSource();
        _testMenuPoll = poll;
        using var timer = new PeriodicTimer(TestMenuPollInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(poll.Token))
            {
                await RefreshTestMenuStateAsync();
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            if (ReferenceEquals(_testMenuPoll, poll))
            {
                _testMenuPoll = null;
            }
        }
    }

    /// <summary>
    /// Reads the menu and copies live values onto existing rows. The tree is stored but the rows
    /// are not rebuilt, so new entries appear only at the next rebuild. Read failures are ignored.
    /// Test mode is checked again after the await, since it may have ended in the meantime.
    /// </summary>
    private async Task RefreshTestMenuStateAsync()
    {
        if (!TestModeActive)
        {
            return;
        }

        IReadOnlyList<BridgeTestMenuItem> fresh;
        try
        {
            fresh = await _testService.GetMenuAsync();
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            return;
        }

        if (UiEnded("testMenuState") || !TestModeActive)
        {
            return;
        }

        _testMenuRoot = fresh;
        _applyingLiveMenu = true;
        try
        {
            // Current tick count, so each row can compare it with its last user input.
            ApplyLiveStates(fresh, Environment.TickCount64);
        }
        finally
        {
            _applyingLiveMenu = false;
        }
    }

    /// <summary>
    /// Walks the whole tree, folded sub-menus included; entries without a cached row are skipped.
    /// Each row uses nowMs and the 1500 ms quiet window to decide whether a recent user input
    /// outranks the live value.
    /// </summary>
    private void ApplyLiveStates(IReadOnlyList<BridgeTestMenuItem> items, long nowMs)
    {
        foreach (var item in items)
        {
            if (_testItemCache.TryGetValue(item.Address, out var row))
            {
                row.ApplyLive(item, nowMs, RadialInputQuietMs);
            }

            ApplyLiveStates(item.Items, nowMs);
        }
    }

    /// <summary>
    /// Queues a slider move for a radial. It records the input time, so live reads are held off for
    /// the quiet window.
    /// </summary>
    public void QueueRadial(TestMenuItemViewModel item, double sliderValue)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Ignored outside test mode, while live values are being applied, and for changes under
        // 0.001.
        if (!TestModeActive || _applyingLiveMenu || Math.Abs(sliderValue - item.SliderValue) < 0.001)
        {
            return;
        }

        item.SliderValue = sliderValue;
        item.LastInputMs = Environment.TickCount64;
        // Touching a radial that is closed makes it the only open row among the cached rows.
        if (item.CanOpen && !item.IsOpen)
        {
            foreach (var row in _testItemCache.Values)
            {
                row.IsOpen = ReferenceEquals(row, item);
            }
        }

        using (_radialGate.EnterScope())
        {
            // The slider range is divided by 100, so 75 becomes 0.75. Repeated moves overwrite the
            // entry for that address.
            _pendingRadials[item.Address] = sliderValue / 100;
        }

        KickRadialPump();
    }

    private void KickRadialPump()
    {
        // Only one radial pump runs; the compare-exchange sets the flag atomically.
        if (Interlocked.CompareExchange(ref _radialPumpRunning, 1, 0) != 0)
        {
            return;
        }

        _ = PumpRadialsAsync();
    }

    private async Task PumpRadialsAsync()
    {
        try
        {
            while (true)
            {
                string address;
                double amount;
                using (_radialGate.EnterScope())
                {
                    if (_pendingRadials.Count == 0)
                    {
                        return;
                    }

                    (address, amount) = _pendingRadials.First();
                    // One address at a time is removed under the lock and sent outside it, so the
                    // UI can keep queuing during the await. A failed send drops that value, and
                    // the finally block restarts the pump for what is left.
                    _pendingRadials.Remove(address);
                }

                try
                {
                    await _testService.FireControlAsync(address, amount);
                }
                catch (Exception exception) when (exception is AvatarTestException or BridgeException)
                {
                    return;
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _radialPumpRunning, 0);
            // A write landing between the pump's final empty read and the flag going down found the
            // guard still set and left; this restart picks it up.
            bool more;
            using (_radialGate.EnterScope())
            {
                more = _pendingRadials.Count > 0;
            }

            if (more)
            {
                KickRadialPump();
            }
        }
    }

    /// <summary>
    /// Fetches the menu and rebuilds every row from scratch. A fetch error reaches
    /// EnterTestModeAsync, which reports the failure.
    /// </summary>
    private async Task LoadTestMenuAsync()
    {
        var menu = await _testService.GetMenuAsync();
        _testMenuRoot = menu;
        if (UiEnded("testMenuLoad"))
        {
            return;
        }

        // Emptying the cache makes rows from a previous menu give way to fresh ones.
        _testItemCache.Clear();
        RebuildTestMenu();
    }

    private void RebuildTestMenu()
    {
        // The flattened list is rebuilt completely on each call; cached rows keep their state.
        TestMenuItems.Clear();
        AddMenuLevel(_testMenuRoot, 0);
    }

    /// <summary>Flattens the editor's tree into the folding column: an expanded sub-menu row descends
    /// one level deeper. Rows are reused across rebuilds so their live state is kept.</summary>
    private void AddMenuLevel(IReadOnlyList<BridgeTestMenuItem> items, int depth)
    {
        foreach (var item in items)
        {
            // A row is created only for a new address, taking the current depth and any remembered
            // expansion.
            if (!_testItemCache.TryGetValue(item.Address, out var row))
            {
                row = new TestMenuItemViewModel(item, depth, _expandedTestAddresses.Contains(item.Address));
                _testItemCache[item.Address] = row;
            }

            TestMenuItems.Add(row);
            if (row.IsSubMenu && row.IsExpanded)
            {
                AddMenuLevel(item.Items, depth + 1);
            }
        }
    }

    private void ResetGestureSelections()
    {
        // The suppression flag keeps both resets from reaching the editor through
        // OnGestureIndexChanged.
        _suppressGestureEvents = true;
        LeftGestureIndex = 0;
        RightGestureIndex = 0;
        _suppressGestureEvents = false;
    }

    private void OnGestureIndexChanged(BridgeGestureHand hand, int gesture)
    {
        // Ignored while resetting, outside test mode, or for a negative index.
        if (_suppressGestureEvents || !TestModeActive || gesture < 0) return;
        // Not awaited; a failure shows up only as a status message.
        _ = SetGestureSafeAsync(hand, gesture);
    }

    private async Task SetGestureSafeAsync(BridgeGestureHand hand, int gesture)
    {
        try
        {
            await _testService.SetGestureAsync(hand, gesture);
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            StatusText = TryItFailureCopy.ControlStatus(exception, _strings);
        }
    }

    /// <summary>
    /// Stops the test session within the given time. Test and bridge failures and the timeout are
    /// swallowed.
    /// </summary>
    private async Task StopTestBestEffortAsync(TimeSpan timeout)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await _testService.StopAsync(cancellationToken: cts.Token);
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException or OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Resets all try-it state. It stops the poll, drops the rows, cache, expansions and queued
    /// radials, and puts both gestures back to 0 without sending them.
    /// </summary>
    private void ClearTestState()
    {
        StopTestMenuPoll();
        TestModeActive = false;
        TestMenuItems.Clear();
        _testMenuRoot = Array.Empty<BridgeTestMenuItem>();
        _testItemCache.Clear();
        _expandedTestAddresses.Clear();
        using (_radialGate.EnterScope())
        {
            _pendingRadials.Clear();
        }

        ResetGestureSelections();
    }

    /// <summary>
    /// An unlisted stage gives an empty text.
    /// </summary>
    private string TestStageText(AvatarTestStage stage) => stage switch
    {
        AvatarTestStage.SyncingToggles => _strings["Preview_StatusTestSyncing"],
        AvatarTestStage.SyncingTransforms => _strings["Preview_StatusTestSyncingTransforms"],
        AvatarTestStage.SyncingParts => _strings["Preview_StatusTestSyncingParts"],
        AvatarTestStage.InstallingPackages => _strings["Preview_StatusTestInstallingPackages"],
        AvatarTestStage.StartingEditor => _strings["Preview_StatusTestStartingEditor"],
        AvatarTestStage.Starting => _strings["Preview_StatusTestEntering"],
        AvatarTestStage.BuildingAvatar => _strings["Preview_StatusTestBuilding"],
        AvatarTestStage.Stopping => _strings["Preview_StatusTestStopping"],
        AvatarTestStage.LeavingPlayMode => _strings["Preview_StatusTestLeavingPlayMode"],
        AvatarTestStage.SyncingCustomizations => _strings["Preview_StatusTestSyncingCustomizations"],
        AvatarTestStage.CheckingLibrary => _strings["Preview_StatusTestCheckingLibrary"],
        _ => string.Empty,
    };

    /// <summary>
    /// Camera presets change the framing, so the camera revision is bumped before the call. Bridge
    /// errors are ignored, and nothing is sent without a stream.
    /// </summary>
    public async Task ApplyPresetAsync(BridgeViewportPreset preset)
    {
        if (!IsStreaming)
        {
            return;
        }

        NoteCameraMoved();
        try
        {
            await _bridge.SetViewportPresetAsync(preset);
        }
        catch (BridgeException)
        {
        }
    }

    /// <summary>Records the panel size the viewport is displayed at, and schedules the stream to match,
    /// scaled down to the frame plan's resolution class and capped at 1920x1080.</summary>
    public void RequestResolution(int pixelWidth, int pixelHeight)
    {
        // Sizes under one pixel are ignored.
        if (pixelWidth < 1 || pixelHeight < 1)
        {
            return;
        }

        // Only a real size change bumps the camera revision.
        if (pixelWidth != _panelWidth || pixelHeight != _panelHeight)
        {
            NoteCameraMoved();
        }

        _panelWidth = pixelWidth;
        _panelHeight = pixelHeight;

        // The scale never exceeds 1. Example: a 2560x1440 panel under a plan with class height 720
        // gives scale 0.5 and a 1280x720 stream, while an 800x400 panel keeps scale 1. Each
        // dimension is then capped on its own, at 1920 and 1080.
        var scale = Math.Min(1.0, (double)_framePlan.ResolutionClassHeight / pixelHeight);
        _desiredWidth = Math.Min((int)Math.Round(pixelWidth * scale), 1920);
        _desiredHeight = Math.Min((int)Math.Round(pixelHeight * scale), 1080);

        _resizeDebounce?.Cancel();
        _resizeDebounce?.Dispose();
        var debounce = new CancellationTokenSource();
        _resizeDebounce = debounce;
        // Not awaited; the debounce task runs on its own and ends quietly when a newer resize
        // cancels it.
        ApplyResolutionSoonAsync(debounce.Token);
    }

    /// <summary>
    /// After the quiet period, sends the size and frame rate (no backdrop) if a stream runs.
    /// Cancellation and bridge errors are swallowed.
    /// </summary>
    private async Task ApplyResolutionSoonAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(ResizeDebounce, cancellationToken);
            if (IsStreaming)
            {
                await _bridge.ConfigureViewportAsync(new BridgeViewportSettings(_desiredWidth, _desiredHeight, _framePlan.MaxFps, null), cancellationToken);
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or BridgeException)
        {
        }
    }

    /// <summary>Takes the user's frame-rate preference and reapplies the panel size under the new plan.</summary>
    public void SetFrameRatePreference(string preference)
    {
        // The new plan applies to the current panel size only once a size is known; otherwise it
        // waits for the first RequestResolution.
        _framePlan = ViewportFrameRatePolicy.Resolve(preference);
        if (_panelWidth > 0 && _panelHeight > 0)
        {
            RequestResolution(_panelWidth, _panelHeight);
        }
    }

    public void ReportPresentedFps(double fps) => _presentedFps = fps;

    /// <summary>
    /// Queues the action on the captured dispatcher; whether TryEnqueue succeeded is not checked.
    /// </summary>
    private void Post(Action action) => _dispatcher.TryEnqueue(() => action());

    /// <summary>
    /// Stage and status always show the same text.
    /// </summary>
    private void ReportStage(string text)
    {
        _busyStage.Report(text);
        StatusText = text;
    }

    /// <summary>
    /// Chains derived why-not texts onto the properties they read. Each group raises its dependents
    /// through base, so the chained events do not pass through this method again.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName is nameof(IsBusy) or nameof(StatusText) or nameof(TestModeActive)
            or nameof(RestoreInProgress) or nameof(SelectedAvatar) or nameof(CanTest))
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModifyWhyNot)));
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TestWhyNot)));
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BusyWhyNot)));
            return;
        }

        if (e.PropertyName == nameof(LightingDirty))
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LightingSaveWhyNot)));
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LightingRevertWhyNot)));
            return;
        }

        if (e.PropertyName == nameof(LightEffectsOn))
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LightEffectsWhyNot)));
        }
    }

    /// <summary>
    /// Opens a customize panel that was asked for while editing was blocked, once editing is
    /// allowed.
    /// </summary>
    private void OnCanModifyChanged()
    {
        OnPropertyChanged(nameof(CanModify));
        if (CanModify && CustomizePanelActive && _customizeOpenDeferred)
        {
            OpenCustomizeIfAllowed();
        }
    }

    /// <summary>
    /// Customize.OpenAsync is started without being awaited.
    /// </summary>
    private void OpenCustomizeIfAllowed()
    {
        var project = SelectedAvatar;
        if (project is null)
        {
            return;
        }

        if (!CanModify)
        {
            _customizeOpenDeferred = true;
            return;
        }

        _customizeOpenDeferred = false;
        Customize.OpenAsync(project.Id);
    }

    /// <summary>
    /// Sends zero to stop the turntable; bridge errors are ignored.
    /// </summary>
    private async Task SetTurntableAsync(bool on)
    {
        try
        {
            await _bridge.SetViewportTurntableAsync(on ? TurntableDegreesPerSecond : 0);
        }
        catch (BridgeException)
        {
        }
    }

    /// <summary>
    /// The current backdrop color as a literal, used in settings and in the backdrop pump.
    /// </summary>
    private string BackdropHtml => StudioBackgrounds.ToLiteral(BackdropColor.R, BackdropColor.G, BackdropColor.B);

    /// <summary>
    /// Backdrops[0] is the stage-night swatch. Its new color shows at once only while stage-night
    /// is the current choice.
    /// </summary>
    public void SetStageNightColor(Windows.UI.Color color)
    {
        Backdrops[0].Color = color;
        if (_backdropChoice == "stage-night")
        {
            ApplyBackdrop(_backdropChoice);
        }
    }

    /// <summary>
    /// While the draft preset has its own backdrop, a swatch pick edits the preset. Otherwise it
    /// changes and saves the project backdrop.
    /// </summary>
    public void SelectBackdropSwatch(string id)
    {
        if (BackdropBelongsToPreset)
        {
            EditPresetBackdrop(id);
            return;
        }

        ApplyBackdrop(id);
        CommitBackdrop();
    }

    /// <summary>
    /// Shows a color while the picker moves. For the project backdrop it is not saved until
    /// CommitBackdrop; for a preset backdrop it edits the draft.
    /// </summary>
    public void PreviewBackdropColor(Windows.UI.Color color)
    {
        var literal = StudioBackgrounds.ToLiteral(color.R, color.G, color.B);
        if (BackdropBelongsToPreset)
        {
            EditPresetBackdrop(literal);
            return;
        }

        ApplyBackdrop(literal);
    }

    /// <summary>
    /// Saves the current choice as the project backdrop. Nothing happens while the preset owns the
    /// backdrop or no project is selected.
    /// </summary>
    public void CommitBackdrop()
    {
        if (BackdropBelongsToPreset || SelectedAvatar is not { } project)
        {
            return;
        }

        _projectBackdrop = _backdropChoice;
        // stage-night is stored as null, the same as no choice. Any other swatch id or color
        // literal is stored as it is.
        var stored = _backdropChoice == "stage-night" ? null : _backdropChoice;
        if (project.StudioBackground == stored)
        {
            return;
        }

        project.StudioBackground = stored;
        // Both the bound project object and the repository copy are updated, and only when the
        // value changed.
        var persisted = _projects.Find(project.Id);
        if (persisted is not null)
        {
            persisted.StudioBackground = stored;
            _projects.Upsert(persisted);
        }
    }

    /// <summary>
    /// Resolves a choice into a color and sends it. A color literal uses its own RGB, and a swatch
    /// id takes that swatch's color. Null or anything unrecognized falls back to stage-night and
    /// the first swatch.
    /// </summary>
    private void ApplyBackdrop(string? choice)
    {
        Windows.UI.Color color;
        if (choice is not null && StudioBackgrounds.TryParseLiteral(choice, out var red, out var green, out var blue))
        {
            color = Windows.UI.Color.FromArgb(255, red, green, blue);
        }
        else if (choice is not null && StudioBackgrounds.IsSwatchId(choice))
        {
            color = Backdrops.First(s => s.Id == choice).Color;
        }
        else
        {
            choice = "stage-night";
            color = Backdrops[0].Color;
        }

        _backdropChoice = choice;
        foreach (var swatch in Backdrops)
        {
            swatch.IsSelected = swatch.Id == choice;
        }

        BackdropColor = color;
        // Latest-wins slot: a newer color replaces any unsent one.
        Volatile.Write(ref _pendingBackdrop, BackdropHtml);
        TryStartBackdropPump();
    }

    private void TryStartBackdropPump()
    {
        // Nothing is sent without a stream. A start sends the backdrop through its settings
        // instead.
        if (!IsStreaming || Volatile.Read(in _pendingBackdrop) is null
            || Interlocked.CompareExchange(ref _backdropPumpRunning, 1, 0) != 0)
        {
            return;
        }

        PumpBackdropAsync().FireAndForget("viewport background");
    }

    /// <summary>
    /// Sends the newest pending color until the slot is empty, so colors set in the meantime
    /// collapse to the last one. Bridge errors are ignored per call. The finally block drops the
    /// guard and checks again, catching a color written just as the loop ended.
    /// </summary>
    private async Task PumpBackdropAsync()
    {
        try
        {
            while (Interlocked.Exchange(ref _pendingBackdrop, null) is { } backdrop)
            {
                try
                {
                    await _bridge.ConfigureViewportAsync(new BridgeViewportSettings(null, null, null, backdrop));
                }
                catch (BridgeException)
                {
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _backdropPumpRunning, 0);
            TryStartBackdropPump();
        }
    }

    private static string BackdropNameKey(string id) => id switch
    {
        "stage-night" => "Studio_StageBackdropName",
        "studio" => "Preview_BackdropStudio",
        "gray" => "Preview_BackdropGray",
        "sky" => "Preview_BackdropSky",
        "green-screen" => "Preview_BackdropGreenScreen",
        _ => throw new ArgumentOutOfRangeException(nameof(id), id, "Unknown backdrop swatch."),
    };

    /// <summary>
    /// An id without a fixed color takes the studio swatch's color.
    /// </summary>
    private static Windows.UI.Color FixedBackdropColor(string id)
    {
        if (!StudioBackgrounds.TryGetFixedColor(id, out var red, out var green, out var blue))
        {
            StudioBackgrounds.TryGetFixedColor("studio", out red, out green, out blue);
        }

        return Windows.UI.Color.FromArgb(255, red, green, blue);
    }

    [ObservableProperty]
    public partial string LightingPresetName { get; private set; }

    /// <summary>The draft differs from what was applied.</summary>
    [ObservableProperty]
    public partial bool LightingDirty { get; private set; }

    [ObservableProperty]
    public partial bool LightingIsBuiltIn { get; private set; }

    [ObservableProperty]
    public partial bool LightVolumesMissing { get; private set; }

    [ObservableProperty]
    public partial bool PostProcessingMissing { get; private set; }

    [ObservableProperty] private bool _lightSceneMode = true;
    [ObservableProperty] private bool _lightBaked;

    /// <summary>True when the preset wants baked lighting and the open project has none.</summary>
    [ObservableProperty]
    public partial bool BakedLightingUnavailable { get; private set; }

    [ObservableProperty] private int _lightWorldIndex;
    /// <summary>Horizontal bearing of the world's key light.</summary>
    [ObservableProperty] private double _lightKeyYaw;
    [ObservableProperty] private double _lightKeyPitch;
    [ObservableProperty] private double _lightKeyIntensity;
    [ObservableProperty] private bool _lightKeyShadows;
    [ObservableProperty] private Windows.UI.Color _lightKeyColor;
    /// <summary>Top of the two hemisphere ambient stops.</summary>
    [ObservableProperty] private Windows.UI.Color _lightAmbientSky;
    /// <summary>Bottom of the two hemisphere ambient stops.</summary>
    [ObservableProperty] private Windows.UI.Color _lightAmbientGround;
    [ObservableProperty] private double _lightAmbientIntensity;
    [ObservableProperty] private double _lightWorldLights;
    [ObservableProperty] private bool _lightEffectsOn;
    [ObservableProperty] private double _lightBloom;
    [ObservableProperty] private double _lightBloomThreshold;
    [ObservableProperty] private int _lightToneIndex;

    public bool LightCustomEnabled => !LightSceneMode;
    public Visibility LightCustomVisibility => LightSceneMode ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// The lighting visibility members read the editor's draft, which InitializeLighting sets up in
    /// the constructor.
    /// </summary>
    public Visibility LightBackgroundVisibility => LightingPresetMapper.UsesBackground(_lightingEditor!.Draft)
        ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// The baked switch hides in scene mode and for the default world.
    /// </summary>
    public Visibility LightBakedSwitchVisibility => LightSceneMode || _lightingEditor!.Draft.World == default
        ? Visibility.Collapsed : Visibility.Visible;
    public Visibility LightKeyAmbientVisibility => LightSceneMode || LightingPresetMapper.IsBaked(_lightingEditor!.Draft)
        ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// The color wheel shows when either the key and ambient controls or the background control is
    /// visible.
    /// </summary>
    public Visibility LightColorWheelVisibility => LightKeyAmbientVisibility == Visibility.Visible
        || LightBackgroundVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
    public Visibility LightBakedNoteVisibility => !LightSceneMode && LightingPresetMapper.IsBaked(_lightingEditor!.Draft)
        ? Visibility.Visible : Visibility.Collapsed;

    public Visibility BakedUnavailableNoteVisibility => BakedLightingUnavailable && !LightSceneMode
        && LightingPresetMapper.IsBaked(_lightingEditor!.Draft) ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// World-lights control only for a custom preset in the outdoor world.
    /// </summary>
    public Visibility LightWorldLightsVisibility => !LightSceneMode
        && _lightingEditor!.Draft.World is LightingWorld.Outdoor
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>Built-in presets cannot be saved.</summary>
    public Visibility LightSaveVisibility => LightingIsBuiltIn ? Visibility.Collapsed : Visibility.Visible;

    public Visibility LightingDirtyVisibility => LightingDirty ? Visibility.Visible : Visibility.Collapsed;

    public string LightingSaveWhyNot => ReasonText.Of(LightingWhyNot.Save(LightingDirty), _strings);
    public string LightingRevertWhyNot => ReasonText.Of(LightingWhyNot.Revert(LightingDirty), _strings);

    public string LightEffectsWhyNot => ReasonText.Of(LightingWhyNot.Effect(LightEffectsOn), _strings);

    public Visibility LightVolumesNoteVisibility => LightVolumesMissing && !LightSceneMode
        && _lightingEditor!.Draft.World is LightingWorld.Outdoor
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// The missing post-processing note matters only when effects would be used: in scene mode, or
    /// with effects on.
    /// </summary>
    public Visibility PostProcessingNoteVisibility => PostProcessingMissing
        && (LightSceneMode || LightEffectsOn)
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// The quick-off note shows under the same conditions as the post-processing note.
    /// </summary>
    public Visibility PostFxOffNoteVisibility => _postFxOff && (LightSceneMode || LightEffectsOn)
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Creates the editor over the library and copies its draft into the controls. Nothing is sent
    /// to a viewport here.
    /// </summary>
    private void InitializeLighting(LightingPresetLibraryService library)
    {
        _lightingPresets = library;
        _lightingEditor = new LightingPresetEditor(library);
        RefreshLightingPresets();
        LoadLightingEditor();
    }

    // Value of the transient quick switch, not of the saved preset: flipping it does not mark the
    // preset dirty.
    public void SetPostFxQuickOff(bool off)
    {
        if (_postFxOff == off)
        {
            return;
        }

        // Only the bridge body changes. The draft and the dirty state stay as they are.
        _postFxOff = off;
        OnPropertyChanged(nameof(PostFxOffNoteVisibility));
        QueueLighting();
    }

    /// <summary>
    /// Opens the preset, records it on the project, and refreshes the controls, backdrop and
    /// lighting.
    /// </summary>
    public void SelectLightingPreset(Guid id)
    {
        _lightingEditor!.Open(id);
        RememberLightingPreset();
        LightingPresetChanged();
    }

    /// <summary>False means nothing was written.</summary>
    public bool SaveLightingPreset()
    {
        // False means the editor wrote nothing, so the list and controls stay as they are.
        if (!_lightingEditor!.Save())
        {
            return false;
        }

        RefreshLightingPresets();
        LightingPresetChanged();
        return true;
    }

    public void SaveLightingPresetAs(string name)
    {
        // The project's backdrop is passed to SaveAs along with the new name.
        _lightingEditor!.SaveAs(name, _projectBackdrop);
        RememberLightingPreset();
        RefreshLightingPresets();
        LightingPresetChanged();
    }

    public void RevertLightingPreset()
    {
        _lightingEditor!.Revert();
        LightingPresetChanged();
    }

    public void DuplicateLightingPreset(Guid id, string name)
    {
        // A null copy leaves everything as it was.
        var copy = _lightingPresets?.Duplicate(id, name);
        if (copy is null)
        {
            return;
        }

        // Selecting first records the choice. Refreshing afterwards lists the copy with its
        // selection mark, because the list built during selection did not yet hold it.
        SelectLightingPreset(copy.Id);
        RefreshLightingPresets();
    }

    public void RenameLightingPreset(Guid id, string name)
    {
        if (_lightingEditor!.Rename(id, name))
        {
            RefreshLightingPresets();
            LightingPresetName = DisplayNameOf(_lightingEditor.Active);
        }
    }

    public void DeleteLightingPreset(Guid id)
    {
        // Read before Delete, since the active preset can change with it. Only then is the new
        // active one recorded and loaded.
        var deletingActive = id == _lightingEditor!.Active.Id;
        if (!_lightingEditor.Delete(id))
        {
            return;
        }

        RefreshLightingPresets();
        if (deletingActive)
        {
            RememberLightingPreset();
            LightingPresetChanged();
        }
    }

    /// <summary>Built-ins show translated names; saved presets show what their author wrote.</summary>
    public string DisplayNameOf(LightingPreset preset)
    {
        var key = BuiltInKey(preset.Id);
        // Built-ins use the key Studio_LightingPreset_ plus their built-in name.
        return key is null ? preset.Name : _strings["Studio_LightingPreset_" + key];
    }

    public string LightingPresetDisplayName(Guid id)
        => LightingPresets.FirstOrDefault(r => r.Id == id)?.DisplayName ?? string.Empty;

    /// <summary>Opening a project resets the studio to its own stored look.</summary>
    private void OpenProjectLighting(AvatarProject project)
    {
        // A stored backdrop that is neither a swatch id nor a color literal falls back to
        // stage-night.
        _projectBackdrop = StudioBackgrounds.IsSwatchId(project.StudioBackground) ||
            StudioBackgrounds.TryParseLiteral(project.StudioBackground, out _, out _, out _)
            ? project.StudioBackground!
            : "stage-night";
        _lightingEditor!.Open(project.LightingPresetId);
        RefreshLightingPresets();
        LightingPresetChanged();
    }

    private void RememberLightingPreset()
    {
        var project = SelectedAvatar;
        if (project is null)
        {
            return;
        }

        // The Colour built-in is recorded as null, the default; any other preset is stored by its
        // id.
        var recorded = _lightingEditor!.Active.Id == BuiltInLightingPresets.ColourId
            ? null
            : (Guid?)_lightingEditor.Active.Id;
        if (project.LightingPresetId == recorded)
        {
            return;
        }

        project.LightingPresetId = recorded;
        var persisted = _projects.Find(project.Id);
        if (persisted is not null)
        {
            persisted.LightingPresetId = recorded;
            _projects.Upsert(persisted);
        }
    }

    private void RefreshLightingPresets()
    {
        LightingPresets.Clear();
        foreach (var preset in _lightingEditor!.ListPresets())
        {
            var key = BuiltInKey(preset.Id);
            // Each row gets a key: the built-in's name, or the preset id in 32-digit N form.
            LightingPresets.Add(new LightingPresetRow(preset.Id, DisplayNameOf(preset), key is not null, key ?? preset.Id.ToString("N")) { IsSelected = preset.Id == _lightingEditor.Active.Id });
        }
    }

    private void LightingPresetChanged()
    {
        foreach (var row in LightingPresets)
        {
            row.IsSelected = row.Id == _lightingEditor!.Active.Id;
        }

        // Controls, name, built-in flag, backdrop and lighting all follow the editor's active
        // preset and draft.
        LightingPresetName = DisplayNameOf(_lightingEditor!.Active);
        LightingIsBuiltIn = _lightingEditor.ActiveIsBuiltIn;
        LoadLightingEditor();
        // A preset with its own backdrop owns it; otherwise the project's backdrop shows.
        ApplyBackdrop(_lightingEditor.Draft.Background ?? _projectBackdrop);
        LightingEdited();
    }

    /// <summary>
    /// Copies the draft into the bound controls. Enums go through their int values, and colors
    /// through ColorOf, which shows white for a value it cannot parse. The loading flag keeps each
    /// property handler from treating the copy as an edit.
    /// </summary>
    private void LoadLightingEditor()
    {
        var preset = _lightingEditor!.Draft;
        _loadingLighting = true;
        try
        {
            LightSceneMode = preset.SceneLighting;
            LightWorldIndex = (int)preset.World;
            LightBaked = preset.Baked;
            LightKeyYaw = preset.KeyYaw;
            LightKeyPitch = preset.KeyPitch;
            LightKeyIntensity = preset.KeyIntensity;
            LightKeyShadows = preset.KeyShadows;
            LightKeyColor = ColorOf(preset.KeyColor);
            LightAmbientSky = ColorOf(preset.AmbientSky);
            LightAmbientGround = ColorOf(preset.AmbientGround);
            LightAmbientIntensity = preset.AmbientIntensity;
            LightWorldLights = preset.WorldLightsIntensity;
            LightEffectsOn = preset.PostFxEnabled;
            LightBloom = preset.BloomIntensity;
            LightBloomThreshold = preset.BloomThreshold;
            LightToneIndex = (int)preset.Tone;
        }
        finally
        {
            _loadingLighting = false;
        }
    }

    private void LightingEdited()
    {
        // Dirty state comes from the editor, after which every draft-dependent visibility is
        // raised and the lighting is queued.
        LightingDirty = _lightingEditor!.IsDirty;
        OnPropertyChanged(nameof(LightingDirtyVisibility));
        OnPropertyChanged(nameof(LightSaveVisibility));
        OnPropertyChanged(nameof(LightCustomEnabled));
        OnPropertyChanged(nameof(LightCustomVisibility));
        OnPropertyChanged(nameof(LightBackgroundVisibility));
        OnPropertyChanged(nameof(LightWorldLightsVisibility));
        OnPropertyChanged(nameof(LightBakedSwitchVisibility));
        OnPropertyChanged(nameof(LightKeyAmbientVisibility));
        OnPropertyChanged(nameof(LightColorWheelVisibility));
        OnPropertyChanged(nameof(LightBakedNoteVisibility));
        OnPropertyChanged(nameof(BakedUnavailableNoteVisibility));
        OnPropertyChanged(nameof(LightVolumesNoteVisibility));
        OnPropertyChanged(nameof(PostProcessingNoteVisibility));
        OnPropertyChanged(nameof(PostFxOffNoteVisibility));
        QueueLighting();
    }

    /// <summary>A control edit: mutates the draft. Copying the draft into the controls does not come
    /// through here.</summary>
    private void EditDraft(Action<LightingPreset> edit)
    {
        // Values copied in by LoadLightingEditor are not edits.
        if (_loadingLighting)
        {
            return;
        }

        edit(_lightingEditor!.Draft);
        LightingEdited();
    }

    /// <summary>True while the draft carries its own backdrop.</summary>
    private bool BackdropBelongsToPreset => _lightingEditor!.Draft.Background is not null;

    private void EditPresetBackdrop(string choice)
    {
        // The draft backdrop is set before ApplyBackdrop, so the new backdrop reaches both the
        // view and the queued lighting body.
        _lightingEditor!.Draft.Background = choice;
        ApplyBackdrop(choice);
        LightingEdited();
    }

    /// <summary>Queues the current preset for delivery; one pump keeps one call in flight.</summary>
    private void QueueLighting()
    {
        // _lightingBody is updated even without a stream, so the next start sends the current
        // look. The pending slot is only sent while streaming.
        var body = LightingPresetMapper.ToBridge(_lightingEditor!.Draft, _postFxOff);
        Volatile.Write(ref _lightingBody, body);
        Volatile.Write(ref _pendingLighting, body);
        TryStartLightingPump();
    }

    private void TryStartLightingPump()
    {
        // Without a stream the pending body stays in place. StartStreamAsync then clears it,
        // because the start sends _lightingBody.
        if (!IsStreaming || Volatile.Read(in _pendingLighting) is null
            || Interlocked.CompareExchange(ref _lightingPumpRunning, 1, 0) != 0)
        {
            return;
        }

        PumpLightingAsync().FireAndForget("viewport lighting");
    }

    /// <summary>
    /// Sends the newest pending body until the slot is empty, noting which optional packages each
    /// answer reports. Bridge errors are ignored per call, and the call uses
    /// CancellationToken.None.
    /// </summary>
    private async Task PumpLightingAsync()
    {
        try
        {
            while (Interlocked.Exchange(ref _pendingLighting, null) is { } body)
            {
                try
                {
                    var after = await _bridge.SetViewportLightingAsync(body, CancellationToken.None);
                    NoteOptionalPackages(after);
                }
                catch (BridgeException)
                {
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _lightingPumpRunning, 0);
            // A write landing between the loop's final empty read and the flag going down found the
            // guard still set and left; this restart picks it up.
            TryStartLightingPump();
        }
    }

    /// <summary>
    /// Any pending body is dropped, since this call sends the latest one.
    /// </summary>
    private async Task ResendLightingAsync(CancellationToken cancellationToken)
    {
        Interlocked.Exchange(ref _pendingLighting, null);
        NoteOptionalPackages(await _bridge.SetViewportLightingAsync(Volatile.Read(in _lightingBody), cancellationToken));
    }

    /// <summary>
    /// Copies the editor's optional-package flags into properties on the UI thread: directly when
    /// already on it, and otherwise queued.
    /// </summary>
    private void NoteOptionalPackages(BridgeViewportStatus status)
    {
        void note()
        {
            var missing = status.LightVolumesMissing;
            LightVolumesMissing = missing;
            PostProcessingMissing = status.PostProcessingMissing;
            BakedLightingUnavailable = status.BakedLightingUnavailable;
            OnPropertyChanged(nameof(BakedUnavailableNoteVisibility));
            OnPropertyChanged(nameof(LightVolumesNoteVisibility));
            OnPropertyChanged(nameof(PostProcessingNoteVisibility));
        }

        if (_dispatcher.HasThreadAccess)
        {
            note();
            return;
        }

        _dispatcher.TryEnqueue(note);
    }

    /// <summary>
    /// Built-in ids map to fixed names used in string keys and row keys; saved presets give null.
    /// </summary>
    private static string? BuiltInKey(Guid id)
    {
        if (id == BuiltInLightingPresets.ColourId)
        {
            return "Color";
        }

        if (id == BuiltInLightingPresets.ChillId)
        {
            return "Chill";
        }

        if (id == BuiltInLightingPresets.ClubId)
        {
            return "Club";
        }

        return id == BuiltInLightingPresets.OutdoorId ? "Outdoor" : null;
    }

    /// <summary>
    /// Parses a color literal; anything unparsable, null included, becomes opaque white.
    /// </summary>
    private static Windows.UI.Color ColorOf(string? html)
        => StudioBackgrounds.TryParseLiteral(html, out var red, out var green, out var blue)
        ? Windows.UI.Color.FromArgb(255, red, green, blue)
        : Windows.UI.Color.FromArgb(255, 255, 255, 255);

    private static string HtmlOf(Windows.UI.Color color)
        => StudioBackgrounds.ToLiteral(color.R, color.G, color.B);

    private PlayModeNotice Notice => _playModeNotice ??= new(_strings);

    [ObservableProperty]
    public partial bool PlayModeNoticeOpen { get; private set; }

    [ObservableProperty]
    public partial string PlayModeNoticeText { get; private set; }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(PlayModeStopVisibility))]
    public partial bool PlayModeStopping { get; private set; }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(PlayModeStopVisibility))]
    public partial bool PlayModeNoticeForWindow { get; private set; }

    /// <summary>
    /// The stop button shows only while no stop is running and the notice is not about a window.
    /// </summary>
    public Visibility PlayModeStopVisibility => !PlayModeStopping && !PlayModeNoticeForWindow
        ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The hold's event is posted to the dispatcher before the notice reads hold state.
    /// </summary>
    private void OnPlayModeHoldChanged(object? sender, EventArgs e) => Post(UpdatePlayModeNotice);

    /// <summary>
    /// Feeds the hold's state and whether a test is starting or running into the notice, then
    /// copies the notice into the bound properties. Nothing happens when UiEnded is true or there
    /// is no hold.
    /// </summary>
    private void UpdatePlayModeNotice()
    {
        if (UiEnded("playModeNotice") || _playModeHold is null)
        {
            return;
        }

        Notice.Follow(_playModeHold.IsHeld, _playModeHold.InTestSession, TestStartInProgress || TestModeActive,
            _playModeHold.UserPlayModeReads, _playModeHold.ForWindow);
        ApplyPlayModeNotice();
    }

    private void ApplyPlayModeNotice()
    {
        PlayModeNoticeOpen = Notice.Open;
        PlayModeNoticeText = Notice.Text;
        PlayModeStopping = Notice.Stopping;
        PlayModeNoticeForWindow = Notice.ForWindow;
    }

    /// <summary>
    /// Asks the test service to leave play mode for the selected project. The notice reads the user
    /// play-mode count and reapplies itself as the stop progresses.
    /// </summary>
    public async Task StopPlayModeAsync()
    {
        if (SelectedAvatar is not { } project)
        {
            return;
        }

        await Notice.StopAsync(
            () => _testService.LeavePlayModeAsync(project.Id),
            () => _playModeHold?.UserPlayModeReads ?? 0,
            ApplyPlayModeNotice);
    }

    /// <summary>
    /// A new selection closes the customize panel, clears retry, detaches customization and loads
    /// that project's lighting. A running test is stopped and its state cleared, and a running
    /// stream begins stopping.
    /// </summary>
    partial void OnSelectedAvatarChanged(AvatarProject? value)
    {
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(CanTest));
        OnPropertyChanged(nameof(NotPreviewableHintVisibility));
        CustomizePanelActive = false;
        RetryOffered = false;
        Customize.Detach();
        if (value is not null)
        {
            OpenProjectLighting(value);
        }

        if (TestModeActive || _testTransition)
        {
            // Not awaited; the menu state is cleared right away.
            _ = StopTestBestEffortAsync(TimeSpan.FromSeconds(5));
            ClearTestState();
        }

        if (IsStreaming)
        {
            // The stop runs in the background. The task is kept so CloseProjectAsync and
            // EnterTestModeAsync can wait for it.
            _pendingStreamStop = StopPreviewAsync();
        }
    }

    partial void OnIsStreamingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(StartVisibility));
        OnPropertyChanged(nameof(StopVisibility));
        OnPropertyChanged(nameof(ControlsVisibility));
        if (!value)
        {
            // Without a stream, the diagnostics readout is emptied and the customize panel closes.
            DiagnosticsText = string.Empty;
            CustomizePanelActive = false;
        }
    }

    partial void OnIsRecoveringChanged(bool value)
    {
        if (!value)
        {
            // Ending recovery also ends the still-preparing hold the watchdog checks.
            _streamPreparing = false;
        }

        OnPropertyChanged(nameof(RecoveryOverlayVisibility));
    }

    partial void OnIsBusyChanged(bool value)
    {
        // The busy stage switches with IsBusy, and the gates and any deferred customize open are
        // re-evaluated.
        _busyStage.SetBusy(value);
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(CanTest));
        OnCanModifyChanged();
    }

    partial void OnTurntableOnChanged(bool value)
    {
        // The revision moves even without a stream. The new state is sent only while streaming;
        // otherwise a later start resends it as the Turntable follow-up.
        NoteCameraMoved();
        if (!IsStreaming)
        {
            return;
        }

        _ = SetTurntableAsync(value);
    }

    partial void OnTestModeActiveChanged(bool value)
    {
        // The notice tracks whether a test is running.
        UpdatePlayModeNotice();
        OnPropertyChanged(nameof(CanTest));
        OnPropertyChanged(nameof(TestPanelVisibility));
        OnPropertyChanged(nameof(TestButtonVisibility));
        OnPropertyChanged(nameof(ExitTestButtonVisibility));
        OnCanModifyChanged();
    }

    partial void OnTestStartInProgressChanged(bool value) => UpdatePlayModeNotice();

    partial void OnLeftGestureIndexChanged(int value) => OnGestureIndexChanged(BridgeGestureHand.Left, value);

    partial void OnRightGestureIndexChanged(int value) => OnGestureIndexChanged(BridgeGestureHand.Right, value);

    partial void OnCustomizePanelActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(CustomizePanelVisibility));
        if (value)
        {
            OpenCustomizeIfAllowed();
        }
        else
        {
            // Closing drops a deferred open and commits the customize panel's edits and
            // blendshapes.
            _customizeOpenDeferred = false;
            Customize.Commit();
            Customize.CommitBlendshapes();
        }
    }

    partial void OnRestoreInProgressChanged(bool value)
    {
        OnPropertyChanged(nameof(CanTest));
        OnCanModifyChanged();
    }

    /// <summary>
    /// Switching scene mode reapplies the backdrop, preferring the preset's own over the project's.
    /// </summary>
    partial void OnLightSceneModeChanged(bool value) => EditDraft(d =>
    {
        d.SceneLighting = value;
        ApplyBackdrop(d.Background ?? _projectBackdrop);
    });

    partial void OnLightBakedChanged(bool value) => EditDraft(d => d.Baked = value);

    partial void OnLightWorldIndexChanged(int value) => EditDraft(d =>
    {
        // An undefined index falls back to the default world, and the backdrop is reapplied.
        d.World = Enum.IsDefined((LightingWorld)value) ? (LightingWorld)value : default;
        ApplyBackdrop(d.Background ?? _projectBackdrop);
    });

    partial void OnLightKeyYawChanged(double value) => EditDraft(d => d.KeyYaw = value);

    partial void OnLightKeyPitchChanged(double value) => EditDraft(d => d.KeyPitch = value);

    partial void OnLightKeyIntensityChanged(double value) => EditDraft(d => d.KeyIntensity = value);

    partial void OnLightKeyShadowsChanged(bool value) => EditDraft(d => d.KeyShadows = value);

    partial void OnLightKeyColorChanged(Windows.UI.Color value) => EditDraft(d => d.KeyColor = HtmlOf(value));

    partial void OnLightAmbientSkyChanged(Windows.UI.Color value) => EditDraft(d =>
    {
        d.AmbientSky = HtmlOf(value);
        // The equator colour is recomputed as the midpoint of sky and ground whenever either
        // changes.
        d.AmbientEquator = LightingPresetValues.MidpointEquator(d.AmbientSky, d.AmbientGround);
    });

    partial void OnLightAmbientGroundChanged(Windows.UI.Color value) => EditDraft(d =>
    {
        d.AmbientGround = HtmlOf(value);
        d.AmbientEquator = LightingPresetValues.MidpointEquator(d.AmbientSky, d.AmbientGround);
    });

    partial void OnLightAmbientIntensityChanged(double value) => EditDraft(d => d.AmbientIntensity = value);

    partial void OnLightWorldLightsChanged(double value) => EditDraft(d => d.WorldLightsIntensity = value);

    partial void OnLightEffectsOnChanged(bool value) => EditDraft(d => d.PostFxEnabled = value);

    partial void OnLightBloomChanged(double value) => EditDraft(d => d.BloomIntensity = value);

    partial void OnLightBloomThresholdChanged(double value) => EditDraft(d => d.BloomThreshold = value);

    /// <summary>
    /// Index 1 selects ACES; every other index gives neutral tone mapping.
    /// </summary>
    partial void OnLightToneIndexChanged(int value)
        => EditDraft(d => d.Tone = value == 1 ? LightingTone.Aces : LightingTone.Neutral);

    /// <summary>
    /// Bits are ordered as the steps are sent. ApplyFollowUpsAsync depends on that order for its
    /// step - 1 mask.
    /// </summary>
    [Flags]
    private enum StreamFollowUp
    {
        None = 0,
        Align = 1,
        Turntable = 2,
        Overlay = 4,
        Gizmo = 8,
    }
}
