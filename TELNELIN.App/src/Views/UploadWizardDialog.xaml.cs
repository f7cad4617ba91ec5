/*
 * Holds the state of a sealed partial ContentDialog and references to its named controls: panels,
 * text blocks, check boxes, radio buttons, expanders, number boxes and info bars. Its other
 * members are plain flags, nullable caches, a nullable CancellationTokenSource, a stored Task and
 * private constants. Every bool starts false, every long starts at zero, and every reference
 * starts null until something assigns it, so code reading a field must allow for its default
 * value.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Upload;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    private UploadWizardWhyNot.Agreement _agreement;
    private bool _uploading;
    private bool _cancelRequested;
    private bool _revealedEditor;
    /// <summary>
    /// Nullable, so any code that cancels or disposes it must first handle the case where no source
    /// has been created yet.
    /// </summary>
    private CancellationTokenSource? _loginPoll;
    private bool _tryAgainRunsUpload;
    private bool _detailsOnlyRun;
    /// <summary>
    /// A nullable bool has three states, so null stays distinct from false and an unset value can't
    /// be read as a negative answer.
    /// </summary>
    private bool? _bridgeHonorsTargetRank;
    private string? _limitRankText;
    private Guid? _existingLiteId;
    private bool _loginChecking;
    private long _loginCheckingDeadline;
    /// <summary>
    /// Private consts are compile-time values, so changing one changes every use within this class.
    /// </summary>
    private const int ContentRankOrder = 3;
    /// <summary>
    /// The leading space lets the suffix be appended straight onto other text, for example "Row"
    /// plus this suffix gives "Row measured".
    /// </summary>
    private const string MeasuredRowSuffix = " measured";
    /// <summary>
    /// This cap and the next both equal 3 but are separate constants, so either can change without
    /// affecting the other.
    /// </summary>
    private const int BlockingEntryCap = 3;
    private const int BlockingObjectCap = 3;
    private const int HoldDetent = 5;
    private bool _decimationRenderersLoaded;
    private BridgeDecimationInventory? _decimationInventory;
    private bool _textureMaterialsLoaded;
    private InterfaceSettingsStore? _interfaceStore;
    private bool _heightWriting;
    private HeightUnitSystem _heightUnits;
    private BridgeAvatarHeight? _measuredHeight;
    private bool _heightMeasured;
    /// <summary>
    /// Read as metres, 1.6 equals 160 cm, or about 5 ft 3 in (1.6 / 0.3048 ≈ 5.25 ft), which
    /// matches the feet, inches and centimetre boxes declared below.
    /// </summary>
    private const double DefaultSeedMetres = 1.6;
    private BridgeScenePerformance? _scenePerformance;
    private bool _rankMeasured;
    private bool _physBoneChainsLoaded;
    private bool _socketRowsLoaded;
    /// <summary>
    /// Keeping the Task lets later code await the same operation more than once, and awaiting a
    /// Task that has already completed returns at once.
    /// </summary>
    private Task? _agreementLoad;

    /// <summary>
    /// The control fields below are non-nullable but have no initializer, so each holds null until
    /// it is assigned, and any access before that throws NullReferenceException.
    /// </summary>
    private StackPanel DetailsPanel;
    private StackPanel AttestPanel;
    private StackPanel LoginPanel;
    private StackPanel ProgressPanel;
    private StackPanel DonePanel;
    private StackPanel FailPanel;
    private TextBlock FailRecovery;
    private StackPanel FailNdmfList;
    private TextBlock FailDialogNote;
    private Border FailDetailBox;
    private TextBlock FailDetail;
    private TextBlock FailHeadline;
    private TextBlock DoneBlueprint;
    private TextBlock DoneInstructions;
    private TextBlock DoneRankVerdict;
    private TextBlock DonePinnedByNote;
    private TextBlock DoneNoLeverNote;
    private TextBlock DoneMaterialMarkersNote;
    private StackPanel DoneLiteResultPanel;
    private StackPanel DoneLiteOfferPanel;
    private Expander PerfExpander;
    private TextBlock PerfHeader;
    private TextBlock PerfOffNote;
    private Grid PerfGrid;
    private TextBlock PerfDecimationNote;
    private TextBlock PerfPhysBoneTrimNote;
    private TextBlock PerfSkinnedMeshMergeNote;
    private TextBlock PerfLegacyDpsLightsNote;
    private TextBlock PerfAudioVariantTrimNote;
    private TextBlock PerfSocketBudgetNote;
    private TextBlock PerfOffAtRestNote;
    private TextBlock PerfParticleBudgetNote;
    private StackPanel PerfAttachPanel;
    private TextBlock PerfAttachHeader;
    private StackPanel PerfAttachList;
    private TextBlock DoneLiteOfferHint;
    private StackPanel DoneLiteRankPanel;
    private TextBlock DoneLiteRankHint;
    private Button DoneLiteOfferButton;
    private RadioButton DoneLiteMediumRadio;
    private RadioButton DoneLiteGoodRadio;
    private Grid DoneLiteCompareGrid;
    private TextBlock DoneLiteVerdict;
    private StackPanel DoneLiteChoicePanel;
    private TextBlock DoneLiteChoiceHint;
    private Button DoneLiteKeepButton;
    private Button DoneLiteDeleteButton;
    private TextBlock DoneHeadline;
    private TextBlock ProgressHeadline;
    private TextBlock ProgressDetail;
    private TextBlock ProgressNote;
    private TextBlock LoginIntro;
    private Button ShowUnityButton;
    private ProgressRing LoginSpinner;
    private TextBlock LoginStatusText;
    private InfoBar AttestDetailsBar;
    private InfoBar AttestPackagesBar;
    private LowDiskPreflightBar AttestLowDiskBar;
    private CheckBox AttestRebuildCheck;
    private TextBlock AttestIntro;
    private TextBlock AttestLoadError;
    private CheckBox AttestCheck;
    private TextBlock AgreementText;
    private InfoBar DetailsLiteBar;
    private TextBox NameBox;
    private TextBox DescriptionBox;
    private ScrollSafeComboBox VisibilityBox;
    private StackPanel DetailsRankPanel;
    private Expander DecimationAdvancedExpander;
    private Expander PhysBoneWeightExpander;
    private Expander SocketWeightExpander;
    private Expander TextureAdvancedExpander;
    private TextBlock ThumbnailHeader;
    private Button CaptureButton;
    private TextBlock ThumbnailHint;
    private TextBlock DetailsError;
    private TextBlock ThumbnailPlaceholder;
    private Image ThumbnailImage;
    private CheckBox HeightCheck;
    private StackPanel HeightFields;
    private TextBlock HeightHint;
    private TextBlock HeightStatus;
    private TextBlock HeightWarning;
    private SafeNumberBox HeightFeetBox;
    private SafeNumberBox HeightInchesBox;
    private SafeNumberBox HeightCmBox;
    private RadioButton HeightImperialRadio;
    private RadioButton HeightMetricRadio;
    private TextBlock TextureAdvancedHeader;
    private TextBlock TextureAdvancedHint;
    private TextBlock TextureAdvancedStatus;
    private StackPanel TextureSliderList;
    private CheckBox CompressTexturesCheck;
    private TextBlock CompressTexturesHint;
    private CheckBox OffAtRestCheck;
    private TextBlock OffAtRestHint;
    private TextBlock SocketWeightHeader;
    private TextBlock SocketWeightHint;
    private TextBlock SocketWeightStatus;
    private StackPanel SocketWeightList;
    private CheckBox SocketBudgetCheck;
    private TextBlock SocketBudgetHint;
    private CheckBox AudioVariantTrimCheck;
    private TextBlock AudioVariantTrimHint;
    private CheckBox LegacyDpsLightsCheck;
    private TextBlock LegacyDpsLightsHint;
    private CheckBox SkinnedMeshMergeCheck;
    private TextBlock SkinnedMeshMergeHint;
    private TextBlock PhysBoneWeightHeader;
    private TextBlock PhysBoneWeightHint;
    private TextBlock PhysBoneWeightStatus;
    private StackPanel PhysBoneWeightList;
    private CheckBox DormantPhysBonesCheck;
    private TextBlock DormantPhysBonesHint;
    private CheckBox PhysBoneTrimCheck;
    private TextBlock PhysBoneTrimHint;
    private TextBlock DecimationAdvancedHeader;
    private TextBlock DecimationAdvancedHint;
    private TextBlock DecimationAdvancedStatus;
    private StackPanel DecimationSliderList;
    private ScrollSafeComboBox DecimationBox;
    private TextBlock DecimationHint;
    private InfoBar DecimationReachBar;
    private TextBlock DetailsRankStatus;
    private TextBlock DetailsRankReadout;
    private TextBlock DetailsRankLeverNote;
    private TextBlock DetailsRankNoLeverNote;
    private TextBlock DetailsRankDecimationSkipNote;
    private CheckBox OptimizeCheck;
    private TextBlock OptimizeHint;

}
