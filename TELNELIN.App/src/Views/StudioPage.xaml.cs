/*
 * Declares the per-page state of the studio page's partial class: readonly services and helpers
 * that are assigned once at construction, and mutable fields that track the picked style card, the
 * active rail and preset toggle buttons, onboarding tour progress, the scene restore notice, and
 * in-progress drag and lighting colour targets.
 */
using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Settings;
using Windows.Storage.Pickers;

namespace TELNELIN.App.Views;

/// <summary>
/// Studio: viewport + library strip + inspector tabs. The panel region is the
/// host each phase fills.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Readonly fields can be assigned only in a constructor or initializer, so these references
    /// stay fixed for the page's lifetime.
    /// </summary>
    private readonly ILocalizedStrings _strings;
    private readonly PhysBoneGrabPointerSink _testGrabSink;
    private readonly StudioClickPicker _clickPicker;
    private CustomizeMaterialViewModel _pickedStyleCard;
    private ToggleButton _activeRailButton;
    private ToggleButton _activePresetButton;
    private UnsavedSceneRestoreTrigger _sceneRestoreTrigger;
    /// <summary>
    /// Volatile makes each read see the latest write from any thread without locking, but it does
    /// not make a read-then-write sequence atomic.
    /// </summary>
    private volatile SceneRestoreNoticeState _sceneRestoreNotice;
    private OnboardingTourStep? _tourStep;
    private Guid? _tourBaseAssetId;
    private Guid? _tourOutfitAssetId;
    private bool _tourLayoutHooked;
    private string _tourStudioStage;
    private TeachingTip _tourHeldTip;
    private long _tourOpenedAtTicks;
    private DispatcherQueueTimer _tourRetryTimer;
    private (int Left, int Right)? _tourGestureBaseline;
    private bool _tourFinaleCelebrated;
    private FrameworkElement _tourViewportTarget;
    private Point _tourOpenOrigin;
    private readonly IAppSettingsService _settings;
    private bool _socketTipLayoutHooked;
    private bool _libraryRebuildQueued;

    private InterfaceSettingsStore _interfaceStore;

    private AbilityRowViewModel _draggedAbilityRow;
    private TransformObjectRowViewModel _draggedObjectRow;
    private LightingColorTarget _lightingColorTarget;
}
