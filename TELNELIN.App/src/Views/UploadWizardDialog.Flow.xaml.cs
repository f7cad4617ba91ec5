/*
 * Runs the upload dialog as a sequence of panels (details, agreement, login, progress, done,
 * failed) that share one dialog and its three buttons. The constructor fills every label from the
 * localized strings, seeds the inputs from the project, hooks the button and closing events and
 * opens on Details. Each Show method first calls ShowStep, which swaps panel visibility and
 * refreshes the disabled-button reason, and then sets the button texts for that step. The upload
 * plan is read off the UI thread behind a read token, so a late result is shown only if the gate
 * accepts it. The done step records the outcome properties and builds the lighter-version
 * comparison.
 */
using TELNELIN.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Upload;
using TELNELIN.App.DesignSystem;

namespace TELNELIN.App.Views;

/// <summary>
/// Guided upload flow as one multi-step dialog: details, agreement, login,
/// progress and the done or failed result. Strings and list items are set
/// code-side.
/// </summary>
public sealed partial class UploadWizardDialog : ContentDialog
{

    readonly IAvatarUploadService _upload;
    readonly IUnityBridgeClient _bridge;
    readonly IUnityEditorHost _editorHost;
    readonly ILocalizedStrings _strings;
    readonly IUploadSettingsService _settings;
    readonly IAssetRepository _assets;
    readonly AvatarProject _project;
    /// <summary>
    /// Opened with the dialog; PlanAsync and ShowDone check IsClosed so work that finishes after
    /// closing leaves the UI alone, and the same instance is handed to _attest.
    /// </summary>
    readonly DialogLifetime _lifetime = DialogLifetime.Open();
    /// <summary>
    /// Hands out a token per plan read (BeginRead), decides whether a finished read may replace
    /// what is shown (Land), holds the displayed plan (Shown) and is cleared on every return to
    /// Details (Forget).
    /// </summary>
    readonly UploadPlanGate _planGate = new();

    /// <summary>
    /// Left via Leave whenever ShowStep moves to any step other than Attest; its InFlight flag
    /// feeds both the agree reason and the plan gate.
    /// </summary>
    readonly AttestAdvance _attest;

    /// <summary>
    /// Null until a thumbnail is captured; ThumbnailStillThere treats null as nothing to check.
    /// </summary>
    string? _thumbnailPath;
    /// <summary>
    /// Written only by ShowStep; RefreshPrimaryReason and PlanAsync read it to know which panel is
    /// up.
    /// </summary>
    Step _step = Step.Details;

    /// <summary>
    /// Set by ShowDone before its closed check, so it is true even when the dialog had already
    /// closed when the upload finished.
    /// </summary>
    public bool Uploaded { get; private set; }

    public LiteRank? LiteRequest { get; private set; }

    public Guid? LiteUpdateRequest { get; private set; }

    /// <summary>The rank read on the uploaded avatar after the upload; null when
    /// no readout came back.</summary>
    public string? ReachedRank { get; private set; }

    public bool DeleteLiteRequested { get; private set; }

