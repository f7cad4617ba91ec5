/*
 * Drives the upload wizard's failure display, its button navigation, the per-project upload option
 * switches and the per-renderer decimation sliders. Every button handler cancels the default close
 * and branches on `_step`. A failure goes through `ShowFailure`, which turns the exception into
 * copy and renders the recovery text, the blocking NDMF entries, the note about dismissed dialogs
 * and the technical detail. Each option switch writes to `_project`, refreshes the controls that
 * depend on it and then saves through `_settings`. The decimation inventory is fetched lazily from
 * the bridge and cached in `_decimationInventory`, where the reach warning and the slider rows
 * share it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace TELNELIN.App.Views;

/// <summary>
/// The Upload menu's walk from a finished platform bundle to the pedestal.
/// </summary>
public sealed partial class UploadWizardDialog : ContentDialog
{
    // Localized names for the tool ids the performance report uses.
    private string ToolName(string tool) => tool switch
    {
        "Trace and Optimize" => _strings["Upload_PerfToolTraceAndOptimize"],
        "texture compression" => _strings["Upload_PerfToolTextureCompression"],
        "Remove Mesh By Box" => _strings["Upload_PerfToolRemoveHidden"],
        "Meshia Cascading Avatar Mesh Simplifier" => _strings["Upload_PerfToolMeshSimplifier"],
        "PhysBone merge" => _strings["Upload_PerfToolPhysBoneMerge"],
        "PhysBone trim" => _strings["Upload_PerfToolPhysBoneTrim"],
        "skinned mesh merge" or "skinned-mesh merge" => _strings["Upload_PerfToolSkinnedMeshMerge"],
        "legacy DPS lights" => _strings["Upload_PerfToolLegacyDpsLights"],
        "audio variants" => _strings["Upload_PerfToolAudioVariantTrim"],
        "socket budget" => _strings["Upload_PerfToolSocketBudget"],
        "off-at-rest pieces" => _strings["Upload_PerfToolOffAtRest"],
        "particle budget" => _strings["Upload_PerfToolParticleBudget"],
        "boot defaults" => _strings["Upload_PerfToolBootDefaults"],
        _ => tool,
    };

    /// <summary>
    /// Maps the report's state phrases to localized text. The Medium and Good variants share one
    /// template, filled with the localized rank name from `RankText`, and any phrase not listed
    /// comes back unchanged.
    /// </summary>
    private string ToolState(string state) => state switch
    {
        "within the Poor limit" => _strings["Upload_PerfToolStateWithinLimit"],
        "at the Poor limit" => _strings["Upload_PerfToolStateAtLimit"],
        "within the Medium limit" => _strings.Format("Upload_PerfToolStateWithinTargetLimitFormat", RankText("Medium")),
        "within the Good limit" => _strings.Format("Upload_PerfToolStateWithinTargetLimitFormat", RankText("Good")),
        "at the Medium limit" => _strings.Format("Upload_PerfToolStateAtTargetLimitFormat", RankText("Medium")),
        "at the Good limit" => _strings.Format("Upload_PerfToolStateAtTargetLimitFormat", RankText("Good")),
        "none found" => _strings["Upload_PerfToolStateNoneFound"],
        _ => state,
    };

    /// <summary>
    /// Localizes a rank id. Unknown ranks are returned as given, so new report values still show
    /// something readable.
    /// </summary>
    private string RankText(string rank) => rank switch
    {
        "" => null!,
        "Excellent" => _strings["Upload_PerfRankExcellent"],
        "Good" => _strings["Upload_PerfRankGood"],
        "Medium" => _strings["Upload_PerfRankMedium"],
        "Poor" => _strings["Upload_PerfRankPoor"],
        "VeryPoor" => _strings["Upload_PerfRankVeryPoor"],
        _ => rank,
    };

    /// <summary>
    /// Formats with group separators and no decimals in the current culture, so 12345 becomes
    /// "12,345" under en-US. A null input gives null.
    /// </summary>
    private static string? Count(int? value) => value?.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);
    /// <summary>
    /// Rounds to one decimal before filling the megabyte template, so 3.456 shows as "3.5". A null
    /// input gives null.
    /// </summary>
    private string? Megabytes(double? value) => value is { } mb
        ? _strings.Format("Upload_PerfMbFormat", mb.ToString("F1", System.Globalization.CultureInfo.CurrentCulture))
        : null;

    private void ShowFailure(Exception failure)
    {
        // The shown mapping returns whether TryAgain's primary re-runs Upload.
        var copy = UploadFailureCopy.Describe(failure, _strings);
        // Read later by the Failed step's primary click: true re-runs the upload, false goes back
        // to the Details step.
        _tryAgainRunsUpload = copy.TryAgainRunsUpload;
        ShowFailed(copy.Recovery, copy.Detail, copy.NdmfReport, copy.DismissedDialogs);
    }

    private void ShowFailed(
        string recovery,
        string? detail,
        BridgeNdmfReportSummary? ndmfReport = null,
        IReadOnlyList<BridgeDismissedDialog>? dismissedDialogs = null)
    {
        // The wizard belongs to one project: landing after Close means a new upload has its own.
        if (_lifetime.IsClosed)
        {
            return;
        }
        // The primary button becomes Try again. An empty secondary text hides that button on this
        // step.
        ShowStep(Step.Failed);
        PrimaryButtonText = _strings["Upload_TryAgain"];
        SecondaryButtonText = string.Empty;
        CloseButtonText = _strings["Upload_Close"];
        FailRecovery.Text = recovery;
        // A missing report counts as no blocking entries, which collapses the list.
        var blocking = ndmfReport?.BlockingEntries.ToList() ?? [];
        RenderBlockingEntries(blocking);
        var dialogs = dismissedDialogs ?? Array.Empty<BridgeDismissedDialog>();
        RenderDialogRelayNote(dialogs);

        // Detail text, blocking entries and dialogs are merged into one text. When the result is
        // null or empty, the detail box is hidden.
        var technicalDetail = UploadFailureCopy.TechnicalDetail(detail, blocking, dialogs);
        FailDetail.Text = technicalDetail ?? string.Empty;
        FailDetailBox.Visibility = string.IsNullOrEmpty(technicalDetail) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void RenderDialogRelayNote(IReadOnlyList<BridgeDismissedDialog> dialogs)
    {
        // Dialogs dismissed during the failed run get a note so they can be passed on with the report.
        var relayed = UploadFailureCopy.RelayableDialogs(dialogs).ToList();
        // The note shows only when at least one dismissed dialog is relayable. With none, the note
        // is collapsed and keeps its old text.
        FailDialogNote.Visibility = relayed.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        if (relayed.Count == 0)
        {
            return;
        }

        // If any relayed dialog's text was cut short, the truncation sentence is appended after
        // the base note with one space.
        FailDialogNote.Text = relayed.Any(dialog => dialog.TextTruncated)
            ? _strings["Upload_DialogRelayNote"] + " " + _strings["Upload_DialogRelayTruncated"]
            : _strings["Upload_DialogRelayNote"];
    }

    private void RenderBlockingEntries(List<BridgeNdmfReportEntry> blocking)
    {
        // The list is cleared first because the Failed step can be shown again after a retry, and
        // old entries must not pile up.
        FailNdmfList.Children.Clear();
        FailNdmfList.Visibility = blocking.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Only the first `BlockingEntryCap` entries get rows. If there are three more than the
        // cap, one extra line reports "3" in the "more" template.
        foreach (var entry in blocking.Take(BlockingEntryCap))
        {
            FailNdmfList.Children.Add(new TextBlock { Text = BlockingEntryText(entry), TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
        }
        if (blocking.Count > BlockingEntryCap)
        {
            FailNdmfList.Children.Add(new TextBlock
            {
                Text = _strings.Format("Upload_NdmfBlockedMoreFormat", Count(blocking.Count - BlockingEntryCap)),
                TextWrapping = TextWrapping.Wrap,
            });
        }
    }

    private string BlockingEntryText(BridgeNdmfReportEntry entry)
    {
        // The step label falls back from plugin name to key to a localized unknown label. An empty
        // string counts as missing at each stage.
        var step = entry.Plugin is { Length: > 0 } pluginName
            ? pluginName
            : entry.Key is { Length: > 0 } key
                ? key
                : _strings["Upload_NdmfUnknownStep"];

        if (entry.Objects.Count == 0)
        {
            return _strings.Format("Upload_NdmfBlockedFormat", step);
        }

        // Object names are joined with ", " up to `BlockingObjectCap`. With two names past the
        // cap, the joined list is wrapped in the "more" template with a count of 2.
        var objects = string.Join(", ", entry.Objects.Take(BlockingObjectCap));
        if (entry.Objects.Count > BlockingObjectCap)
        {
            objects = _strings.Format("Upload_NdmfObjectsMoreFormat", objects, Count(entry.Objects.Count - BlockingObjectCap));
        }

        return _strings.Format("Upload_NdmfBlockedAtFormat", step, objects);
    }

    private void HoldFaultedPiece(AvatarUploadException e)
    {
        // PieceDecimationGone: nothing under that name survived into the submitted build, so a stored bias for
        // it could never land. Hold the piece on this project so the next handoff bakes it at 1:1 itself.
        if (e.Error != AvatarUploadError.PieceDecimationGone ||
            e.FaultedPiece is not { Length: > 0 } path ||
            !UploadSettingEdits.ApplyDecimationHold(_project.DecimationBiases, path, true))
        {
            return;
        }
        // Reached only when the error is `PieceDecimationGone`, a faulted path is present and
        // `ApplyDecimationHold` returned true for the in-memory biases. Only then is the hold
        // saved for this project.
        _settings.SetDecimationHold(_project.Id, path, true);
    }

    // ---- navigation ----

    private void OnPrimaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open on every primary click, so only the wizard's own steps
        // move it on or close it.
        args.Cancel = true;
        switch (_step)
        {
            case Step.Details:
                // A name of only whitespace counts as missing.
                if (NameBox.Text.Trim().Length == 0)
                {
                    DetailsError.Text = _strings["Upload_NameMissing"];
                    DetailsError.Visibility = Visibility.Visible;
                    return;
                }
                DetailsError.Visibility = Visibility.Collapsed;
                // Attestation goes on only while the thumbnail is still there.
                if (ThumbnailStillThere())
                {
                    ShowAttest();
                }
                break;
            case Step.Attest:
                // The attest step runs asynchronously. The journal observes the task, and the
                // callback it receives sets `_uploading` back to false so the dialog can be closed
                // again.
                UploadFailureJournal.Observe(AgreeAsync(), "upload attest step", "attest", Journal, () => _uploading = false);
                break;
            case Step.Failed:
                // The flag was set by `ShowFailure` from the failure mapping.
                if (_tryAgainRunsUpload)
                {
                    StartUpload();
                }
                else
                {
                    ShowDetails();
                }
                break;
        }
    }

    private void OnSecondaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        args.Cancel = true; // the dialog stays open; the wizard body drives the next step
        // Any low-disk warning from the attest step is dismissed before leaving it.
        AttestLowDiskBar.Dismiss();
        // Backing out of whatever the secondary was doing: an OAuth side-browser open still running must not
        // surface a finished sign-in behind the step this click returned to.
        _attest.Supersede();
        // Stops the login poll so it cannot move the wizard forward after the user has backed out.
        StopLoginPoll();
        // Only Attest and Login have a step to go back to. On any other step the click just clears
        // the bar and stops the poll.
        switch (_step)
        {
            case Step.Attest:
                ShowDetails();
                break;
            case Step.Login:
                ShowAttest();
                break;
        }
    }

    // While the upload runs, Close keeps the dialog open and asks the upload to cancel; a second click
    // does nothing more.
    private async void OnCloseClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // During an upload, Close turns into a cancel request and the dialog stays up.
        if (_uploading)
        {
            args.Cancel = true;
            if (!_cancelRequested)
            {
                // The flag is set before the await, so a click that arrives while `CancelAsync`
                // runs does not send a second cancel.
                _cancelRequested = true;
                ProgressDetail.Text = _strings["Upload_Cancelling"];
                await _upload.CancelAsync();
            }
            return;
        }
        // With no upload running the default close goes ahead, and the poll is stopped first.
        StopLoginPoll();
    }

    private void OnDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // Blocks every close path during an upload, including gestures that skip `OnCloseClick`.
        if (_uploading)
        {
            args.Cancel = true;
            return;
        }
        // The owner is gone: detach the relay even if OnCloseClick did not run on this path (a back gesture
        // reaching closing without it).
        _lifetime.Close();
        StopLoginPoll();
        // Closing with the platform bundle still tucked aside (a back gesture or an escape that skipped OnCloseClick)
        // must not strand the native rig: restore the exact post-build snapshot, best effort, exactly once.
        RestoreEditorTucked();
    }

    private void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        // The closed event is this wizard's terminal point as well as closing's: a close that did
        // not pass through closing (the window shutting with the dialog up) still withdraws the
        // relay, and Close is idempotent against the closing path having run first.
        _lifetime.Close();
    }

    // ---- details ----

    private void OnNameChanged(object sender, TextChangedEventArgs e) => RefreshPrimaryReason();

    private void OnOptimizeToggled(object sender, RoutedEventArgs e)
    {
        // `IsChecked` is a nullable bool, so an indeterminate (null) state counts as on.
        var on = OptimizeCheck.IsChecked != false;
        // A repeat event for a value already stored returns here, so nothing is refreshed or saved
        // twice.
        if (_project.OptimizeOnUpload == on)
        {
            return;
        }
        _project.OptimizeOnUpload = on;
        // The optimize switch gates the wording, every dependent option, the reach warning and the
        // rank note. All of them are refreshed before the value is saved.
        ApplyLimitWording();
        RefreshOptimizationReasons();
        RefreshDecimationReach();
        UpdateRankLeverNote();
        _settings.SetOptimizeOnUpload(_project.Id, on);
    }

    private void OnPhysBoneTrimToggled(object sender, RoutedEventArgs e)
    {
        var on = PhysBoneTrimCheck.IsChecked != false;
        if (_project.PhysBoneTrimOnUpload == on)
        {
            return;
        }
        // `PhysBoneWeightExpander`'s hold depends on this switch, so the reasons are refreshed.
        _project.PhysBoneTrimOnUpload = on;
        RefreshOptimizationReasons();
        _settings.SetPhysBoneTrimOnUpload(_project.Id, on);
    }

    private void OnSkinnedMeshMergeToggled(object sender, RoutedEventArgs e)
    {
        var on = SkinnedMeshMergeCheck.IsChecked != false;
        if (_project.SkinnedMeshMergeOnUpload == on)
        {
            return;
        }
        // No other control depends on this switch, so it is only stored and saved.
        _project.SkinnedMeshMergeOnUpload = on;
        _settings.SetSkinnedMeshMergeOnUpload(_project.Id, on);
    }

    private void OnLegacyDpsLightsToggled(object sender, RoutedEventArgs e)
    {
        var on = LegacyDpsLightsCheck.IsChecked != false;
        if (_project.LegacyDpsLightsOnUpload == on)
        {
            return;
        }
        _project.LegacyDpsLightsOnUpload = on;
        _settings.SetLegacyDpsLightsOnUpload(_project.Id, on);
    }

    private void OnAudioVariantTrimToggled(object sender, RoutedEventArgs e)
    {
        var on = AudioVariantTrimCheck.IsChecked != false;
        if (_project.AudioVariantTrimOnUpload == on)
        {
            return;
        }
        _project.AudioVariantTrimOnUpload = on;
        _settings.SetAudioVariantTrimOnUpload(_project.Id, on);
    }

    private void OnSocketBudgetToggled(object sender, RoutedEventArgs e)
    {
        var on = SocketBudgetCheck.IsChecked != false;
        if (_project.SocketBudgetOnUpload == on)
        {
            return;
        }
        _project.SocketBudgetOnUpload = on;
        _settings.SetSocketBudgetOnUpload(_project.Id, on);
        // `SocketWeightExpander`'s hold depends on this switch, so the reasons are refreshed after
        // saving.
        RefreshOptimizationReasons();
    }

    private void OnOffAtRestToggled(object sender, RoutedEventArgs e)
    {
        var on = OffAtRestCheck.IsChecked != false;
        if (_project.OffAtRestOnUpload == on)
        {
            return;
        }
        _project.OffAtRestOnUpload = on;
        _settings.SetOffAtRestOnUpload(_project.Id, on);
        // Off-at-rest affects the note about decimation being skipped, so that note is redrawn.
        UpdateRankDecimationSkipNote();
    }

    private void OnDormantPhysBonesToggled(object sender, RoutedEventArgs e)
    {
        var on = DormantPhysBonesCheck.IsChecked != false;
        if (_project.DormantPhysBonesOnUpload == on)
        {
            return;
        }
        _project.DormantPhysBonesOnUpload = on;
        _settings.SetDormantPhysBonesOnUpload(_project.Id, on);
    }

    private void OnCompressTexturesToggled(object sender, RoutedEventArgs e)
    {
        var on = CompressTexturesCheck.IsChecked != false;
        if (_project.CompressTexturesOnUpload == on)
        {
            return;
        }
        // `TextureAdvancedExpander`'s hold depends on this switch.
        _project.CompressTexturesOnUpload = on;
        RefreshOptimizationReasons();
        _settings.SetCompressTexturesOnUpload(_project.Id, on);
    }

    private void OnDecimationChanged(object sender, SelectionChangedEventArgs e)
    {
        var index = DecimationBox.SelectedIndex;
        // Index 0 means no target, stored as 0. Index i maps to `Targets[i - 1]`, so index 2 gives
        // `Targets[1]`. An index outside the range, such as -1 with nothing selected, also gives
        // 0.
        var target = index >= 1 && index <= DecimationPresets.Targets.Length ? DecimationPresets.Targets[index - 1] : 0;
        // Compares effective targets rather than raw ones, so two raw values that resolve to the
        // same effective budget cause no refresh or save.
        if (DecimationPresets.EffectiveTarget(_project.DecimationTargetTriangles) ==
            DecimationPresets.EffectiveTarget(target))
        {
            return;
        }
        _project.DecimationTargetTriangles = target;
        RefreshOptimizationReasons();
        RefreshDecimationReach();
        UpdateRankDecimationSkipNote();
        _settings.SetDecimationTarget(_project.Id, target);
    }

    private string Say(ReasonKey? reason) => ReasonText.Of(reason, _strings);

    /// <summary>
    /// Holds every setting that depends on the optimization switch while it is off, and each
    /// group of sliders while its own switch is off too, saying why on each.
    /// </summary>
    private void RefreshOptimizationReasons()
    {
        // The master switch decides one shared reason for all the plain options below.
        var optimizeOn = _project.OptimizeOnUpload;
        var held = UploadWizardWhyNot.Optimization(optimizeOn);
        // Each of these controls is held by the optimize switch alone, with the same reason.
        foreach (var option in new Control[]
        {
            DecimationBox, PhysBoneTrimCheck, DormantPhysBonesCheck, SkinnedMeshMergeCheck, LegacyDpsLightsCheck,
            AudioVariantTrimCheck, SocketBudgetCheck, OffAtRestCheck, CompressTexturesCheck,
        })
        {
            Hold(option, held);
        }

        // Each expander's reason combines the master switch with its own switch. The decimation
        // sliders count as switched on when a preset past index 0 is picked.
        Hold(PhysBoneWeightExpander, UploadWizardWhyNot.PhysBoneTrimSteer(optimizeOn, _project.PhysBoneTrimOnUpload));
        Hold(DecimationAdvancedExpander, UploadWizardWhyNot.DecimationSliders(optimizeOn, DecimationBox.SelectedIndex > 0));
        Hold(TextureAdvancedExpander, UploadWizardWhyNot.TextureSliders(optimizeOn, _project.CompressTexturesOnUpload));
        Hold(SocketWeightExpander, UploadWizardWhyNot.SocketSliders(optimizeOn, _project.SocketBudgetOnUpload));
    }

    private void Hold(Control control, ReasonKey? reason)
    {
        // A control is enabled exactly when there is no reason, and the reason text (empty or not)
        // is attached through `DisabledReason`.
        control.IsEnabled = reason is null;
        DisabledReason.SetText(control, Say(reason));
    }

    // ---- decimation advanced: per-renderer quality bias ----

    private async Task<BridgeDecimationInventory?> LoadDecimationInventoryAsync()
    {
        // After the first successful load the inventory is reused, and the bridge is not asked
        // again.
        if (_decimationInventory is { } loaded)
        {
            return loaded;
        }
        var name = _project.BaseInstanceName;
        // Without a base instance name nothing is fetched or cached, so a later call can still
        // try.
        if (name is not { Length: > 0 })
        {
            return null;
        }
        // The fetch uses the wizard's lifetime token, and the result is cached even when it is
        // null.
        _decimationInventory = await _bridge.ListDecimationRenderersAsync(name, _lifetime.Token);
        return _decimationInventory;
    }

    // Warns beside the decimation pick when the chosen budget cannot be reached. Without an inventory
    // yet, the check runs once it has loaded.
    private void RefreshDecimationReach()
    {
        // With no effective budget, or with optimization off, there is nothing to warn about and
        // the bar is closed.
        if (TELNELIN.Core.Upload.DecimationPresets.EffectiveTarget(_project.DecimationTargetTriangles) is not { } budget ||
            !_project.OptimizeOnUpload)
        {
            DecimationReachBar.IsOpen = false;
            return;
        }
        if (_decimationInventory is not null)
        {
            ShowDecimationReach(_decimationInventory, budget);
            return;
        }
        // The load runs in the background, so the toggle handler that called this is not held up.
        ShowReachWhenLoadedAsync(budget).FireAndForget("decimation reach check");
    }

    private async Task ShowReachWhenLoadedAsync(int budget)
    {
        BridgeDecimationInventory? inventory;
        try
        {
            inventory = await LoadDecimationInventoryAsync();
        }
        catch (Exception e) when (e is BridgeException or IOException or TimeoutException or OperationCanceledException)
        {
            // A failed load quietly leaves the bar as it is.
            return;
        }
        if (inventory is null)
        {
            return;
        }
        // Both preconditions may have changed while the inventory loaded.
        if (TELNELIN.Core.Upload.DecimationPresets.EffectiveTarget(_project.DecimationTargetTriangles) == budget &&
            _project.OptimizeOnUpload)
        {
            // Shown only if the budget and the optimize switch still match what they were when the
            // load started, so a stale result is dropped.
            ShowDecimationReach(inventory, budget);
        }
    }

    private void ShowDecimationReach(BridgeDecimationInventory inventory, int budget)
    {
        // The bar opens only when there is an unreducible triangle floor and `IsUnreachable` says
        // the budget is under it. Otherwise it closes.
        if (TELNELIN.Core.Upload.DecimationBudget.UnreducibleTriangles(inventory) is not { } floor ||
            !TELNELIN.Core.Upload.DecimationBudget.IsUnreachable(floor, budget))
        {
            DecimationReachBar.IsOpen = false;
            return;
        }
        // Budget and floor are both shown with group separators in the current culture.
        DecimationReachBar.Message = _strings.Format(
            "Upload_DecimationUnreachableFormat",
            budget.ToString("N0", System.Globalization.CultureInfo.CurrentCulture),
            floor.ToString("N0", System.Globalization.CultureInfo.CurrentCulture));
        DecimationReachBar.IsOpen = true;
    }

    private async void OnDecimationAdvancedExpanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        // The flag is set before any await, so expanding again while a load runs does not start a
        // second one.
        if (_decimationRenderersLoaded)
        {
            return;
        }
        _decimationRenderersLoaded = true;
        DecimationAdvancedStatus.Text = _strings["Upload_DecimationAdvancedLoading"];
        DecimationAdvancedStatus.Visibility = Visibility.Visible;
        var name = _project.BaseInstanceName;
        if (name is not { Length: > 0 })
        {
            // The flag is cleared on this path, so a later expand can retry once a base instance
            // name exists.
            _decimationRenderersLoaded = false;
            DecimationAdvancedStatus.Text = _strings["Upload_DecimationAdvancedUnavailable"];
            return;
        }
        try
        {
            // A null inventory is treated as no renderers, which leads to the empty message.
            var renderers = (await LoadDecimationInventoryAsync())?.Renderers ??
                Array.Empty<BridgeDecimationRendererInfo>();
            BuildDecimationSliderRows(renderers);
            DecimationAdvancedStatus.Text = _strings["Upload_DecimationAdvancedEmpty"];
            // The status text is set to the empty message, but it stays visible only when there
            // are no renderers.
            DecimationAdvancedStatus.Visibility = renderers.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception e) when (e is BridgeException or IOException or TimeoutException or OperationCanceledException)
        {
            // On failure the flag is cleared, so the next expand tries again and the unavailable
            // message is shown until then.
            _decimationRenderersLoaded = false; // a later expand may retry the inventory
            DecimationAdvancedStatus.Text = _strings["Upload_DecimationAdvancedUnavailable"];
            DecimationAdvancedStatus.Visibility = Visibility.Visible;
        }
    }

    private void BuildDecimationSliderRows(IReadOnlyList<BridgeDecimationRendererInfo> renderers)
    {
        // One row per renderer, largest first: name and caption on the left, bias slider and readout on the right.
        DecimationSliderList.Children.Clear();
        // Every caption row uses the same caption style, looked up once from this dialog's
        // resources.
        var captionStyle = (Style)Resources["StudioCaptionText"];
        // One column width for every readout, so the labels line up.
        var labelWidth = WidestBiasLabelWidth();
        // Rows are ordered by triangle count, highest first.
        foreach (var renderer in renderers.OrderByDescending(r => r.Triangles))
        {
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var info = new StackPanel();
            info.Children.Add(new TextBlock { Text = renderer.Name, TextTrimming = TextTrimming.CharacterEllipsis });
            info.Children.Add(new TextBlock
            {
                Text = BuildDecimationCaption(renderer),
                TextWrapping = TextWrapping.Wrap,
                Style = captionStyle,
            });
            row.Children.Add(info);

            // The stored bias for this renderer is looked up by path in the project's bias list.
            var bias = UploadSettingEdits.FindDecimationBias(_project.DecimationBiases, renderer.Path);
            // A held piece sits on the last stop; otherwise the stop follows its stored quality bias.
            var stop = bias?.Hold == true ? HoldDetent : BiasIndexOf(bias?.QualityBias ?? DecimationPresets.NeutralBias);
            // The readout sits beside the slider, in the same panel.
            var valueLabel = new TextBlock
            {
                Text = BiasLabel(stop),
                VerticalAlignment = VerticalAlignment.Center,
                Width = labelWidth,
            };
            // Integer stops 0 through 5 that snap to whole steps. The starting value is the stop
            // worked out from the stored bias or hold.
            var slider = new Slider
            {
                Minimum = 0,
                Maximum = 5,
                StepFrequency = 1,
                SnapsTo = SliderSnapsTo.StepValues,
                Width = 180,
                Value = stop,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Attaches the reason text `DecimationPiece` gives for this renderer's `Tiny` flag.
            DisabledReason.SetText(slider, Say(UploadWizardWhyNot.DecimationPiece(renderer.Tiny)));
            // The value is rounded to a whole stop. The lambda captures this row's path and label,
            // so each slider updates only its own readout and bias.
            slider.ValueChanged += (_, changed) => OnDecimationBiasChanged(
                renderer.Path, (int)Math.Round(changed.NewValue), valueLabel);
            var benchRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
            benchRow.Children.Add(slider);
            benchRow.Children.Add(valueLabel);
            // Column 1 is sized to its content, while the star column 0 takes the remaining width
            // for the name and caption.
            Grid.SetColumn(benchRow, 1);
            row.Children.Add(benchRow);
            DecimationSliderList.Children.Add(row);
        }
    }
}
