/*
 * Builds and handles the weight rows of the upload wizard: one slider row per PhysBone chain, and
 * one per socket or plug, read from the bridge the first time that pane expands. Each slider moves
 * over the indexes of WeightDetents; a change relabels its row, stores the detent weight in the
 * project's list and then in _settings. The rest of the file runs the later steps. It captures and
 * shows a thumbnail and loads the agreement, starting the editor first when needed. It advances
 * from the agreement to login or upload, and polls the login status until signed in. Each step
 * refreshes the primary button's reason as its state changes.
 */
using System.Globalization;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Upload;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    private void BuildPhysBoneWeightRows(IReadOnlyList<BridgeBoneChain> chains)
    {
        // Rows are rebuilt from scratch on each call, longest chains (most joints) first.
        PhysBoneWeightList.Children.Clear();
        var chainStyle = (Style)Resources["StudioCaptionText"];
        foreach (var chain in chains.OrderByDescending(c => c.Joints))
        {
            // The hand-tuned flag is read once here and captured by the row's label and slider
            // handler, so a later preset change needs a rebuild to show.
            bool handTuned = FindSelection(chain.Path)?.PresetId == "custom";
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var labels = new StackPanel();
            labels.Children.Add(new TextBlock { Text = chain.Name, TextTrimming = TextTrimming.CharacterEllipsis });
            labels.Children.Add(new TextBlock
            {
                Text = BuildPhysBoneWeightCaption(chain, handTuned),
                TextWrapping = TextWrapping.Wrap,
                Style = chainStyle,
            });
            row.Children.Add(labels);

            // A saved weight for this chain path wins; otherwise the default depends on whether
            // the chain is hand-tuned.
            double weight = UploadSettingEdits.FindPhysBoneWeight(_project.PhysBoneWeights, chain.Path)?.Weight ?? (handTuned
                ? PhysBoneWeightPresets.HandTunedWeight
                : PhysBoneWeightPresets.NeutralWeight);
            // The slider works in detent indexes, so the weight is snapped to the nearest detent
            // before display.
            int index = WeightIndexOf(weight);
            var valueLabel = new TextBlock
            {
                Text = WeightLabel(index, handTuned),
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = 92,
            };
            var slider = new Slider
            {
                Minimum = 0,
                Maximum = WeightDetents.Length - 1,
                StepFrequency = 1,
                SnapsTo = SliderSnapsTo.StepValues,
                Width = 180,
                Value = index,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Each iteration's foreach variables are fresh, so every handler keeps its own chain
            // path, flag and value label. The rounded value is passed as an index.
            slider.ValueChanged += (_, changed) =>
                OnPhysBoneWeightChanged(chain.Path, handTuned, (int)Math.Round(changed.NewValue), valueLabel);

            var weightCell = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
            weightCell.Children.Add(slider);
            weightCell.Children.Add(valueLabel);
            Grid.SetColumn(weightCell, 1);
            row.Children.Add(weightCell);

            PhysBoneWeightList.Children.Add(row);
        }
    }

    private string BuildPhysBoneWeightCaption(BridgeBoneChain chain, bool handTuned)
    {
        // Caption reads as the chain's category, its joint count in the current culture (for
        // example 1,234), then the hand-tuned badge if it applies, joined with commas.
        var parts = new List<string>
        {
            _strings["Customize_Category" + ChainClassifier.Classify(chain.Path, chain.Name)],
            _strings.Format("Upload_PhysBoneWeightJointsFormat", chain.Joints.ToString("N0", CultureInfo.CurrentCulture)),
        };
        if (handTuned) parts.Add(_strings["Upload_PhysBoneWeightBadgeHandTuned"]);
        return string.Join(", ", parts);
    }

    private string WeightLabel(int index, bool handTuned)
    {
        // Out-of-range indexes are clamped first. Indexes 0, 1, 3 and 4 have fixed labels. Index 2
        // and any other clamped index fall to the default, which reads Neutral for hand-tuned or
        // owned rows and Auto otherwise.
        var key = Math.Clamp(index, 0, WeightDetents.Length - 1) switch
        {
            0 => "Upload_PhysBoneWeightSacrificeFirst",
            1 => "Upload_PhysBoneWeightSacrificeEarly",
            3 => "Upload_PhysBoneWeightProtect",
            4 => "Upload_PhysBoneWeightProtectMost",
            _ => handTuned ? "Upload_PhysBoneWeightNeutral" : "Upload_PhysBoneWeightAuto",
        };
        return _strings[key];
    }

    /// <summary>
    /// Returns the index of the detent closest to the weight. The strict less-than keeps the
    /// earlier index on a tie, so a weight exactly halfway between detents 1 and 2 maps to 1. A NaN
    /// weight makes every comparison false and yields 0.
    /// </summary>
    private static int WeightIndexOf(double weight)
    {
        int best = 0;
        for (int index = 1; index < WeightDetents.Length; index++)
        {
            if (Math.Abs(WeightDetents[index] - weight) < Math.Abs(WeightDetents[best] - weight))
                best = index;
        }
        return best;
    }

    private PhysBoneSelection? FindSelection(string rootPath)
    {
        foreach (var selection in _project.PhysBoneSelections)
        {
            // Matching is ordinal and case-sensitive, and the first selection with that root path
            // is returned.
            if (string.Equals(selection.RootPath, rootPath, StringComparison.Ordinal))
                return selection;
        }
        return null;
    }

    private void OnPhysBoneWeightChanged(string path, bool handTuned, int index, TextBlock valueLabel)
    {
        // The label is updated before the weight is applied, so it follows the slider even when
        // the apply step reports false.
        valueLabel.Text = WeightLabel(index, handTuned);
        double weight = WeightDetents[Math.Clamp(index, 0, WeightDetents.Length - 1)];
        // Settings are written only when ApplyPhysBoneWeight returns true. Otherwise the persisted
        // settings are left as they were.
        if (!UploadSettingEdits.ApplyPhysBoneWeight(_project.PhysBoneWeights, path, weight, handTuned))
            return;
        _settings.SetPhysBoneWeight(_project.Id, path, weight, handTuned);
    }

    // The rows are read once, the first time the pane is opened.
    private async void OnSocketWeightExpanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        try
        {
            // The flag is set before the first await, so an expand during a load does not start a
            // second read.
            if (_socketRowsLoaded) return;
            _socketRowsLoaded = true;
            SocketWeightStatus.Text = _strings["Upload_SocketWeightLoading"];
            SocketWeightStatus.Visibility = Visibility.Visible;

            string baseName = _project.BaseInstanceName ?? "";
            if (baseName.Length <= 0)
            {
                // Clearing the flag lets the next expand try again. The status stays visible with
                // the unavailable text.
                _socketRowsLoaded = false;
                SocketWeightStatus.Text = _strings["Upload_SocketWeightUnavailable"];
                return;
            }
            // The second argument is passed as false, and the read is cancelled with the dialog's
            // lifetime token.
            var list = await _bridge.ListBonesAsync(baseName, false, _lifetime.Token);
            var rows = new List<SocketWeightRow>();
            foreach (var socket in list.Sockets)
            {
                // Sockets are listed before plugs. A blank name falls back to a display name
                // derived from the path.
                rows.Add(new SocketWeightRow(socket.Path, socket.Name.Length > 0 ? socket.Name : ObjectDisplayName(socket.Path),
                    true, socket.Owned, socket.Passthrough.DepthActions));
            }
            foreach (var plug in list.Plugs)
            {
                // Plugs are never owned and carry no depth actions, so their captions only show
                // the kind.
                rows.Add(new SocketWeightRow(plug.Path, plug.Name.Length > 0 ? plug.Name : ObjectDisplayName(plug.Path),
                    false, false, 0));
            }
            BuildSocketWeightRows(rows);
            // The empty text is set either way but shown only when no rows came back.
            SocketWeightStatus.Text = _strings["Upload_SocketWeightEmpty"];
            SocketWeightStatus.Visibility = rows.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception)
        {
            // Any failure, including cancellation, resets the flag so a later expand retries. The
            // catch-all also keeps exceptions from escaping this async void handler.
            _socketRowsLoaded = false;
            SocketWeightStatus.Text = _strings["Upload_SocketWeightUnavailable"];
            SocketWeightStatus.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Prefers the owning item's root name, formatted with the piece-name string. If that returns
    /// null, the last segment of the path is used.
    /// </summary>
    private string ObjectDisplayName(string path) =>
        OutfitOwnership.ItemRootName(_project, path, _assets, _strings["Common_ItemPieceNameFormat"])
        ?? ScenePathSegments.Leaf(path);

    private void BuildSocketWeightRows(IReadOnlyList<SocketWeightRow> rows)
    {
        SocketWeightList.Children.Clear();
        var rowStyle = (Style)Resources["StudioCaptionText"];
        foreach (var item in rows)
        {
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var caption = new List<string> { _strings[item.IsSocket ? "Upload_SocketWeightKindSocket" : "Upload_SocketWeightKindPlug"] };
            // The depth part is added only for positive counts, so zero stays out of the caption.
            if (item.DepthActions > 0)
                caption.Add(_strings.Format("Upload_SocketWeightDepthFormat", item.DepthActions.ToString("N0", CultureInfo.CurrentCulture)));
            if (item.Owned) caption.Add(_strings["Upload_SocketWeightBadgeOwned"]);

            var labels = new StackPanel();
            labels.Children.Add(new TextBlock { Text = item.Name, TextTrimming = TextTrimming.CharacterEllipsis });
            labels.Children.Add(new TextBlock
            {
                Text = string.Join(", ", caption),
                TextWrapping = TextWrapping.Wrap,
                Style = rowStyle,
            });
            row.Children.Add(labels);

            // A saved weight wins; otherwise an owned object starts at 2.0,
            // everything else at 1.0.
            SocketWeight? saved = UploadSettingEdits.FindSocketWeight(_project.SocketWeights, item.Path);
            double weight = saved?.Weight ?? (item.Owned ? SocketWeightPresets.OwnedWeight : SocketWeightPresets.NeutralWeight);
            int index = WeightIndexOf(weight);
            var valueLabel = new TextBlock
            {
                Text = WeightLabel(index, item.Owned),
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = 92,
            };
            // The slider setup matches the PhysBone rows, so both panes share WeightDetents,
            // WeightIndexOf and WeightLabel.
            var slider = new Slider
            {
                Minimum = 0,
                Maximum = WeightDetents.Length - 1,
                StepFrequency = 1,
                SnapsTo = SliderSnapsTo.StepValues,
                Width = 180,
                Value = index,
                VerticalAlignment = VerticalAlignment.Center,
            };
            slider.ValueChanged += (_, changed) =>
                OnSocketWeightChanged(item.Path, item.Owned, (int)Math.Round(changed.NewValue), valueLabel);

            var weightCell = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
            weightCell.Children.Add(slider);
            weightCell.Children.Add(valueLabel);
            Grid.SetColumn(weightCell, 1);
            row.Children.Add(weightCell);

            SocketWeightList.Children.Add(row);
        }
    }

    private void OnSocketWeightChanged(string path, bool owned, int index, TextBlock valueLabel)
    {
        valueLabel.Text = WeightLabel(index, owned);
        // Same order as the PhysBone handler: clamp the index to the detents, apply to the project
        // list, and persist only when that succeeds.
        double weight = WeightDetents[Math.Clamp(index, 0, WeightDetents.Length - 1)];
        if (!UploadSettingEdits.ApplySocketWeight(_project.SocketWeights, path, weight, owned))
            return;
        _settings.SetSocketWeight(_project.Id, path, weight, owned);
    }

    private async void OnCaptureClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // The capture button's reason is set to the in-progress state for the whole capture.
            // The finally block restores it on every exit path.
            DisabledReason.SetText(CaptureButton, Say(UploadWizardWhyNot.Capture(true)));
            string path = await _upload.CaptureThumbnailAsync(_project.Id, _lifetime.Token);
            // The image is shown before the file check. A missing file then clears the chosen path
            // and shows the capture error.
            await ShowThumbnailAsync(path);
            if (!File.Exists(path))
            {
                _thumbnailPath = null;
                DetailsError.Text = _strings["Upload_CaptureFailed"];
                DetailsError.Visibility = Visibility.Visible;
                return;
            }
            _thumbnailPath = path;
            DetailsError.Visibility = Visibility.Collapsed;
        }
        catch (OperationCanceledException) when (_lifetime.IsClosed)
        {
            // Cancellation after the dialog closed is dropped silently. The finally block still
            // runs.
            return;
        }
        catch (Exception ex) when (ex is BridgeException or IOException or UnauthorizedAccessException)
        {
            DetailsError.Text = _strings["Upload_CaptureFailed"];
            DetailsError.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            // Unexpected exceptions are passed to FireAndForget as a faulted task, then shown to
            // the user the same way as the expected kinds.
            Task.FromException(ex).FireAndForget("upload thumbnail capture");
            DetailsError.Text = _strings["Upload_CaptureFailed"];
            DetailsError.Visibility = Visibility.Visible;
        }
        finally
        {
            DisabledReason.SetText(CaptureButton, Say(UploadWizardWhyNot.Capture(false)));
        }
    }

    private async Task ShowThumbnailAsync(string path)
    {
        var image = await CaptureBitmap.LoadAsync(path);
        if (image is null) return;
        ThumbnailImage.Source = image;
        ThumbnailPlaceholder.Visibility = Visibility.Collapsed;
    }

    private void StartAgreementLoad()
    {
        // A load that is still running is not started a second time.
        if (_agreementLoad is { IsCompleted: false }) return;
        // The task is kept so the completion check above can see it, and its faults go through
        // FireAndForget.
        _agreementLoad = LoadAgreementAsync();
        _agreementLoad.FireAndForget("upload agreement");
    }

    private async Task LoadAgreementAsync()
    {
        // A loaded agreement is never fetched again. Failed or Loading states fall through and
        // retry.
        if (_agreement is UploadWizardWhyNot.Agreement.Loaded) return;
        AttestLoadError.Visibility = Visibility.Collapsed;
        _agreement = UploadWizardWhyNot.Agreement.Loading;
        RefreshPrimaryReason();
        try
        {
            // An editor that is not running yet is started here, once the
            // low-disk check has passed.
            var projectPath = _project.UnityProjectPath;
            // The low-disk check and editor start run only for a known project path whose tracked
            // editor is not alive. Otherwise the agreement is requested directly.
            if (!string.IsNullOrEmpty(projectPath) && !_editorHost.IsTrackedEditorAlive(projectPath))
            {
                if (!await AttestLowDiskBar.ConfirmAsync(projectPath, "uploadAgreement", _lifetime.Token))
                {
                    if (UiLifetime.App.Ended("uploadAgreement")) return;
                    // When the user has left the agreement step, the state goes back to Loading
                    // and no error is shown.
                    if (_step != Step.Attest)
                    {
                        _agreement = UploadWizardWhyNot.Agreement.Loading;
                        return;
                    }
                    _agreement = UploadWizardWhyNot.Agreement.Failed;
                    AttestLoadError.Text = _strings["Upload_AttestLoadLowDisk"];
                    AttestLoadError.Visibility = Visibility.Visible;
                    RefreshPrimaryReason();
                    return;
                }
                _agreement = UploadWizardWhyNot.Agreement.StartingUnity;
                RefreshPrimaryReason();
                // The editor start itself gets no cancellation token. The wait on it goes through
                // the dialog lifetime's UntilClosedAsync.
                await _lifetime.UntilClosedAsync(
                    _upload.EnsureEditorReadyAsync(_project.Id, CancellationToken.None),
                    "upload agreement editor start");
                _agreement = UploadWizardWhyNot.Agreement.Loading;
                RefreshPrimaryReason();
            }
            var agreement = await _upload.GetAgreementAsync(_lifetime.Token);
            AgreementText.Text = agreement.Text;
            _agreement = UploadWizardWhyNot.Agreement.Loaded;
            AttestLoadError.Visibility = Visibility.Collapsed;
        }
        catch (OperationCanceledException) when (_lifetime.IsClosed) { return; }
        catch (Exception ex)
        {
            _agreement = UploadWizardWhyNot.Agreement.Failed;
            // Order matters: a start-failure bridge error must be matched before the general
            // BridgeException case. Upload exceptions get recovery text, and anything else shows
            // its message in the unexpected-error format.
            AttestLoadError.Text = ex is BridgeException b && b.IsStartFailure
                ? EditorNarrationStrings.DescribeBridgeError(_strings, b)
                : ex is AvatarUploadException upload
                ? UploadFailureCopy.RecoveryFor(upload, _strings)
                : ex is BridgeException
                ? _strings["Upload_AttestLoadFailed"]
                : _strings.Format("Error_UnexpectedFormat", ex.Message);
            AttestLoadError.Visibility = Visibility.Visible;
        }
        // Reached after success and after the catch-all, but not after any early return.
        RefreshPrimaryReason();
    }

    private void OnAttestToggled(object sender, RoutedEventArgs e)
    {
        RefreshPrimaryReason();
    }

    private void OnAttestLowDiskAskingChanged(object? sender, EventArgs e)
    {
        RefreshPrimaryReason();
    }

    private async Task AgreeAsync()
    {
        // The user must clear the low-disk check before agreeing. Declining leaves the wizard on
        // this step.
        if (!await AttestLowDiskBar.ConfirmAsync(_project.UnityProjectPath, "uploadAttest", _lifetime.Token))
            return;
        if (UiLifetime.App.Ended("uploadAttest")) return;
        // A null checkbox state counts as unchecked.
        _planGate.Agree(AttestRebuildCheck.IsChecked == true);
        await AdvanceFromAttestAsync();
    }

    /// <summary>
    /// Leaves the agreement step as one advance: the editor is made ready, the SDK panel opened and
    /// the login read. Signed in starts the upload; stored credentials show the login step checking,
    /// none show its instructions; a failure shows the failed step. A superseded advance, or one the
    /// closing dialog cut off, does nothing.
    /// </summary>
    private async Task AdvanceFromAttestAsync()
    {
        AttestOutcome outcome;
        try
        {
            // The reason is refreshed while the run is pending, so the button can show it in
            // progress.
            var running = _attest.RunAsync(EnsureEditorAsync, _bridge.OpenSdkPanelAsync, _bridge.GetLoginStatusAsync);
            RefreshPrimaryReason();
            outcome = await running;
        }
        catch (OperationCanceledException) when (_lifetime.IsClosed)
        {
            return;
        }

        RefreshPrimaryReason();
        switch (outcome.Next)
        {
            case AttestNext.ReadyToUpload:
                StartUpload();
                break;
            case AttestNext.AskPassword:
                ShowLoginChecking();
                break;
            case AttestNext.LoginFailed:
                ShowLogin();
                break;
            // A Failed outcome without a failure value, and any outcome not listed, leave the
            // wizard where it is.
            case AttestNext.Failed when outcome.Failure is { } failure:
                ShowFailure(failure);
                break;
        }
    }

    private async void OnShowUnityClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Bring the tracked editor's window forward when there is one.
            if (_project.UnityProjectPath is not null && _editorHost.TryRevealEditor(_project.UnityProjectPath))
                _revealedEditor = true;
            else
                LoginStatusText.Text = _strings["Upload_ShowUnityFallback"];
            // The SDK panel is opened whether or not the window was revealed. Bridge errors and
            // cancellations are ignored.
            await _bridge.OpenSdkPanelAsync(_lifetime.Token);
        }
        catch (Exception ex) when (ex is BridgeException or OperationCanceledException) { }
        catch (Exception ex) { Task.FromException(ex).FireAndForget("upload show Unity"); }
    }

    private void StartLoginPoll()
    {
        // Any earlier poll is cancelled first, so only one loop runs at a time. The linked source
        // also ends it when the dialog lifetime ends.
        StopLoginPoll();
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _loginPoll = cts;
        // The returned task is not awaited. The loop ends itself by catching its own cancellation.
        PollLoginAsync(cts.Token);
    }

    private void StopLoginPoll()
    {
        _loginPoll?.Cancel();
        _loginPoll = null;
        LoginSpinner.IsActive = false;
    }

    private async Task PollLoginAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var status = await _bridge.GetLoginStatusAsync(cancellationToken);
                    // On sign-in, the poll cancels itself and returns before starting the upload
                    // loop again.
                    if (status.LoggedIn)
                    {
                        LoginStatusText.Text = _strings["Upload_LoginSeen"];
                        StopLoginPoll();
                        StartUpload();
                        return;
                    }
                    if (_loginChecking && !status.HasStoredCredentials)
                        RevealLoginInstructions();
                }
                catch (BridgeException) { }
                // The deadline is compared in milliseconds of Environment.TickCount64, so
                // instructions appear once checking has run too long, even while the bridge keeps
                // failing.
                if (_loginChecking && Environment.TickCount64 >= _loginCheckingDeadline)
                    RevealLoginInstructions();
                // Polls every two seconds. Cancellation during the delay ends the loop through the
                // outer catch.
                await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
            }
        }
        catch (OperationCanceledException) { }
    }

    private void StartUpload()
    {
        if (_lifetime.IsClosed) return;
        // A chosen capture whose file has vanished sends the user back to the
        // details page.
        string? thumbnail = _thumbnailPath;
        // A chosen capture whose file is missing sends the user back to the details step. No
        // chosen capture lets the upload go ahead.
        if (thumbnail is not null && !File.Exists(thumbnail))
        {
            ShowDetails();
            return;
        }
        // The upload task is handed to the failure journal, whose callback clears _uploading.
        UploadFailureJournal.Observe(RunUploadAsync(), "upload", "upload", Journal, () => _uploading = false);
    }
}
