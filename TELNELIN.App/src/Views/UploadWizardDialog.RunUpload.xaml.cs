/*
 * Runs one upload pass for the wizard dialog and turns its outcome into the cancelled, done or
 * failure view. The form fields become upload options, and the pass calls either a details-only
 * update or a full upload on the upload service. Each progress report is mapped to a stage
 * headline, and ProgressDetailText supplies an optional detail line. The _uploading and
 * _cancelRequested flags are reset at the start and cleared on every exit path, so other dialog
 * code can see whether a pass is running or being cancelled.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;
using TELNELIN.Detection;
using TELNELIN.Licensing;
using TELNELIN.Core.Upload;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using TELNELIN.App.Controls;
using System.Runtime.InteropServices;

namespace TELNELIN.App.Views
{
    /// <summary>The low-friction upload wizard: validation → progress (on the unified title bar) → done-and-verified.</summary>
    public sealed partial class UploadWizardDialog : ContentDialog
    {
        /// <summary>
        /// Fires a license refresh without awaiting it, then runs the pass; all failures are caught
        /// and shown, and a cancelled result closes the dialog.
        /// </summary>
        private async System.Threading.Tasks.Task RunUploadAsync()
        {
            // Best-effort license refresh before the build; the upload does not wait for it.
            _ = App.Services.GetRequiredService<ILicenseService>().RefreshAsync();
            // Minimizes the editor again if an earlier step revealed it, before the progress view
            // takes over.
            RestoreEditorTucked();
            ShowProgress();
            _uploading = true;
            _cancelRequested = false;
            // Reads the user's choice before _detailsOnlyRun is reset; the run's own result
            // decides the final value of _detailsOnlyRun later.
            bool detailsOnly = _planGate.AgreedDetailsOnly;
            _detailsOnlyRun = false;
            // The choice is journaled only when the gate actually offered the details-only option,
            // recording rebuild=false for details-only and true otherwise.
            if (_planGate.Shown is { DetailsOnly: true })
            {
                Journal.Record(JournalEventKind.Interaction, "UploadDetailsChoice", new Dictionary<string, string> { ["rebuild"] = detailsOnly ? "false" : "true" });
            }
            var names = Core.Upload.UploadNamePrefill.Send(_project, NameBox.Text);
            // Visibility index 1 maps to "public" and any other selection to "private".
            var options = new AvatarUploadOptions(names.Name, DescriptionBox.Text, VisibilityBox.SelectedIndex == 1 ? "public" : "private", _thumbnailPath, true, names.NewRecordName);
            // Progress<T> invokes this handler on the synchronization context captured here, so
            // when it is built on the UI thread the handler can set control text.
            var report = new Progress<AvatarUploadProgress>(p =>
            {
                if (_lifetime.IsClosed) return;   // pipeline resumed after the dialog faulted/closed — see DialogLifetime
                // Any stage not listed, including new ones, shows the generic preparing headline.
                ProgressHeadline.Text = p.Stage switch
                {
                    AvatarUploadStage.InstallingPackages => _strings["Upload_StageInstallingPackages"],
                    AvatarUploadStage.StartingEditor => _strings["Upload_StageStartingEditor"],
                    AvatarUploadStage.LockingMaterials => _strings["Upload_StageLocking"],
                    AvatarUploadStage.Building => _strings["Upload_StageBuilding"],
                    AvatarUploadStage.Uploading => _strings["Upload_StageUploading"],
                    AvatarUploadStage.StoppingTest => _strings["Preview_StatusTestStopping"],
                    AvatarUploadStage.UpdatingDetails => _strings["Upload_StageDetails"],
                    _ => _strings["Upload_StagePreparing"],
                };
                // A null detail keeps the current line, and after a cancel request the detail
                // stops changing; for example, an Uploading phase at 42.6 percent shows the line
                // for 43.
                if (ProgressDetailText(p.Progress) is { } detailText && !_cancelRequested) ProgressDetail.Text = detailText;
            });
            try
            {
                var result = detailsOnly
                    ? await _upload.UpdateMetadataAsync(_project.Id, options, report)
                    : await _upload.UploadAsync(_project.Id, options, report);
                // Cleared before any branch so the cancel, done and failure paths all see the pass
                // as finished.
                _uploading = false;
                _detailsOnlyRun = result.DetailsOnly;
                // A cancelled run just hides the dialog, skipping both the done view and failure
                // reporting.
                if (result.Outcome == AvatarUploadOutcome.Cancelled)
                {
                    Hide();   // user-initiated abort — no failure card, no marker
                    return;
                }
                ShowDone(result.BlueprintId, result.Perf, result.Optimizations, result.Decimation, result.PhysBoneTrim, result.SkinnedMeshMerge,
                    result.LegacyDpsLights, result.AudioVariantTrim, result.SocketBudget, result.OffAtRest, result.TargetRank, result.NewAvatar, result.ParticleBudget);
            }
            catch (Exception e)
            {
                _uploading = false;
                // Only upload-specific exceptions carry a faulted piece to hold; other exceptions
                // go straight to journaling and the failure card.
                if (e is AvatarUploadException ae) HoldFaultedPiece(ae);
                UploadFailureJournal.Shown(Journal, "upload", e);
                ShowFailure(e);
            }
        }

        /// <summary>
        /// Resolved from the service container on every access rather than cached.
        /// </summary>
        private static ISessionJournal Journal => App.Services.GetRequiredService<ISessionJournal>();

        private void RestoreEditorTucked()
        {
            // Acts only when the editor was revealed and a project path exists; the flag is
            // cleared first, so repeated calls minimize the editor at most once.
            if (!_revealedEditor || _project.UnityProjectPath == null) return;
            _revealedEditor = false;
            _editorHost.MinimizeEditor(_project.UnityProjectPath);
        }

        // The on-surface line for a bridge build phase; null keeps whatever line is showing.
        private string? ProgressDetailText(BridgeBuildProgress? p) => p?.Phase switch
        {
            BridgeBuildPhase.Status => !string.IsNullOrEmpty(p.Subject) ? p.Subject : null,
            BridgeBuildPhase.Optimizing => !string.IsNullOrEmpty(p.Diagnostic) ? _strings.Format("Upload_PhaseOptimizingFormat", p.Diagnostic) : _strings["Upload_PhaseOptimizing"],
            BridgeBuildPhase.FinalPass => !string.IsNullOrEmpty(p.Diagnostic) ? _strings.Format("Upload_PhaseBuildingFormat", p.Diagnostic) : null,
            BridgeBuildPhase.Uploading => p.Percent is { } n ? _strings.Format("Upload_PhaseUploadingPercent", (int)Math.Round(n)) : null,
            BridgeBuildPhase.UpdatingImage => p.Percent is { } pc ? _strings.Format("Upload_PhaseUpdatingImagePercent", (int)Math.Round(pc)) : _strings["Upload_PhaseUpdatingImage"],
            BridgeBuildPhase.DialogBlocked => !string.IsNullOrEmpty(p.Diagnostic) ? _strings.Format("Upload_PhaseDialogBlockedFormat", p.Diagnostic) : _strings["Upload_PhaseDialogBlocked"],
            BridgeBuildPhase.SavingScene => _strings["Upload_PhaseSavingScene"],
            BridgeBuildPhase.Applying => _strings["Upload_PhaseApplyingFixes"],
            BridgeBuildPhase.ReservingIdentity => _strings["Upload_PhaseReservingId"],
            BridgeBuildPhase.RecordConsent => _strings["Upload_PhaseRecordingConsent"],
            BridgeBuildPhase.Capturing => _strings["Upload_PhaseCapturing"],
            BridgeBuildPhase.CloudReads => _strings["Upload_PhaseFetchingRecord"],
            BridgeBuildPhase.WritingInformation => _strings["Upload_PhaseUpdatingInfo"],
            _ => null,
        };
    }
}
