/*
 * Connects the Studio page's markup objects to code. Connect receives a numeric connection id and
 * the object built for that id, and one switch on the id stores the object in one of the internal
 * fields below, subscribes page handlers to its events, or does both. The fields are how the rest
 * of the partial page reaches named controls, and each holds null until its id has been passed to
 * Connect. Objects that get no field are reachable only through the sender argument of their
 * handlers. Many ids share one handler, so those handlers must tell their sources apart
 * themselves.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.History;
using TELNELIN.Core.Wardrobe;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinRT;

namespace TELNELIN.App.Views;

/// <summary>
/// Studio page: 3D viewport, editing panels behind the left rail, history dock,
/// lighting and transform toolbars, and the guided-tour teaching tips.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
#pragma warning disable CS0169, CS0414, CS0649 // Assigned by Connect from the page's XAML.
    /// <summary>
    /// Root holds null until id 128 reaches Connect, and the same is true of every field here. Each
    /// field is filled by a single case of the switch, so code that runs before its control's id
    /// has been connected sees null.
    /// </summary>
    internal Grid                                   Root;
    /// <summary>
    /// Viewport is assigned in case 129 and Connect attaches no events to it.
    /// </summary>
    internal ViewportHost                           Viewport;
    /// <summary>
    /// StartOverlay, CompileOfferPanel and RetryOfferPanel are stored with no events attached. The
    /// Preview buttons at the end of the switch carry the Click handlers.
    /// </summary>
    internal StackPanel                             StartOverlay;
    internal StackPanel                             CompileOfferPanel;
    internal StackPanel                             RetryOfferPanel;
    internal Grid                                   TitleBarArea;
    /// <summary>
    /// TourConfetti is stored from id 135 with no events. Its type is written with the full
    /// TELNELIN.App.Controls name even though that namespace is imported at the top.
    /// </summary>
    internal TELNELIN.App.Controls.ConfettiOverlay       TourConfetti;
    /// <summary>
    /// The eleven tour tips, from TourBaseTip to TourFinishTip, share OnTourTipSkip for the close
    /// button and OnTourTipClosed for every close. Only the AutoSave, Camera, GoLive and Finish
    /// tips also wire an action button.
    /// </summary>
    internal TeachingTip                            TourBaseTip;
    internal TeachingTip                            TourOutfitTip;
    internal TeachingTip                            TourStyleTip;
    internal TeachingTip                            TourAutoSaveTip;
    internal TeachingTip                            TourTryItTip;
    internal TeachingTip                            TourGestureTip;
    internal TeachingTip                            TourToggleTip;
    internal TeachingTip                            TourCameraTip;
    internal TeachingTip                            TourExitTestTip;
    internal TeachingTip                            TourGoLiveTip;
    internal TeachingTip                            TourFinishTip;
    /// <summary>
    /// The two socket tips are wired differently from the tour tips. They get only Closed, handled
    /// by OnSocketTipClosed, with no close-button or action-button handler.
    /// </summary>
    internal TeachingTip                            TourSocketRowTip;
    internal TeachingTip                            TourSocketModeTip;
    /// <summary>
    /// PanelColumn is a ColumnDefinition rather than a UIElement, so it exposes none of the input
    /// or layout events used elsewhere and is only stored.
    /// </summary>
    internal ColumnDefinition                       PanelColumn;
    internal StackPanel                             StageHeader;
    /// <summary>
    /// HistoryDock subscribes SizeChanged in case 151. RailCard, TransformToolbar,
    /// TransformModalReadout and CameraDock are Borders that are only stored.
    /// </summary>
    internal Border                                 HistoryDock;
    internal Border                                 RailCard;
    internal Border                                 TransformToolbar;
    internal Border                                 TransformModalReadout;
    internal Border                                 CameraDock;
    internal TextBlock                              PanelHeader;
    internal ScrollViewer                           PanelScroll;
    /// <summary>
    /// WardrobePanel and PanelHostGate are ContentControls and are only stored. WardrobeGrid
    /// carries ItemClick and SizeChanged, WardrobeSearch carries TextChanged, and
    /// WardrobeLibraryButton shares OnOpenLibraryClick with BaseLibraryButton.
    /// </summary>
    internal ContentControl                         WardrobePanel;
    internal GridView                               WardrobeGrid;
    internal CheckBox                               ShowIncompatibleCheck;
    /// <summary>
    /// All seven InfoBars in this class are stored with no events attached in Connect:
    /// WardrobeTapRefusedBar, TestStartErrorBar, TransformNotInSceneBar, ModifyGateBar,
    /// PlayModeNoticeBar, HistoryNotice and SceneRestoreNotice.
    /// </summary>
    internal InfoBar                                WardrobeTapRefusedBar;
    internal AutoSuggestBox                         WardrobeSearch;
    internal Button                                 WardrobeLibraryButton;
    internal TextBlock                              WardrobeEmpty;
    internal ContentControl                         PanelHostGate;
    internal Grid                                   PanelHost;
    /// <summary>
    /// The nine panels with ids 189 to 197 are stored with no events. Their names match nine of the
    /// ten rail toggles, every one except RailWardrobe.
    /// </summary>
    internal StackPanel                             BasePanel;
    internal StackPanel                             StylePanel;
    internal StackPanel                             MorphPanel;
    internal StackPanel                             PhysicsPanel;
    internal StackPanel                             EquippedPanel;
    internal StackPanel                             AbilitiesPanel;
    internal StackPanel                             TransformPanel;
    internal StackPanel                             TryItPanel;
    internal StackPanel                             GoLivePanel;
    internal Button                                 GoLiveApplyButton;
    internal Button                                 UploadButton;
    internal TextBlock                              UploadGateNote;
    /// <summary>
    /// The Ready icon and text pairs, ids 201 to 206, are only stored. Connect attaches nothing to
    /// them.
    /// </summary>
    internal FontIcon                               ReadySyncIcon;
    internal TextBlock                              ReadySyncText;
    internal FontIcon                               ReadyBudgetIcon;
    internal TextBlock                              ReadyBudgetText;
    internal FontIcon                               ReadyBaseIcon;
    internal TextBlock                              ReadyBaseText;
    /// <summary>
    /// EnterTestButton, CancelTestStartButton and ExitTestButton each get a Click handler.
    /// ExitTestButton shares OnExitTestClicked with ModifyGateExitTestButton, so both buttons run
    /// the same code.
    /// </summary>
    internal Button                                 EnterTestButton;
    internal InfoBar                                TestStartErrorBar;
    internal Button                                 CancelTestStartButton;
    internal Button                                 ExitTestButton;
    /// <summary>
    /// LeftGestureBox is a ScrollSafeComboBox stored with no event. TransformAttachedToCombo and
    /// GoGoLocoCombo, by contrast, subscribe UserSelectionChanged.
    /// </summary>
    internal ScrollSafeComboBox                     LeftGestureBox;
    internal ItemsControl                           TestMenuList;
    internal Button                                 TestStartFindInWardrobeButton;
    internal InfoBar                                TransformNotInSceneBar;
    internal Button                                 TransformResetEverythingButton;
    internal TextBlock                              TransformSurfaceStateText;
    internal TextBlock                              TransformSurfaceTargetText;
    internal ScrollSafeComboBox                     TransformSurfaceUpCombo;
    internal CheckBox                               TransformSurfaceKeepRotationCheck;
    /// <summary>
    /// TransformSurfaceOffsetSlider is stored without a ValueChanged handler. The sliders at ids
    /// 21, 49, 59 and 105 are not stored, but each has ValueChanged wired.
    /// </summary>
    internal Slider                                 TransformSurfaceOffsetSlider;
    internal TextBlock                              TransformSurfaceOffsetText;
    internal TextBlock                              TransformAnchorStateText;
    internal TextBox                                TransformAnchorNameBox;
    internal Button                                 TransformDeleteAnchorButton;
    internal Button                                 TransformAddAnchorButton;
    /// <summary>
    /// The socket fields, ids 269 to 304, mix displays, switches, three name boxes and several
    /// buttons. The four ToggleSwitches here get no Toggled handler in Connect, and only the
    /// Border, the buttons and the name boxes have events attached.
    /// </summary>
    internal StackPanel                             TransformSocketSection;
    internal TextBlock                              TransformSocketStateText;
    internal TextBlock                              TransformSocketPassthroughText;
    internal ToggleSwitch                           TransformSocketDeformationSwitch;
    internal ToggleSwitch                           TransformSocketLegacySwitch;
    internal ToggleSwitch                           TransformSocketMenuSwitch;
    internal ToggleSwitch                           TransformSocketAutoSwitch;
    internal Border                                 TransformSocketIconBox;
    internal Button                                 TransformSocketIconButton;
    internal Button                                 TransformSocketIconClearButton;
    internal TextBlock                              TransformSocketIconText;
    internal TextBox                                TransformSocketMenuNameBox;
    internal ScrollSafeComboBox                     TransformSocketModeCombo;
    internal TextBlock                              TransformSocketModeHintText;
    internal TextBlock                              TransformSocketTitle;
    internal Button                                 TransformSocketRemoveButton;
    internal Button                                 TransformSocketRestoreButton;
    internal TextBox                                TransformSocketNameBox;
    internal Button                                 TransformSocketDeleteButton;
    internal Button                                 TransformAddSocketButton;
    internal Button                                 TransformAddStandardSocketsButton;
    internal Button                                 TransformRemoveStandardSocketsButton;
    /// <summary>
    /// The plug fields, ids 308 to 353, follow the same pattern. Texts and switches are only
    /// stored, buttons get Click handlers, and the two SafeNumberBox fields for length and radius
    /// are stored with no event.
    /// </summary>
    internal TextBlock                              TransformPlugCarriedSeveralText;
    internal TextBlock                              TransformPlugTitle;
    internal Button                                 TransformPlugRemoveButton;
    internal Button                                 TransformPlugRestoreButton;
    internal Button                                 TransformPlugAxisButton;
    internal TextBlock                              TransformPlugStateText;
    internal TextBlock                              TransformPlugResolvedText;
    internal TextBlock                              TransformPlugNoMeshText;
    internal ToggleSwitch                           TransformPlugDeformationSwitch;
    internal ToggleSwitch                           TransformPlugAutoLengthSwitch;
    internal SafeNumberBox                          TransformPlugLengthBox;
    internal ToggleSwitch                           TransformPlugAutoRadiusSwitch;
    internal SafeNumberBox                          TransformPlugRadiusBox;
    internal TextBlock                              TransformLollipopReasonText;
    internal TextBlock                              TransformLollipopStatusText;
    internal Button                                 TransformMatchLollipopSkinButton;
    internal ToggleSwitch                           TransformPlugHipAvoidanceSwitch;
    internal ToggleSwitch                           TransformPlugAutorigSwitch;
    internal ToggleSwitch                           TransformPlugOverrunSwitch;
    internal TextBlock                              TransformPlugPoseEditedText;
    internal Button                                 TransformPlugPoseResetButton;
    internal TextBlock                              TransformAttachmentText;
    internal Button                                 TransformEditInsteadButton;
    internal ScrollSafeComboBox                     TransformAttachedToCombo;
    internal TextBlock                              TransformAttachLegacyText;
    internal TextBlock                              TransformAttachedLockedText;
    internal Button                                 TransformResetAllButton;
    internal CheckBox                               TransformItemBonesCheck;
    internal TreeView                               TransformObjectList;
    internal CheckBox                               TransformMainBonesOnlyCheck;
    internal TreeView                               TransformBoneTree;
    internal TextBlock                              TransformSelectedBoneName;
    internal TextBlock                              TransformEditTargetText;
    internal Border                                 TransformSelectionKindChip;
    internal HyperlinkButton                        TransformBreadcrumbButton;
    internal ScrollSafeComboBox                     GoGoLocoCombo;
    internal TreeView                               AbilityTree;
    internal ItemsControl                           EquippedPartList;
    internal ItemsControl                           EquippedGroupList;
    internal CheckBox                               AutoAdjustShapesCheck;
    internal ItemsControl                           StudioModuleList;
    internal Button                                 StudioBackButton;
    internal Button                                 StudioPresetsButton;
    internal ItemsControl                           MaterialGroupList;
    internal ItemsControl                           StyleOutfitSectionList;
    internal ItemsControl                           BaseList;
    internal AutoSuggestBox                         BaseSearch;
    internal Button                                 BaseLibraryButton;
    internal InfoBar                                ModifyGateBar;
    internal InfoBar                                PlayModeNoticeBar;
    internal Button                                 PlayModeStopButton;
    internal Button                                 ModifyGateExitTestButton;
    /// <summary>
    /// Full, Face and Feet are ToggleButtons routed to one OnPresetClick, which has to read its
    /// sender to learn which preset was pressed.
    /// </summary>
    internal ToggleButton                           PresetFullButton;
    internal ToggleButton                           PresetFaceButton;
    internal ToggleButton                           PresetFeetButton;
    internal ToggleButton                           TurntableToggle;
    /// <summary>
    /// LightingPresetButton and LightingEditButton are stored with no handler here. The edit flyout
    /// (id 563) and the preset flyout (id 606) are separate fields.
    /// </summary>
    internal DropDownButton                         LightingPresetButton;
    internal Button                                 LightingEditButton;
    internal ToggleButton                           PostFxToggle;
    internal Flyout                                 LightingEditFlyout;
    internal WheelColorPicker                       LightingColorPicker;
    internal ToggleButton                           LightingColorBackgroundChip;
    internal ToggleButton                           LightingColorKeyChip;
    internal ToggleButton                           LightingColorSkyChip;
    internal ToggleButton                           LightingColorGroundChip;
    internal TextBlock                              LightingPresetButtonText;
    internal Flyout                                 LightingPresetFlyout;
    internal TextBlock                              TransformModalReadoutText;
    internal StackPanel                             TransformToolbarPanel;
    /// <summary>
    /// Move, Rotate, Scale and All share OnTransformModeClick with TransformSurfaceButton at id
    /// 626. Surface mode therefore goes through the same handler as the other modes.
    /// </summary>
    internal ToggleButton                           TransformModeMoveButton;
    internal ToggleButton                           TransformModeRotateButton;
    internal ToggleButton                           TransformModeScaleButton;
    internal ToggleButton                           TransformModeAllButton;
    internal ToggleButton                           TransformSpaceLocalButton;
    internal ToggleButton                           TransformSpaceWorldButton;
    internal DropDownButton                         TransformPivotButton;
    internal ToggleButton                           TransformSurfaceButton;
    internal TextBlock                              TransformPivotButtonText;
    internal RadioMenuFlyoutItem                    TransformPivotCenterItem;
    internal RadioMenuFlyoutItem                    TransformPivotOriginItem;
    internal StackPanel                             Rail;
    /// <summary>
    /// RailHome and RailAppSettings are plain Buttons with their own handlers. The ten rail
    /// ToggleButtons all go to OnRailClick.
    /// </summary>
    internal Button                                 RailHome;
    internal ToggleButton                           RailBase;
    internal ToggleButton                           RailWardrobe;
    internal ToggleButton                           RailStyle;
    internal ToggleButton                           RailMorph;
    internal ToggleButton                           RailPhysics;
    internal ToggleButton                           RailEquipped;
    internal ToggleButton                           RailAbilities;
    internal ToggleButton                           RailTransform;
    internal ToggleButton                           RailTryIt;
    internal ToggleButton                           RailGoLive;
    internal Button                                 RailAppSettings;
    internal FontIcon                               RailGoLiveIcon;
    internal TextBlock                              RailGoLiveLabel;
    internal InfoBar                                HistoryNotice;
    internal InfoBar                                SceneRestoreNotice;
    /// <summary>
    /// Undo and Redo get Click handlers. HistoryListButton and HistoryFlyout are stored without any
    /// event.
    /// </summary>
    internal Button                                 HistoryUndoButton;
    internal Button                                 HistoryRedoButton;
    internal Button                                 HistoryListButton;
    internal Flyout                                 HistoryFlyout;
    internal ItemsControl                           HistoryStepList;
    internal TextBlock                              StageHeaderName;
    internal TextBlock                              StageHeaderMeta;
    internal TextBlock                              TitleText;
    /// <summary>
    /// There are five preview buttons: PreviewRetryButton at id 670 and the four compile buttons at
    /// ids 672 to 675. Each has its own Click handler.
    /// </summary>
    internal Button                                 PreviewRetryButton;
    internal Button                                 PreviewCompileRemoveButton;
    internal Button                                 PreviewCompileRepairButton;
    internal Button                                 PreviewCompileTakeOffButton;
    internal Button                                 PreviewCompileShowButton;
#pragma warning restore CS0169, CS0414, CS0649

    /// <summary>
    /// Takes a connection id and the object made for it. A direct cast such as (Grid)target throws
    /// InvalidCastException if the object is of another type, so a mismatch between the markup and
    /// these casts surfaces here, not later. The cases that use target.As&lt;T&gt;() convert
    /// through the WinRT projection helper instead.
    /// </summary>
    public void Connect(int connectionId, object target)
    {
        // The ids run sparsely from 1 to 675. An id with no case here needs no field and no
        // handler, so it passes through without changing the page apart from _contentLoaded.
        switch (connectionId)
        {
        // The page object is cast to Page and then converted with As<FrameworkElement> before
        // SizeChanged is attached. OnPageSizeChanged then runs each time layout gives the page a
        // new size.
        case 1:
            (((Page)target).As<FrameworkElement>()).SizeChanged += OnPageSizeChanged;
            break;
        // MenuFlyout.Opening is raised before the menu is shown, so OnBaseCardMenuOpening can
        // change the items first. The menu is not stored, so the handler reaches it only through
        // its sender.
        case 2:
            (target.As<MenuFlyout>()).Opening += OnBaseCardMenuOpening;
            break;
        // Cases like this one wire a handler without assigning a field. They leave nothing for the
        // rest of the page to reach, and the handler learns which button fired only from its
        // sender argument.
        case 8:
            (target.As<Button>()).Click += OnAdvancedSectionResetClicked;
            break;
        // ItemsRepeater raises ElementClearing when it releases an element for reuse. This gives
        // OnRecycledRowClearing a point to undo per-row state before the element shows another
        // item. Id 99 shares this handler.
        case 11:
            target.As<ItemsRepeater>().ElementClearing += OnRecycledRowClearing;
            break;
        // Loaded runs when this ItemsControl enters the live tree. It can run again if the control
        // is removed and added back, so OnAdvancedChildrenLoaded may see the same control more
        // than once.
        case 12:
            (target.As<ItemsControl>()).Loaded += OnAdvancedChildrenLoaded;
            break;
        case 16:
            (target.As<Button>()).Click += OnAdvancedRowResetClicked;
            break;
        // Ids 19 and 58 both send Loaded to OnEnumComboLoaded, so one handler prepares combos from
        // two places. Loaded can repeat for a combo that re-enters the tree.
        case 19:
            (target.As<ScrollSafeComboBox>()).Loaded += OnEnumComboLoaded;
            break;
        // The braces give this case its own scope. All case sections of one switch share a scope,
        // so without them the local slider here would clash with the one in cases 49, 59 and 105.
        // ValueChanged fires for each step of a drag, and PointerCaptureLost fires when pointer
        // capture ends, as at the end of a drag, so the pair separates live updates from the end
        // of a gesture. A change made from the keyboard raises only ValueChanged.
        case 21:
            {
                Slider slider = target.As<Slider>();
                slider.ValueChanged += OnAdvancedSliderChanged;
                slider.PointerCaptureLost += OnStudioSliderReleased;
                break;
            }
        // The advanced texture chooser can be reached two ways: this Button through Click and the
        // Border at id 30 through Tapped.
        case 28:
            (target.As<Button>()).Click += OnAdvancedChooseTextureClicked;
            break;
        case 29:
            (target.As<Button>()).Click += OnAdvancedClearTextureClicked;
            break;
        // OnAdvancedChooseTextureClicked serves both Click and Tapped. Its event-args parameter
        // must therefore be a type that both RoutedEventArgs and TappedRoutedEventArgs convert to,
        // and narrowing it to either one would stop the other subscription compiling.
        case 30:
            (target.As<Border>()).Tapped += OnAdvancedChooseTextureClicked;
            break;
        // The color flyout gets all three lifecycle events: Opening before it shows, Closing,
        // whose args allow the close to be cancelled, and Closed after it has gone. Case 70
        // attaches the same three handlers, so each must work for flyouts from both places.
        case 40:
            {
                Microsoft.UI.Xaml.Controls.Flyout flyout = target.As<Microsoft.UI.Xaml.Controls.Flyout>();
                flyout.Opening += OnColorFlyoutOpening;
                flyout.Closing += OnColorFlyoutClosing;
                flyout.Closed += OnColorFlyoutClosed;
                break;
            }
        // ColorEdited is an event of WheelColorPicker. Each picker case (41, 71, 345 and 570)
        // routes it to a different handler.
        case 41:
            (target.As<WheelColorPicker>()).ColorEdited += OnAdvancedColorEdited;
            break;
        // The reset, hue and radial buttons at ids 45 to 55 each get their own Click handler and
        // no field.
        case 45:
            (target.As<Button>()).Click += OnStudioModuleResetClicked;
            break;
        // The hue slider pairs ValueChanged with its own release handler, OnHueSliderReleased. It
        // does not use the OnStudioSliderReleased shared by ids 21 and 59.
        case 49:
            {
                Slider slider = target.As<Slider>();
                slider.ValueChanged += OnHueSliderChanged;
                slider.PointerCaptureLost += OnHueSliderReleased;
                break;
            }
        case 50:
            (target.As<Button>()).Click += OnStudioHueResetClicked;
            break;
        case 51:
            (target.As<Button>()).Click += OnMakeHueRadialClicked;
            break;
        case 55:
            (target.As<Button>()).Click += OnStudioRowResetClicked;
            break;
        case 58:
            (target.As<ScrollSafeComboBox>()).Loaded += OnEnumComboLoaded;
            break;
        // Id 59 has the same release handler as id 21 but a different change handler. One release
        // path therefore finishes drags from both sliders while their live updates stay separate.
        case 59:
            {
                Slider slider = target.As<Slider>();
                slider.ValueChanged += OnStudioSliderChanged;
                slider.PointerCaptureLost += OnStudioSliderReleased;
                break;
            }
        case 61:
            (target.As<Button>()).Click += OnStudioChooseTextureClicked;
            break;
        case 62:
            (target.As<Button>()).Click += OnStudioClearTextureClicked;
            break;
        // Ids 61 and 64 repeat the Button-plus-Border pattern of ids 28 and 30, this time for
        // OnStudioChooseTextureClicked. Its args parameter has the same constraint.
        case 63:
            (target.As<Button>()).Click += OnStudioTextureResetClicked;
            break;
        case 64:
            (target.As<Border>()).Tapped += OnStudioChooseTextureClicked;
            break;
        // This flyout shares OnColorFlyoutOpening, OnColorFlyoutClosing and OnColorFlyoutClosed
        // with id 40. The flyout at id 344 keeps only the Closing handler in common with them.
        case 70:
            {
                Microsoft.UI.Xaml.Controls.Flyout flyout = target.As<Microsoft.UI.Xaml.Controls.Flyout>();
                flyout.Opening += OnColorFlyoutOpening;
                flyout.Closing += OnColorFlyoutClosing;
                flyout.Closed += OnColorFlyoutClosed;
                break;
            }
        case 71:
            (target.As<WheelColorPicker>()).ColorEdited += OnStudioColorEdited;
            break;
        // The material buttons at ids 77 to 84 each get a separate Click handler and no field.
        case 77:
            (target.As<Button>()).Click += OnUnlockMaterialClicked;
            break;
        case 79:
            (target.As<Button>()).Click += OnRemoveMaterialSwapClicked;
            break;
        case 82:
            (target.As<Button>()).Click += OnReplaceMaterialClicked;
            break;
        case 83:
            (target.As<Button>()).Click += OnOpenMaterialStudioClicked;
            break;
        case 84:
            (target.As<Button>()).Click += OnCustomizeResetClicked;
            break;
        case 99:
            target.As<ItemsRepeater>().ElementClearing += OnRecycledRowClearing;
            break;
        // The blendshape slider at id 105 wires its own change-and-release pair, separate from the
        // pairs used by the advanced, studio and hue sliders.
        case 104:
            (target.As<Button>()).Click += OnBlendshapeResetClicked;
            break;
        case 105:
            {
                Slider slider = target.As<Slider>();
                slider.ValueChanged += OnBlendshapeSliderChanged;
                slider.PointerCaptureLost += OnBlendshapeSliderReleased;
                break;
            }
        // OnPartToggleInGameClicked is attached to a Button, while OnPartEyeClicked at id 111 is
        // attached to a ToggleButton. A ToggleButton raises Click after IsChecked has flipped, so
        // that handler reads the new state.
        case 110:
            (target.As<Button>()).Click += OnPartToggleInGameClicked;
            break;
        case 111:
            (target.As<ToggleButton>()).Click += OnPartEyeClicked;
            break;
        // The plug and socket setting resets at ids 121 and 126 have separate handlers.
        case 121:
            (target.As<Button>()).Click += OnTransformPlugSettingResetClicked;
            break;
        case 126:
            (target.As<Button>()).Click += OnTransformSocketSettingResetClicked;
            break;
        // MenuFlyoutItem raises Click like a button, and this item is not stored.
        case 127:
            (target.As<MenuFlyoutItem>()).Click += OnStudioChooseVersionClicked;
            break;
        // Root gets PointerPressed and KeyDown only when they bubble up unhandled, because they
        // are attached with += rather than AddHandler with handledEventsToo. A press on a control
        // that handles it, such as a Button, never reaches OnBlankSpacePressed.
        case 128:
            Root = (Grid)target;
            Root.PointerPressed += OnBlankSpacePressed;
            Root.KeyDown += OnPageKeyDown;
            break;
        case 129:
            Viewport = (ViewportHost)target;
            break;
        case 130:
            StartOverlay = (StackPanel)target;
            break;
        case 131:
            CompileOfferPanel = (StackPanel)target;
            break;
        case 132:
            RetryOfferPanel = (StackPanel)target;
            break;
        case 134:
            TitleBarArea = (Grid)target;
            break;
        case 135:
            TourConfetti = (TELNELIN.App.Controls.ConfettiOverlay)target;
            break;
        // CloseButtonClick fires only for the tip's close button. Closed fires for every close,
        // including light dismiss and setting IsOpen to false in code. A close-button press
        // therefore reaches OnTourTipSkip and then OnTourTipClosed.
        case 136:
            TourBaseTip = (TeachingTip)target;
            TourBaseTip.CloseButtonClick += OnTourTipSkip;
            TourBaseTip.Closed += OnTourTipClosed;
            break;
        case 137:
            TourOutfitTip = (TeachingTip)target;
            TourOutfitTip.CloseButtonClick += OnTourTipSkip;
            TourOutfitTip.Closed += OnTourTipClosed;
            break;
        case 138:
            TourStyleTip = (TeachingTip)target;
            TourStyleTip.CloseButtonClick += OnTourTipSkip;
            TourStyleTip.Closed += OnTourTipClosed;
            break;
        case 139:
            TourAutoSaveTip = (TeachingTip)target;
            // AutoSave is the first tour tip with an ActionButtonClick, which goes to
            // OnTourAutoSaveNext. The same event on the Camera, GoLive and Finish tips has a
            // separate handler for each tip.
            TourAutoSaveTip.ActionButtonClick += OnTourAutoSaveNext;
            TourAutoSaveTip.CloseButtonClick += OnTourTipSkip;
            TourAutoSaveTip.Closed += OnTourTipClosed;
            break;
        case 140:
            TourTryItTip = (TeachingTip)target;
            TourTryItTip.CloseButtonClick += OnTourTipSkip;
            TourTryItTip.Closed += OnTourTipClosed;
            break;
        case 141:
            TourGestureTip = (TeachingTip)target;
            TourGestureTip.CloseButtonClick += OnTourTipSkip;
            TourGestureTip.Closed += OnTourTipClosed;
            break;
        case 142:
            TourToggleTip = (TeachingTip)target;
            TourToggleTip.CloseButtonClick += OnTourTipSkip;
            TourToggleTip.Closed += OnTourTipClosed;
            break;
        case 143:
            TourCameraTip = (TeachingTip)target;
            TourCameraTip.ActionButtonClick += OnTourCameraNext;
            TourCameraTip.CloseButtonClick += OnTourTipSkip;
            TourCameraTip.Closed += OnTourTipClosed;
            break;
        case 144:
            TourExitTestTip = (TeachingTip)target;
            TourExitTestTip.CloseButtonClick += OnTourTipSkip;
            TourExitTestTip.Closed += OnTourTipClosed;
            break;
        case 145:
            TourGoLiveTip = (TeachingTip)target;
            TourGoLiveTip.ActionButtonClick += OnTourGoLiveNext;
            TourGoLiveTip.CloseButtonClick += OnTourTipSkip;
            TourGoLiveTip.Closed += OnTourTipClosed;
            break;
        case 146:
            TourFinishTip = (TeachingTip)target;
            TourFinishTip.ActionButtonClick += OnTourFinish;
            TourFinishTip.CloseButtonClick += OnTourTipSkip;
            TourFinishTip.Closed += OnTourTipClosed;
            break;
        case 147:
            TourSocketRowTip = (TeachingTip)target;
            // The socket tips attach only Closed. No handler runs when their close button is
            // pressed, only once the tip has closed.
            TourSocketRowTip.Closed += OnSocketTipClosed;
            break;
        case 148:
            TourSocketModeTip = (TeachingTip)target;
            TourSocketModeTip.Closed += OnSocketTipClosed;
            break;
        case 149:
            PanelColumn = (ColumnDefinition)target;
            break;
        case 150:
            StageHeader = (StackPanel)target;
            break;
        case 151:
            HistoryDock = (Border)target;
            // SizeChanged is raised when layout gives the dock a new size, including its first
            // non-zero size. OnHistoryDockSizeChanged therefore also runs once when the dock is
            // first laid out.
            HistoryDock.SizeChanged += OnHistoryDockSizeChanged;
            break;
        case 152:
            RailCard = (Border)target;
            break;
        case 153:
            TransformToolbar = (Border)target;
            break;
        case 154:
            TransformModalReadout = (Border)target;
            break;
        case 155:
            CameraDock = (Border)target;
            break;
        case 157:
            PanelHeader = (TextBlock)target;
            break;
        case 158:
            PanelScroll = (ScrollViewer)target;
            break;
        case 159:
            WardrobePanel = (ContentControl)target;
            break;
        case 163:
            WardrobeGrid = (GridView)target;
            // ItemClick is raised only while the GridView's IsItemClickEnabled is true, which
            // Connect does not set. SizeChanged lets OnWardrobeGridSizeChanged react to each new
            // size of the grid.
            WardrobeGrid.ItemClick += OnWardrobeItemClick;
            WardrobeGrid.SizeChanged += OnWardrobeGridSizeChanged;
            break;
        case 165:
            ShowIncompatibleCheck = (CheckBox)target;
            // Checked and Unchecked both go to OnShowIncompatibleToggled, so it runs on either
            // change and has to read IsChecked to know the new state.
            ShowIncompatibleCheck.Checked += OnShowIncompatibleToggled;
            ShowIncompatibleCheck.Unchecked += OnShowIncompatibleToggled;
            break;
        // The buttons wired at ids 166, 171 and 172 are not stored.
        case 166:
            (target.As<Button>()).Click += OnWardrobeOutfitSwitchClicked;
            break;
        case 170:
            WardrobeTapRefusedBar = (InfoBar)target;
            break;
        case 171:
            (target.As<Button>()).Click += OnUndoAttachClicked;
            break;
        case 172:
            (target.As<Button>()).Click += OnImportPairedMaterialsClicked;
            break;
        case 173:
            WardrobeSearch = (AutoSuggestBox)target;
            // AutoSuggestBox.TextChanged carries a Reason in its args. The Reason separates user
            // typing from text set in code or by choosing a suggestion, and
            // OnWardrobeSearchChanged receives all three kinds.
            WardrobeSearch.TextChanged += OnWardrobeSearchChanged;
            break;
        case 174:
            WardrobeLibraryButton = (Button)target;
            // BaseLibraryButton at id 551 uses the same handler, so one method serves both library
            // buttons.
            WardrobeLibraryButton.Click += OnOpenLibraryClick;
            break;
        // Like id 2, this is a MenuFlyout whose Opening handler runs before the menu appears. The
        // menu is not stored.
        case 177:
            (target.As<MenuFlyout>()).Opening += OnWardrobeCardMenuOpening;
            break;
        case 186:
            WardrobeEmpty = (TextBlock)target;
            break;
        case 187:
            PanelHostGate = (ContentControl)target;
            break;
        case 188:
            PanelHost = (Grid)target;
            break;
        case 189:
            BasePanel = (StackPanel)target;
            break;
        case 190:
            StylePanel = (StackPanel)target;
            break;
        case 191:
            MorphPanel = (StackPanel)target;
            break;
        case 192:
            PhysicsPanel = (StackPanel)target;
            break;
        case 193:
            EquippedPanel = (StackPanel)target;
            break;
        case 194:
            AbilitiesPanel = (StackPanel)target;
            break;
        case 195:
            TransformPanel = (StackPanel)target;
            break;
        case 196:
            TryItPanel = (StackPanel)target;
            break;
        case 197:
            GoLivePanel = (StackPanel)target;
            break;
        case 198:
            GoLiveApplyButton = (Button)target;
            GoLiveApplyButton.Click += OnAbilitySyncClicked;
            break;
        case 199:
            UploadButton = (Button)target;
            UploadButton.Click += OnUploadClicked;
            break;
        case 200:
            UploadGateNote = (TextBlock)target;
            break;
        case 201:
            ReadySyncIcon = (FontIcon)target;
            break;
        case 202:
            ReadySyncText = (TextBlock)target;
            break;
        case 203:
            ReadyBudgetIcon = (FontIcon)target;
            break;
        case 204:
            ReadyBudgetText = (TextBlock)target;
            break;
        case 205:
            ReadyBaseIcon = (FontIcon)target;
            break;
        case 206:
            ReadyBaseText = (TextBlock)target;
            break;
        case 207:
            EnterTestButton = (Button)target;
            EnterTestButton.Click += OnEnterTestClicked;
            break;
        case 208:
            TestStartErrorBar = (InfoBar)target;
            break;
        case 209:
            CancelTestStartButton = (Button)target;
            CancelTestStartButton.Click += OnCancelTestStartClicked;
            break;
        case 210:
            ExitTestButton = (Button)target;
            ExitTestButton.Click += OnExitTestClicked;
            break;
        case 212:
            LeftGestureBox = (ScrollSafeComboBox)target;
            break;
        case 214:
            TestMenuList = (ItemsControl)target;
            break;
        // The test-menu controls at ids 217 to 225 have no fields. The slider at id 224 wires only
        // ValueChanged, with no release handler.
        case 217:
            (target.As<Button>()).Click += OnTestSubMenuClicked;
            break;
        case 218:
            (target.As<ToggleButton>()).Click += OnTestToggleClicked;
            break;
        case 219:
            (target.As<Button>()).Click += OnTestButtonClicked;
            break;
        case 224:
            (target.As<Slider>()).ValueChanged += OnTestRadialChanged;
            break;
        case 225:
            (target.As<Button>()).Click += OnTestRadialCloseClicked;
            break;
        case 236:
            TestStartFindInWardrobeButton = (Button)target;
            TestStartFindInWardrobeButton.Click += OnTestStartFindInWardrobeClicked;
            break;
        case 242:
            TransformNotInSceneBar = (InfoBar)target;
            break;
        case 253:
            TransformResetEverythingButton = (Button)target;
            TransformResetEverythingButton.Click += OnTransformResetEverythingClicked;
            break;
        case 254:
            TransformSurfaceStateText = (TextBlock)target;
            break;
        case 256:
            TransformSurfaceTargetText = (TextBlock)target;
            break;
        case 257:
            TransformSurfaceUpCombo = (ScrollSafeComboBox)target;
            break;
        case 258:
            TransformSurfaceKeepRotationCheck = (CheckBox)target;
            break;
        case 259:
            TransformSurfaceOffsetSlider = (Slider)target;
            break;
        case 260:
            TransformSurfaceOffsetText = (TextBlock)target;
            break;
        case 263:
            TransformAnchorStateText = (TextBlock)target;
            break;
        // The anchor name box wires three events. TextChanged fires on each edit, including text
        // set in code, LostFocus fires when focus leaves, and KeyDown fires for keys pressed in
        // the box. The socket menu name box at id 293 and the socket name box at id 300 repeat the
        // same three events with their own handlers.
        case 265:
            TransformAnchorNameBox = (TextBox)target;
            TransformAnchorNameBox.LostFocus += OnTransformAnchorNameLostFocus;
            TransformAnchorNameBox.TextChanged += OnTransformAnchorNameTextChanged;
            TransformAnchorNameBox.KeyDown += OnTransformAnchorNameKeyDown;
            break;
        case 266:
            TransformDeleteAnchorButton = (Button)target;
            TransformDeleteAnchorButton.Click += OnTransformDeleteAnchorClicked;
            break;
        case 267:
            TransformAddAnchorButton = (Button)target;
            TransformAddAnchorButton.Click += OnTransformAddAnchorClicked;
            break;
        case 269:
            TransformSocketSection = (StackPanel)target;
            break;
        case 273:
            TransformSocketStateText = (TextBlock)target;
            break;
        case 275:
            TransformSocketPassthroughText = (TextBlock)target;
            break;
        case 277:
            TransformSocketDeformationSwitch = (ToggleSwitch)target;
            break;
        case 280:
            TransformSocketLegacySwitch = (ToggleSwitch)target;
            break;
        case 282:
            TransformSocketMenuSwitch = (ToggleSwitch)target;
            break;
        case 285:
            TransformSocketAutoSwitch = (ToggleSwitch)target;
            break;
        // The socket icon can be picked by tapping the Border or by clicking the Button at id 288.
        // Both reach OnTransformSocketIconClicked, which therefore needs an args parameter that
        // both event types convert to.
        case 287:
            TransformSocketIconBox = (Border)target;
            TransformSocketIconBox.Tapped += OnTransformSocketIconClicked;
            break;
        case 288:
            TransformSocketIconButton = (Button)target;
            TransformSocketIconButton.Click += OnTransformSocketIconClicked;
            break;
        case 289:
            TransformSocketIconClearButton = (Button)target;
            TransformSocketIconClearButton.Click += OnTransformSocketIconClearClicked;
            break;
        case 290:
            TransformSocketIconText = (TextBlock)target;
            break;
        case 293:
            TransformSocketMenuNameBox = (TextBox)target;
            TransformSocketMenuNameBox.LostFocus += OnTransformSocketMenuNameLostFocus;
            TransformSocketMenuNameBox.TextChanged += OnTransformSocketMenuNameTextChanged;
            TransformSocketMenuNameBox.KeyDown += OnTransformSocketMenuNameKeyDown;
            break;
        case 295:
            TransformSocketModeCombo = (ScrollSafeComboBox)target;
            break;
        case 296:
            TransformSocketModeHintText = (TextBlock)target;
            break;
        case 297:
            TransformSocketTitle = (TextBlock)target;
            break;
        case 298:
            TransformSocketRemoveButton = (Button)target;
            TransformSocketRemoveButton.Click += OnTransformRemoveSocketClicked;
            break;
        case 299:
            TransformSocketRestoreButton = (Button)target;
            TransformSocketRestoreButton.Click += OnTransformRestoreSocketClicked;
            break;
        case 300:
            TransformSocketNameBox = (TextBox)target;
            TransformSocketNameBox.LostFocus += OnTransformSocketNameLostFocus;
            TransformSocketNameBox.TextChanged += OnTransformSocketNameTextChanged;
            TransformSocketNameBox.KeyDown += OnTransformSocketNameKeyDown;
            break;
        case 301:
            TransformSocketDeleteButton = (Button)target;
            TransformSocketDeleteButton.Click += OnTransformDeleteSocketClicked;
            break;
        case 302:
            TransformAddSocketButton = (Button)target;
            TransformAddSocketButton.Click += OnTransformAddSocketClicked;
            break;
        case 303:
            TransformAddStandardSocketsButton = (Button)target;
            TransformAddStandardSocketsButton.Click += OnTransformAddStandardSocketsClicked;
            break;
        case 304:
            TransformRemoveStandardSocketsButton = (Button)target;
            TransformRemoveStandardSocketsButton.Click += OnTransformRemoveStandardSocketsClicked;
            break;
        case 308:
            TransformPlugCarriedSeveralText = (TextBlock)target;
            break;
        case 309:
            TransformPlugTitle = (TextBlock)target;
            break;
        case 312:
            TransformPlugRemoveButton = (Button)target;
            TransformPlugRemoveButton.Click += OnTransformRemovePlugClicked;
            break;
        case 313:
            TransformPlugRestoreButton = (Button)target;
            TransformPlugRestoreButton.Click += OnTransformRestorePlugClicked;
            break;
        case 314:
            TransformPlugAxisButton = (Button)target;
            TransformPlugAxisButton.Click += OnTransformPlugAxisClicked;
            break;
        case 316:
            TransformPlugStateText = (TextBlock)target;
            break;
        case 318:
            TransformPlugResolvedText = (TextBlock)target;
            break;
        case 319:
            TransformPlugNoMeshText = (TextBlock)target;
            break;
        case 321:
            TransformPlugDeformationSwitch = (ToggleSwitch)target;
            break;
        case 324:
            TransformPlugAutoLengthSwitch = (ToggleSwitch)target;
            break;
        case 325:
            TransformPlugLengthBox = (SafeNumberBox)target;
            break;
        case 327:
            TransformPlugAutoRadiusSwitch = (ToggleSwitch)target;
            break;
        case 328:
            TransformPlugRadiusBox = (SafeNumberBox)target;
            break;
        case 331:
            TransformLollipopReasonText = (TextBlock)target;
            break;
        case 335:
            TransformLollipopStatusText = (TextBlock)target;
            break;
        case 336:
            TransformMatchLollipopSkinButton = (Button)target;
            TransformMatchLollipopSkinButton.Click += OnTransformMatchLollipopSkinClicked;
            break;
        // This flyout has its own Opening and Closed handlers but reuses OnColorFlyoutClosing from
        // ids 40 and 70. That handler must therefore handle this flyout as well.
        case 344:
            {
                Microsoft.UI.Xaml.Controls.Flyout flyout = target.As<Microsoft.UI.Xaml.Controls.Flyout>();
                flyout.Opening += OnLollipopColorFlyoutOpening;
                flyout.Closing += OnColorFlyoutClosing;
                flyout.Closed += OnLollipopColorFlyoutClosed;
                break;
            }
        case 345:
            (target.As<WheelColorPicker>()).ColorEdited += OnLollipopColorEdited;
            break;
        case 347:
            TransformPlugHipAvoidanceSwitch = (ToggleSwitch)target;
            break;
        case 349:
            TransformPlugAutorigSwitch = (ToggleSwitch)target;
            break;
        case 351:
            TransformPlugOverrunSwitch = (ToggleSwitch)target;
            break;
        case 352:
            TransformPlugPoseEditedText = (TextBlock)target;
            break;
        case 353:
            TransformPlugPoseResetButton = (Button)target;
            TransformPlugPoseResetButton.Click += OnTransformPlugPoseResetClicked;
            break;
        case 354:
            TransformAttachmentText = (TextBlock)target;
            break;
        case 355:
            TransformEditInsteadButton = (Button)target;
            TransformEditInsteadButton.Click += OnTransformEditInsteadClicked;
            break;
        // UserSelectionChanged is an event of ScrollSafeComboBox, not the stock SelectionChanged.
        // GoGoLocoCombo and the combo at id 458 use the same event.
        case 356:
            TransformAttachedToCombo = (ScrollSafeComboBox)target;
            TransformAttachedToCombo.UserSelectionChanged += OnTransformAttachPicked;
            break;
        case 357:
            TransformAttachLegacyText = (TextBlock)target;
            break;
        case 358:
            TransformAttachedLockedText = (TextBlock)target;
            break;
        case 360:
            TransformResetAllButton = (Button)target;
            TransformResetAllButton.Click += OnTransformResetAllClicked;
            break;
        case 366:
            (target.As<Button>()).Click += OnTransformGroupResetClicked;
            break;
        case 370:
            TransformItemBonesCheck = (CheckBox)target;
            break;
        // TransformObjectList wires invocation, expansion and drag events. Expanding is raised
        // before a node opens and Collapsed after it closes. DragItemsStarting runs as a drag of
        // its items begins, and DragItemsCompleted runs once the drag ends, whether or not a drop
        // happened.
        case 371:
            TransformObjectList = (TreeView)target;
            TransformObjectList.ItemInvoked += OnTransformObjectInvoked;
            TransformObjectList.Expanding += OnTransformObjectExpanding;
            TransformObjectList.Collapsed += OnTransformObjectCollapsed;
            TransformObjectList.DragItemsStarting += OnTransformObjectDragItemsStarting;
            TransformObjectList.DragItemsCompleted += OnTransformObjectDragItemsCompleted;
            break;
        case 374:
            (target.As<Button>()).Click += OnTransformObjectResetClicked;
            break;
        case 382:
            TransformMainBonesOnlyCheck = (CheckBox)target;
            break;
        // The bone tree wires the same invocation and expansion events but no drag events. The
        // DragOver and Drop handlers named for bones sit on the Grid at id 385 instead.
        case 383:
            TransformBoneTree = (TreeView)target;
            TransformBoneTree.ItemInvoked += OnTransformBoneInvoked;
            TransformBoneTree.Expanding += OnTransformBoneExpanding;
            TransformBoneTree.Collapsed += OnTransformBoneCollapsed;
            break;
        // Drop is raised on this Grid only if it allows drops and OnTransformBoneDragOver sets an
        // accepted operation other than None in its args. If DragOver leaves the operation as
        // None, OnTransformBoneDrop never runs.
        case 385:
            {
                Grid treeRoot = (Grid)target;
                treeRoot.DragOver += OnTransformBoneDragOver;
                treeRoot.Drop += OnTransformBoneDrop;
                break;
            }
        case 394:
            TransformSelectedBoneName = (TextBlock)target;
            break;
        case 395:
            TransformEditTargetText = (TextBlock)target;
            break;
        case 396:
            TransformSelectionKindChip = (Border)target;
            break;
        case 398:
            TransformBreadcrumbButton = (HyperlinkButton)target;
            TransformBreadcrumbButton.Click += OnTransformBreadcrumbClicked;
            break;
        case 404:
            GoGoLocoCombo = (ScrollSafeComboBox)target;
            GoGoLocoCombo.UserSelectionChanged += OnGoGoLocoPicked;
            break;
        case 407:
            (target.As<Button>()).Click += OnAddAbilityClicked;
            break;
        case 408:
            (target.As<Button>()).Click += OnOutfitSwitchClicked;
            break;
        case 409:
            (target.As<Button>()).Click += OnTestAbilitiesClicked;
            break;
        case 419:
            AbilityTree = (TreeView)target;
            AbilityTree.Expanding += OnAbilityRowExpanding;
            AbilityTree.Collapsed += OnAbilityRowCollapsed;
            break;
        // The same DragOver-then-Drop rule holds here: OnTopLevelDrop runs only after
        // OnTopLevelDragOver accepts an operation. The target is cast to UIElement, the base type
        // that declares both events.
        case 420:
            {
                UIElement bucket = (UIElement)target;
                bucket.DragOver += OnTopLevelDragOver;
                bucket.Drop += OnTopLevelDrop;
                break;
            }
        // The ability-row Grid is both a drag source and a drop target. DragStarting and
        // DropCompleted fire on the row being dragged, and DragOver and Drop fire on the row under
        // the pointer. DropCompleted fires on the source whether or not any target accepted the
        // drop.
        case 428:
            {
                Grid grid = (Grid)target;
                grid.DragStarting += OnAbilityRowDragStarting;
                grid.DropCompleted += OnAbilityRowDropCompleted;
                grid.DragOver += OnAbilityRowDragOver;
                grid.Drop += OnAbilityRowDrop;
                break;
            }
        // The ability and shipped-item buttons at ids 429 to 445 are wired without fields, so each
        // handler sees its button only through the sender.
        case 429:
            (target.As<Button>()).Click += OnAbilityEditClicked;
            break;
        case 430:
            (target.As<Button>()).Click += OnAbilityDeleteClicked;
            break;
        case 431:
            (target.As<Button>()).Click += OnShippedHideClicked;
            break;
        case 432:
            (target.As<Button>()).Click += OnShippedRestoreClicked;
            break;
        case 445:
            (target.As<Button>()).Click += OnShippedLoadProjectClicked;
            break;
        case 449:
            EquippedPartList = (ItemsControl)target;
            break;
        case 450:
            EquippedGroupList = (ItemsControl)target;
            break;
        // This combo's UserSelectionChanged goes to OnEquippedAttachPicked, and the combo itself
        // is not stored.
        case 458:
            target.As<ScrollSafeComboBox>().UserSelectionChanged += OnEquippedAttachPicked;
            break;
        // As with ShowIncompatibleCheck, Checked and Unchecked share one handler, which has to
        // read IsChecked itself.
        case 461:
            AutoAdjustShapesCheck = (CheckBox)target;
            AutoAdjustShapesCheck.Checked += OnAutoAdjustShapesToggled;
            AutoAdjustShapesCheck.Unchecked += OnAutoAdjustShapesToggled;
            break;
        case 514:
            StudioModuleList = (ItemsControl)target;
            break;
        case 516:
            (target.As<Button>()).Click += OnStudioLinkActionClicked;
            break;
        case 517:
            (target.As<Button>()).Click += OnStudioUnlockClicked;
            break;
        case 519:
            StudioBackButton = (Button)target;
            StudioBackButton.Click += OnCloseMaterialStudioClicked;
            break;
        case 521:
            StudioPresetsButton = (Button)target;
            StudioPresetsButton.Click += OnStudioPresetsClicked;
            break;
        // ToggleSwitch.Toggled is raised whenever IsOn changes, including changes from code. The
        // ToggleButtons elsewhere in this switch use Click instead.
        case 522:
            (target.As<ToggleSwitch>()).Toggled += OnStudioAdvancedToggled;
            break;
        case 526:
            MaterialGroupList = (ItemsControl)target;
            break;
        case 527:
            StyleOutfitSectionList = (ItemsControl)target;
            break;
        case 534:
            BaseList = (ItemsControl)target;
            break;
        case 538:
            (target.As<Button>()).Click += OnStudioApplyBaseClicked;
            break;
        case 539:
            (target.As<Button>()).Click += OnStudioRemoveBaseClicked;
            break;
        case 550:
            BaseSearch = (AutoSuggestBox)target;
            BaseSearch.TextChanged += OnBaseSearchChanged;
            break;
        case 551:
            BaseLibraryButton = (Button)target;
            BaseLibraryButton.Click += OnOpenLibraryClick;
            break;
        case 552:
            ModifyGateBar = (InfoBar)target;
            break;
        case 553:
            PlayModeNoticeBar = (InfoBar)target;
            break;
        // PlayModeStopButton has its own handler, while ModifyGateExitTestButton at id 555 reuses
        // OnExitTestClicked from ExitTestButton.
        case 554:
            PlayModeStopButton = (Button)target;
            PlayModeStopButton.Click += OnStopPlayModeClicked;
            break;
        case 555:
            ModifyGateExitTestButton = (Button)target;
            ModifyGateExitTestButton.Click += OnExitTestClicked;
            break;
        // The three preset ToggleButtons use Click rather than Checked. Click is raised by user
        // action and not when code sets IsChecked, so setting the buttons' state from code does
        // not run OnPresetClick.
        case 556:
            PresetFullButton = (ToggleButton)target;
            PresetFullButton.Click += OnPresetClick;
            break;
        case 557:
            PresetFaceButton = (ToggleButton)target;
            PresetFaceButton.Click += OnPresetClick;
            break;
        case 558:
            PresetFeetButton = (ToggleButton)target;
            PresetFeetButton.Click += OnPresetClick;
            break;
        // TurntableToggle and PostFxToggle each use Click with their own handler, so the same rule
        // applies: changing IsChecked from code does not call them.
        case 559:
            TurntableToggle = (ToggleButton)target;
            TurntableToggle.Click += OnTurntableToggled;
            break;
        case 560:
            LightingPresetButton = (DropDownButton)target;
            break;
        case 561:
            LightingEditButton = (Button)target;
            break;
        case 562:
            PostFxToggle = (ToggleButton)target;
            PostFxToggle.Click += OnPostFxToggled;
            break;
        // The lighting edit flyout wires Opening, Closing and Closed to lighting handlers. These
        // are separate from the color flyout handlers used at ids 40, 70 and 344.
        case 563:
            LightingEditFlyout = (Flyout)target;
            LightingEditFlyout.Opening += OnLightingEditOpening;
            LightingEditFlyout.Closing += OnLightingEditClosing;
            LightingEditFlyout.Closed += OnLightingEditClosed;
            break;
        // LightingColorPicker is the only WheelColorPicker that is also stored in a field. The
        // pickers at ids 41, 71 and 345 only get ColorEdited.
        case 570:
            LightingColorPicker = (WheelColorPicker)target;
            LightingColorPicker.ColorEdited += OnLightingColorEdited;
            break;
        // Seven lighting sliders (577, 579, 580, 582, 583, 584 and 586) share
        // OnLightingSliderChanged, and none has a release handler. Every step of a drag arrives
        // through ValueChanged alone, and the handler must read the sender to know which slider
        // moved.
        case 577:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 579:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 580:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 582:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 583:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 584:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        case 586:
            (target.As<Slider>()).ValueChanged += OnLightingSliderChanged;
            break;
        // The four color chips share OnLightingColorChipClick, which tells them apart by sender.
        // Because they use Click, setting their IsChecked from code does not run it.
        case 587:
            LightingColorBackgroundChip = (ToggleButton)target;
            LightingColorBackgroundChip.Click += OnLightingColorChipClick;
            break;
        case 588:
            LightingColorKeyChip = (ToggleButton)target;
            LightingColorKeyChip.Click += OnLightingColorChipClick;
            break;
        case 589:
            LightingColorSkyChip = (ToggleButton)target;
            LightingColorSkyChip.Click += OnLightingColorChipClick;
            break;
        case 590:
            LightingColorGroundChip = (ToggleButton)target;
            LightingColorGroundChip.Click += OnLightingColorChipClick;
            break;
        // The swatch, save, save-as and revert buttons at ids 596 to 601 are wired but not stored.
        case 596:
            (target.As<Button>()).Click += OnBackdropSwatchClick;
            break;
        case 599:
            (target.As<Button>()).Click += OnLightingSaveClick;
            break;
        case 600:
            (target.As<Button>()).Click += OnLightingSaveAsClick;
            break;
        case 601:
            (target.As<Button>()).Click += OnLightingRevertClick;
            break;
        // LightingPresetButtonText and LightingPresetFlyout are stored only, with no events.
        case 604:
            LightingPresetButtonText = (TextBlock)target;
            break;
        case 606:
            LightingPresetFlyout = (Flyout)target;
            break;
        // The preset entries at id 610 and the Duplicate, Rename and Delete menu items at ids 612
        // to 614 are wired without fields. Each handler sees its control only through the sender.
        case 610:
            (target.As<Button>()).Click += OnLightingPresetClick;
            break;
        case 612:
            (target.As<MenuFlyoutItem>()).Click += OnLightingDuplicateClick;
            break;
        case 613:
            (target.As<MenuFlyoutItem>()).Click += OnLightingRenameClick;
            break;
        case 614:
            (target.As<MenuFlyoutItem>()).Click += OnLightingDeleteClick;
            break;
        case 617:
            TransformModalReadoutText = (TextBlock)target;
            break;
        case 618:
            TransformToolbarPanel = (StackPanel)target;
            break;
        case 619:
            TransformModeMoveButton = (ToggleButton)target;
            TransformModeMoveButton.Click += OnTransformModeClick;
            break;
        case 620:
            TransformModeRotateButton = (ToggleButton)target;
            TransformModeRotateButton.Click += OnTransformModeClick;
            break;
        case 621:
            TransformModeScaleButton = (ToggleButton)target;
            TransformModeScaleButton.Click += OnTransformModeClick;
            break;
        case 622:
            TransformModeAllButton = (ToggleButton)target;
            TransformModeAllButton.Click += OnTransformModeClick;
            break;
        // Local and World share OnTransformSpaceClick, which tells them apart by sender.
        case 623:
            TransformSpaceLocalButton = (ToggleButton)target;
            TransformSpaceLocalButton.Click += OnTransformSpaceClick;
            break;
        case 624:
            TransformSpaceWorldButton = (ToggleButton)target;
            TransformSpaceWorldButton.Click += OnTransformSpaceClick;
            break;
        // TransformPivotButton is a DropDownButton stored without a handler. Its two
        // RadioMenuFlyoutItems at ids 628 and 629 share OnTransformPivotClick.
        case 625:
            TransformPivotButton = (DropDownButton)target;
            break;
        case 626:
            TransformSurfaceButton = (ToggleButton)target;
            TransformSurfaceButton.Click += OnTransformModeClick;
            break;
        case 627:
            TransformPivotButtonText = (TextBlock)target;
            break;
        case 628:
            TransformPivotCenterItem = (RadioMenuFlyoutItem)target;
            TransformPivotCenterItem.Click += OnTransformPivotClick;
            break;
        case 629:
            TransformPivotOriginItem = (RadioMenuFlyoutItem)target;
            TransformPivotOriginItem.Click += OnTransformPivotClick;
            break;
        case 630:
            Rail = (StackPanel)target;
            break;
        case 631:
            RailHome = (Button)target;
            RailHome.Click += OnHomeClick;
            break;
        // All ten rail ToggleButtons share OnRailClick, which identifies the pressed entry from
        // its sender. Because Click is used, setting IsChecked on these buttons from code does not
        // re-enter the handler.
        case 632:
            RailBase = (ToggleButton)target;
            RailBase.Click += OnRailClick;
            break;
        case 633:
            RailWardrobe = (ToggleButton)target;
            RailWardrobe.Click += OnRailClick;
            break;
        case 634:
            RailStyle = (ToggleButton)target;
            RailStyle.Click += OnRailClick;
            break;
        case 635:
            RailMorph = (ToggleButton)target;
            RailMorph.Click += OnRailClick;
            break;
        case 636:
            RailPhysics = (ToggleButton)target;
            RailPhysics.Click += OnRailClick;
            break;
        case 637:
            RailEquipped = (ToggleButton)target;
            RailEquipped.Click += OnRailClick;
            break;
        case 638:
            RailAbilities = (ToggleButton)target;
            RailAbilities.Click += OnRailClick;
            break;
        case 639:
            RailTransform = (ToggleButton)target;
            RailTransform.Click += OnRailClick;
            break;
        case 640:
            RailTryIt = (ToggleButton)target;
            RailTryIt.Click += OnRailClick;
            break;
        case 641:
            RailGoLive = (ToggleButton)target;
            RailGoLive.Click += OnRailClick;
            break;
        case 642:
            RailAppSettings = (Button)target;
            RailAppSettings.Click += OnAppSettingsClick;
            break;
        // RailGoLiveIcon and RailGoLiveLabel are stored only, with nothing wired to them.
        case 643:
            RailGoLiveIcon = (FontIcon)target;
            break;
        case 644:
            RailGoLiveLabel = (TextBlock)target;
            break;
        case 645:
            HistoryNotice = (InfoBar)target;
            break;
        case 646:
            SceneRestoreNotice = (InfoBar)target;
            break;
        // Undo and Redo each get a Click handler. HistoryListButton at id 649 and HistoryFlyout at
        // id 653 are stored without one.
        case 647:
            HistoryUndoButton = (Button)target;
            HistoryUndoButton.Click += OnHistoryUndoClicked;
            break;
        case 648:
            HistoryRedoButton = (Button)target;
            HistoryRedoButton.Click += OnHistoryRedoClicked;
            break;
        case 649:
            HistoryListButton = (Button)target;
            break;
        case 653:
            HistoryFlyout = (Flyout)target;
            break;
        case 656:
            HistoryStepList = (ItemsControl)target;
            break;
        // The step buttons at id 658 share OnHistoryStepClicked and are not stored, so the handler
        // finds the clicked step through its sender.
        case 658:
            (target.As<Button>()).Click += OnHistoryStepClicked;
            break;
        case 665:
            StageHeaderName = (TextBlock)target;
            break;
        case 666:
            StageHeaderMeta = (TextBlock)target;
            break;
        case 667:
            TitleText = (TextBlock)target;
            break;
        // The retry button and the four compile buttons each send Click to a separate handler.
        case 670:
            PreviewRetryButton = (Button)target;
            PreviewRetryButton.Click += OnPreviewRetryClick;
            break;
        case 672:
            PreviewCompileRemoveButton = (Button)target;
            PreviewCompileRemoveButton.Click += OnCompileRemoveClick;
            break;
        case 673:
            PreviewCompileRepairButton = (Button)target;
            PreviewCompileRepairButton.Click += OnCompileRepairClick;
            break;
        case 674:
            PreviewCompileTakeOffButton = (Button)target;
            PreviewCompileTakeOffButton.Click += OnCompileTakeOffClick;
            break;
        case 675:
            PreviewCompileShowButton = (Button)target;
            PreviewCompileShowButton.Click += OnCompileShowClick;
            break;
        }
        // Set at the end of every call, whatever the id, including ids that have no case in the
        // switch.
        _contentLoaded = true;
    }
}