    public UploadWizardDialog(IAvatarUploadService upload, IUnityBridgeClient bridge,
        IUnityEditorHost editorHost, ILocalizedStrings strings, IUploadSettingsService settings,
        IAssetRepository assets, AvatarProject project)
    {
        _upload = upload;
        _bridge = bridge;
        _editorHost = editorHost;
        _strings = strings;
        _settings = settings;
        _assets = assets;
        _project = project;
        // Field initializers run before the constructor body, so _lifetime is already open here.
        _attest = new(_lifetime);

        // Must run before any named control below is touched, since those fields are filled by it.
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
        PrimaryButtonStyle = (Style)Resources["StudioDialogAccentButton"];
        SecondaryButtonStyle = (Style)Resources["StudioDialogButton"];
        CloseButtonStyle = (Style)Resources["StudioDialogButton"];

        // A project that already has a BlueprintId gets the update wording.
        Title = strings[string.IsNullOrEmpty(project.BlueprintId) ? "Upload_Title" : "Upload_TitleUpdate"];
        NameBox.Header = strings["Upload_NameLabel"];
        DescriptionBox.Header = strings["Upload_DescriptionLabel"];
        VisibilityBox.Header = strings["Upload_VisibilityLabel"];
        ThumbnailHeader.Text = strings["Upload_ThumbnailLabel"];
        ThumbnailPlaceholder.Text = strings["Upload_ThumbnailNone"];
        CaptureButton.Content = strings["Upload_CaptureButton"];
        ThumbnailHint.Text = strings["Upload_ThumbnailHint"];

        OptimizeCheck.Content = strings["Upload_OptimizeCheck"];
        OptimizeHint.Text = strings["Upload_OptimizeHint"];
        LegacyDpsLightsCheck.Content = strings["Upload_LegacyDpsLightsCheck"];
        LegacyDpsLightsHint.Text = strings["Upload_LegacyDpsLightsHint"];
        AudioVariantTrimCheck.Content = strings["Upload_AudioVariantTrimCheck"];
        SocketBudgetCheck.Content = strings["Upload_SocketBudgetCheck"];
        SocketWeightHeader.Text = strings["Upload_SocketWeightHeader"];
        SocketWeightHint.Text = strings["Upload_SocketWeightHint"];
        OffAtRestCheck.Content = strings["Upload_OffAtRestCheck"];
        DormantPhysBonesCheck.Content = strings["Upload_DormantPhysBonesCheck"];
        DormantPhysBonesHint.Text = strings["Upload_DormantPhysBonesHint"];
        CompressTexturesCheck.Content = strings["Upload_CompressTexturesCheck"];
        CompressTexturesHint.Text = strings["Upload_CompressTexturesHint"];
        HeightCheck.Content = strings["Upload_HeightCheck"];
        HeightHint.Text = strings["Upload_HeightHint"];
        HeightFeetBox.Header = strings["Upload_HeightFeetLabel"];
        HeightInchesBox.Header = strings["Upload_HeightInchesLabel"];
        HeightCmBox.Header = strings["Upload_HeightCmLabel"];
        HeightImperialRadio.Content = strings["Upload_HeightUnitImperial"];
        HeightMetricRadio.Content = strings["Upload_HeightUnitMetric"];
        TextureAdvancedHeader.Text = strings["Upload_TextureAdvancedHeader"];
        TextureAdvancedHint.Text = strings["Upload_TextureAdvancedHint"];
        DecimationBox.Header = strings["Upload_DecimationLabel"];
        DecimationHint.Text = strings["Upload_DecimationHint"];
        DecimationAdvancedHeader.Text = strings["Upload_DecimationAdvancedHeader"];
        DecimationAdvancedHint.Text = strings["Upload_DecimationAdvancedHint"];
        PhysBoneWeightHeader.Text = strings["Upload_PhysBoneWeightHeader"];
        PhysBoneWeightHint.Text = strings["Upload_PhysBoneWeightHint"];
        PerfHeader.Text = strings["Upload_PerfHeader"];
        PerfOffNote.Text = strings["Upload_PerfOffNote"];

        AttestIntro.Text = strings["Upload_AttestIntro"];
        AttestCheck.Content = strings["Upload_AttestCheck"];
        AttestDetailsBar.Title = strings["Upload_DetailsOnlyTitle"];
        AttestDetailsBar.Message = strings["Upload_DetailsOnlyMessage"];
        AttestRebuildCheck.Content = strings["Upload_DetailsOnlyRebuildCheck"];

        LoginIntro.Text = strings["Upload_LoginIntro"];
        ShowUnityButton.Content = strings["Upload_ShowUnity"];
        ProgressNote.Text = strings["Upload_ProgressNote"];
        DoneInstructions.Text = strings["Upload_DoneInstructions"];
        FailHeadline.Text = strings["Upload_FailTitle"];
        DoneLiteMediumRadio.Content = strings["Upload_PerfRankMedium"];
        DoneLiteGoodRadio.Content = strings["Upload_PerfRankGood"];
        DoneLiteRankHint.Text = strings["Upload_LiteRankHint"];
        DoneLiteOfferButton.Content = strings["Upload_LiteOfferButton"];
        DoneLiteChoiceHint.Text = strings["Upload_LiteChoiceHint"];
        DoneLiteKeepButton.Content = strings["Upload_LiteKeep"];
        DoneLiteDeleteButton.Content = strings["Upload_LiteDelete"];
        DetailsLiteBar.Title = strings["Upload_LiteDetailsTitle"];
        ApplyLimitWording();

        NameBox.Text = UploadNamePrefill.For(project);
        DescriptionBox.Text = project.UploadDescription ?? string.Empty;
        OptimizeCheck.IsChecked = project.OptimizeOnUpload;
        PhysBoneTrimCheck.IsChecked = project.PhysBoneTrimOnUpload;
        SkinnedMeshMergeCheck.IsChecked = project.SkinnedMeshMergeOnUpload;
        LegacyDpsLightsCheck.IsChecked = project.LegacyDpsLightsOnUpload;
        AudioVariantTrimCheck.IsChecked = project.AudioVariantTrimOnUpload;
        SocketBudgetCheck.IsChecked = project.SocketBudgetOnUpload;
        OffAtRestCheck.IsChecked = project.OffAtRestOnUpload;
        DormantPhysBonesCheck.IsChecked = project.DormantPhysBonesOnUpload;
        CompressTexturesCheck.IsChecked = project.CompressTexturesOnUpload;
        VisibilityBox.Items.Add(strings["Upload_VisibilityPrivate"]);
        VisibilityBox.Items.Add(strings["Upload_VisibilityPublic"]);
        // Any stored value other than "public", null included, selects Private at index 0.
        VisibilityBox.SelectedIndex = project.UploadVisibility == "public" ? 1 : 0;
        DecimationBox.Items.Add(strings["Upload_DecimationOff"]);
        // Item order matters: index 0 is Off, the formatted presets follow, and the counts use the
        // current culture's digit grouping, for example "70,000" in en-US.
        DecimationBox.Items.Add(strings.Format("Upload_DecimationGoodFormat",
            70000.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)));
        DecimationBox.Items.Add(strings.Format("Upload_DecimationExcellentFormat",
            32000.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)));
        // Index 0 is the Off item, so a target's position in DecimationPresets.Targets is shifted
        // by one (Targets[0] selects 1); a target absent from that array gives IndexOf -1, which
        // also lands on 0.
        DecimationBox.SelectedIndex = DecimationPresets.EffectiveTarget(project.DecimationTargetTriangles) is { } target
            ? Array.IndexOf(DecimationPresets.Targets, target) + 1
            : 0;
        RefreshOptimizationReasons();
        RefreshDecimationReach();
        SeedHeight();

        PrimaryButtonClick += OnPrimaryClick;
        SecondaryButtonClick += OnSecondaryClick;
        CloseButtonClick += OnCloseClick;
        Closing += OnDialogClosing;
        Closed += OnDialogClosed;

        // The kept thumbnail starts loading only after Details is set up, and that load is not
        // awaited.
        ShowDetails();
        if (project.UploadThumbnailPath is { } thumb && File.Exists(thumb))
        {
            _ = ShowThumbnailAsync(thumb);
        }
    }

    void ShowStep(Step step)
    {
        _step = step;
        DetailsPanel.Visibility = step == Step.Details ? Visibility.Visible : Visibility.Collapsed;
        AttestPanel.Visibility = step == Step.Attest ? Visibility.Visible : Visibility.Collapsed;
        LoginPanel.Visibility = step == Step.Login ? Visibility.Visible : Visibility.Collapsed;
        ProgressPanel.Visibility = step == Step.Progress ? Visibility.Visible : Visibility.Collapsed;
        DonePanel.Visibility = step == Step.Done ? Visibility.Visible : Visibility.Collapsed;
        FailPanel.Visibility = step == Step.Failed ? Visibility.Visible : Visibility.Collapsed;
        // Every step other than Attest ends any attest state, including jumps straight to Done or
        // Failed.
        if (step != Step.Attest)
        {
            _attest.Leave();
        }
        // Runs after _step is updated because the reason is chosen from _step.
        RefreshPrimaryReason();
    }

    void RefreshPrimaryReason()
    {
        // Only Details (needs a name) and Attest (agreement, checkbox, in-flight state, low-disk
        // question) have a reason; every other step yields null.
        ReasonKey? reason = _step switch
        {
            Step.Details => UploadWizardWhyNot.Continue(NameBox.Text),
            Step.Attest => UploadWizardWhyNot.Agree(_attest.InFlight, _agreement,
                AttestCheck.IsChecked.GetValueOrDefault(), AttestLowDiskBar.IsAsking),
            _ => null,
        };
        DisabledReason.SetPrimary(this, Say(reason));
    }

    void ShowDetails()
    {
        // The gate drops its plan here, and ShowAttest starts a fresh read on each visit.
        _planGate.Forget();
        ShowStep(Step.Details);
        PrimaryButtonText = _strings["Upload_Continue"];
        SecondaryButtonText = string.Empty;
        CloseButtonText = _strings["Upload_Cancel"];
        // Both refreshes run unawaited each time Details is shown; the labels name the work.
        MeasureRankAsync().FireAndForget("scene performance rank");
        RefreshLiteAimAsync().FireAndForget("lighter version aim");
        // The result is not needed here; the call only clears a vanished capture and shows the
        // error.
        ThumbnailStillThere();
    }

    /// <summary>Returns false, after clearing it and saying so, when the captured
    /// thumbnail's file is gone; the project's kept thumbnail is shown again if
    /// it still exists.</summary>
    bool ThumbnailStillThere()
    {
        // A null path means nothing was captured, which counts as still there.
        if (_thumbnailPath is null || File.Exists(_thumbnailPath))
        {
            return true;
        }
        _thumbnailPath = null;
        ThumbnailImage.Source = null;
        ThumbnailPlaceholder.Visibility = Visibility.Visible;
        if (_project.UploadThumbnailPath is { } kept && File.Exists(kept))
        {
            // Falls back to the project's kept thumbnail, again unawaited.
            ShowThumbnailAsync(kept).FireAndForget("kept upload thumbnail");
        }
        DetailsError.Text = _strings["Upload_CaptureLost"];
        DetailsError.Visibility = Visibility.Visible;
        return false;
    }

    void ShowAttest()
    {
        ShowStep(Step.Attest);
        SecondaryButtonText = _strings["Upload_Back"];
        CloseButtonText = _strings["Upload_Cancel"];
        StartAgreementLoad();
        // The token is taken before the read starts so PlanAsync can show which read its plan
        // belongs to.
        var read = _planGate.BeginRead();
        // Shows whatever the gate holds right away, before the new plan arrives; ShowPlan also
        // sets the primary text.
        ShowPlan();
        PlanAsync(read).FireAndForget("upload plan");
    }

    async Task PlanAsync(int read)
    {
        // PlanUpload runs on a pool thread; the rest resumes on the UI context that awaited it.
        var plan = await Task.Run(() => _upload.PlanUpload(_project.Id));
        // The plan is shown only if the dialog is still open and the gate accepts it given the
        // token, whether Attest is still up and whether attesting is in flight.
        if (!_lifetime.IsClosed && _planGate.Land(read, plan, _step == Step.Attest, _attest.InFlight))
        {
            ShowPlan();
        }
    }

    void ShowPlan()
    {
        // The details-only bar and the rebuild checkbox appear together, only when the shown plan
        // is details-only.
        var detailsOnlyPlan = _planGate.Shown is { DetailsOnly: true };
        AttestDetailsBar.IsOpen = detailsOnlyPlan;
        AttestRebuildCheck.Visibility = detailsOnlyPlan ? Visibility.Visible : Visibility.Collapsed;
        // A null note closes the packages bar; the automation name is kept equal to the visible
        // message.
        var note = UploadPackageNote.For(_planGate.Shown, DetailsOnly, _strings);
        AttestPackagesBar.Message = note ?? string.Empty;
        AutomationProperties.SetName(AttestPackagesBar, note ?? string.Empty);
        AttestPackagesBar.IsOpen = note != null;
        // ShowPlan can run after the user has left Attest, so the primary text is changed only
        // while Attest is up.
        if (_step == Step.Attest)
        {
            PrimaryButtonText = _strings[DetailsOnly ? "Upload_AttestAgreeDetails" : "Upload_AttestAgree"];
        }
    }

    /// <summary>
    /// Recomputed on every read from the shown plan and the rebuild checkbox, so toggling the box
    /// changes it immediately.
    /// </summary>
    bool DetailsOnly => UploadPlanner.RunsDetailsOnly(_planGate.Shown, AttestRebuildCheck.IsChecked.GetValueOrDefault());

    void OnRebuildToggled(object sender, RoutedEventArgs e) => ShowPlan();

    /// <summary>
    /// An empty primary text hides that button; the login step advances through polling, not a
    /// click.
    /// </summary>
    void ShowLogin()
    {
        ShowStep(Step.Login);
        PrimaryButtonText = string.Empty;
        SecondaryButtonText = _strings["Upload_Back"];
        CloseButtonText = _strings["Upload_Cancel"];
        RevealLoginInstructions();
        StartLoginPoll();
    }

    void ShowLoginChecking()
    {
        ShowStep(Step.Login);
        PrimaryButtonText = string.Empty;
        SecondaryButtonText = _strings["Upload_Back"];
        CloseButtonText = _strings["Upload_Cancel"];
        _loginChecking = true;
        // The deadline is on the millisecond tick clock: a grace of 5 seconds puts it 5000 ticks
        // after now.
        _loginCheckingDeadline = Environment.TickCount64 + (long)LoginCheckingGrace.TotalMilliseconds;
        // Instructions stay hidden while checking; RevealLoginInstructions brings them back and
        // clears the checking flag.
        LoginIntro.Visibility = Visibility.Collapsed;
        ShowUnityButton.Visibility = Visibility.Collapsed;
        LoginStatusText.Text = _strings["Upload_LoginChecking"];
        LoginSpinner.IsActive = true;
        StartLoginPoll();
    }

    void RevealLoginInstructions()
    {
        _loginChecking = false;
        LoginIntro.Visibility = Visibility.Visible;
        ShowUnityButton.Visibility = Visibility.Visible;
        LoginStatusText.Text = _strings["Upload_LoginWaiting"];
        LoginSpinner.IsActive = true;
    }

    /// <summary>
    /// Only the close button remains, relabelled to cancel the running upload.
    /// </summary>
    void ShowProgress()
    {
        ShowStep(Step.Progress);
        PrimaryButtonText = string.Empty;
        SecondaryButtonText = string.Empty;
        CloseButtonText = _strings["Upload_CancelUpload"];
        ProgressHeadline.Text = _strings["Upload_StagePreparing"];
        ProgressDetail.Text = string.Empty;
    }

    void ShowDone(string? blueprintId, BridgePerfReadout? perf, string? optimizations,
        BridgeDecimationSummary? decimation, BridgePhysBoneTrimSummary? physBoneTrim,
        BridgeSkinnedMeshMergeSummary? skinnedMeshMerge, BridgeLegacyDpsLightsSummary? legacyDpsLights,
        BridgeAudioVariantTrimSummary? audioVariantTrim, BridgeSocketBudgetSummary? socketBudget = null,
        BridgeOffAtRestSummary? offAtRest = null, string? targetRankEcho = null, bool newAvatar = false,
        BridgeParticleBudgetSummary? particleBudget = null)
    {
        // Recorded before the closed check so the caller learns of the upload even when the dialog
        // is gone.
        Uploaded = true;
        if (_lifetime.IsClosed)
        {
            return;
        }
        ShowStep(Step.Done);
        // A details-only run takes precedence over the new versus update wording.
        DoneHeadline.Text = _strings[_detailsOnlyRun ? "Upload_DoneTitleDetails"
            : newAvatar ? "Upload_DoneTitle" : "Upload_DoneTitleUpdate"];
        PrimaryButtonText = string.Empty;
        SecondaryButtonText = string.Empty;
        CloseButtonText = _strings["Upload_DoneClose"];
        DoneBlueprint.Text = blueprintId is null
            ? string.Empty
            : _strings.Format("Upload_DoneBlueprintFormat", blueprintId);
        // Null when either the readout or its after-snapshot is missing.
        ReachedRank = perf?.After?.Rank;
        _limitRankText = RankText(LiteVersionPlan.EchoedRankName(targetRankEcho));
        ShowPerfReadout(perf, optimizations, decimation, physBoneTrim, skinnedMeshMerge, legacyDpsLights,
            audioVariantTrim, socketBudget, offAtRest, particleBudget);
        ShowLiteResult(perf?.After);
        // Hidden before the offer is worked out asynchronously, so an earlier offer does not
        // linger.
        DoneLiteOfferPanel.Visibility = Visibility.Collapsed;
        ShowLiteOfferAsync().FireAndForget("lighter version offer");
    }

    void ShowLiteResult(BridgePerfSnapshot? final)
    {
        var lite = _project.LiteVersion;
        // No comparison without a lighter version or on a details-only run.
        if (lite is null || _detailsOnlyRun)
        {
            DoneLiteResultPanel.Visibility = Visibility.Collapsed;
            return;
        }

        // The grid is rebuilt from empty on every call: an auto-width label column and two equal
        // star columns for full and lite.
        DoneLiteCompareGrid.Children.Clear();
        DoneLiteCompareGrid.RowDefinitions.Clear();
        DoneLiteCompareGrid.ColumnDefinitions.Clear();
        DoneLiteCompareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
        DoneLiteCompareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        DoneLiteCompareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var caption = (Style)Resources["StudioCaptionText"];
        // Row 0 is the header (blank label, full, lite); row 1 holds the ranks, with a fallback
        // text when a rank is unknown.
        AddLiteCompareRow(0, string.Empty, _strings["Upload_LiteCompareFull"], _strings["Upload_LiteCompareLite"],
            caption, header: true);
        AddLiteCompareRow(1, _strings["Upload_PerfRank"],
            RankText(lite.SourceRank) ?? _strings["Upload_LiteRankUnknown"],
            RankText(ReachedRank) ?? _strings["Upload_LiteRankUnknown"],
            caption, header: false);

        var targetText = RankText(LiteVersionPlan.RankName(lite.TargetRank));
        // Three outcomes: true reached, false missed, null unknown because a rank is missing.
        var reached = LiteVersionPlan.Reached(lite.TargetRank, ReachedRank);
        DoneLiteVerdict.Text = reached switch
        {
            true => _strings.Format("Upload_LiteReachedFormat", targetText),
            false => MissedText(final, lite.TargetRank, targetText),
            null => _strings.Format("Upload_LiteUnknownFormat", targetText),
        };
        // The keep-or-delete choice is offered only on a definite miss, not when the result is
        // unknown.
        DoneLiteChoicePanel.Visibility = reached == false ? Visibility.Visible : Visibility.Collapsed;
        DoneLiteResultPanel.Visibility = Visibility.Visible;

        // Journal fields use wire names; a missing reached rank and a null verdict are both
        // written as "unknown".
        var fields = new Dictionary<string, string>
        {
            ["targetRank"] = LiteVersionPlan.WireRank(lite.TargetRank),
            ["reachedRank"] = ReachedRank ?? "unknown",
        };
        fields["reached"] = reached switch
        {
            true => "true",
            false => "false",
            null => "unknown",
        };
        JournalLite("LiteUploadResultShown", fields);
    }

    /// <summary>
    /// Adds one auto-height row of three wrapping TextBlocks; the caption style goes on every
    /// header cell and on the label column of other rows.
    /// </summary>
    void AddLiteCompareRow(int row, string label, string full, string lite, Style captionStyle, bool header)
    {
        DoneLiteCompareGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
        foreach (var (text, column) in new[] { (label, 0), (full, 1), (lite, 2) })
        {
            var cell = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
            if (header || column == 0)
            {
                cell.Style = captionStyle;
            }
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            DoneLiteCompareGrid.Children.Add(cell);
        }
    }
}
