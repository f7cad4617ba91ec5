/*
 * Keeps four color wells in step with the lollipop colors stored for the configurator at the
 * selected plug's path, and sends edits back through the customization service.
 * LoadLollipopSection resets state when that path changes and starts ReadLollipopState, which
 * fetches the state off the UI thread and seeds the wells from recorded colors or, failing that,
 * from applied bridge colors. EditLollipopColor queues the latest well colors, and
 * PumpLollipopPreview sends them to the editor one snapshot at a time as previews.
 * CommitLollipopColorsAsync either withdraws a preview when nothing changed or writes the colors
 * for real. _lollipopCommitted holds the colors last known to be applied; edits are compared
 * against it and rolled back to it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Windows.UI;

namespace TELNELIN.App.ViewModels
{
    /// <summary>
    /// Lollipop の色の節。
    /// </summary>
    public sealed partial class TransformViewModel
    {
        /// <summary>
        /// Configurator path the section currently targets. When it is null the section is hidden
        /// and the match and commit actions return early. Async reads compare their path against it
        /// to drop answers that arrive after the target moved.
        /// </summary>
        private string? _lollipopPath;
        /// <summary>
        /// Last state read from the service for the current path. It is null until that read
        /// completes, so the block policy sees a null bridge in the meantime.
        /// </summary>
        private LollipopState? _lollipopState;

        /// <summary>
        /// Signature of the avatar and path, taken when the last read started.
        /// RefreshLollipopIfChanged rereads only when a fresh signature differs from this one.
        /// </summary>
        private string? _lollipopSignature;

        /// <summary>板ポリに当たっている色。</summary>
        private BridgeLollipopColors? _lollipopCommitted;

        /// <summary>
        /// Progress or outcome text for match and commit. It is cleared on a path change and on
        /// failure.
        /// </summary>
        [ObservableProperty]
        private string _lollipopStatusText = string.Empty;

        /// <summary>
        /// True while a match or commit runs. It blocks new matches, commits and rereads, and it is
        /// the input to TransformWhyNot.Lollipop.
        /// </summary>
        [ObservableProperty]
        private bool _isLollipopBusy;

        /// <summary>
        /// Built once on first access and cached in the backing field. The order Base, Highlight,
        /// Shadow, Tip is relied on by index in SeedLollipopWells and WellColors.
        /// </summary>
        public IReadOnlyList<LollipopColorWellViewModel> LollipopWells => field ??=
        [
            new LollipopColorWellViewModel(LollipopColorKind.Base, _strings["Transform_LollipopBaseLabel"]),
            new LollipopColorWellViewModel(LollipopColorKind.Highlight, _strings["Transform_LollipopHighlightLabel"]),
            new LollipopColorWellViewModel(LollipopColorKind.Shadow, _strings["Transform_LollipopShadowLabel"]),
            new LollipopColorWellViewModel(LollipopColorKind.Tip, _strings["Transform_LollipopTipLabel"])
        ];

        /// <summary>
        /// Visible only when a configurator path is known and the section's plug exists and has not
        /// been removed.
        /// </summary>
        public Visibility LollipopSectionVisibility =>
            _lollipopPath is not null && SectionPlugPath is { } plug && !IsPlugRemoved(plug) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The block policy decides this from the bridge part of the last state read. Before any
        /// read, that bridge part is null.
        /// </summary>
        public Visibility LollipopControlsVisibility =>
            LollipopBlockPolicy.Of(_lollipopState?.Bridge).ControlsVisible ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// A null reason from TransformWhyNot.Lollipop means matching is allowed. LollipopWhyNot
        /// turns the same reason into display text.
        /// </summary>
        public bool CanMatchLollipopSkin => TransformWhyNot.Lollipop(IsLollipopBusy) is null;

        public string LollipopWhyNot => ReasonText.Of(TransformWhyNot.Lollipop(IsLollipopBusy), _strings);

        /// <summary>
        /// For a Poiyomi fallback, the message names the body's material, falling back to its path
        /// and then to empty, together with the shader name.
        /// </summary>
        public string LollipopReasonText =>
            LollipopBlockPolicy.Of(_lollipopState?.Bridge).Reason switch
            {
                LollipopBlockReason.PackageMissing => _strings["Transform_LollipopPackageMissingText"],
                LollipopBlockReason.PoiyomiFallback => _strings.Format(
                    "Transform_LollipopPoiyomiFallbackFormat",
                    _lollipopState?.Bridge?.Body?.MaterialName ?? _lollipopState?.Bridge?.Body?.Path ?? string.Empty,
                    _lollipopState?.Bridge?.Body?.Shader ?? string.Empty),
                LollipopBlockReason.PoiyomiMissing => _strings["Transform_LollipopPoiyomiMissingText"],
                _ => string.Empty
            };

        /// <summary>
        /// Derived from the reason text, so RaiseLollipopChanged raises both together.
        /// </summary>
        public Visibility LollipopReasonVisibility => LollipopReasonText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility LollipopStatusVisibility => string.IsNullOrEmpty(LollipopStatusText) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>置く先の板ポリを今の選択に合わせ、色を板ポリから読む。</summary>
        private void LoadLollipopSection()
        {
            // The target is the configurator path of the plug the section shows. If there is no
            // plug, or no scene entry for it, the target is null.
            string? path = SectionPlugPath is { } plug ? ScenePlugAt(plug)?.ConfiguratorPath : null;
            // Only a real path change discards state and preview flags. Reloading the same
            // selection keeps the wells as they are.
            if (!string.Equals(path, _lollipopPath, StringComparison.Ordinal))
            {
                _lollipopPath = path;
                _lollipopState = null;
                _lollipopCommitted = null;
                _lollipopPreviewRefused = false;
                _lollipopPreviewShown = false;
                LollipopStatusText = string.Empty;
                // The wells show the default colors until the read for the new path answers.
                SeedLollipopWells(null);
            }

            // Raised before the read so the section can hide or show at once. ReadLollipopState
            // raises the same properties again when its answer lands.
            RaiseLollipopChanged();

            if (path is not null)
            {
                ReadLollipopState(path);
            }
        }

        private void RaiseLollipopChanged()
        {
            OnPropertyChanged(nameof(LollipopSectionVisibility));
            OnPropertyChanged(nameof(LollipopControlsVisibility));
            OnPropertyChanged(nameof(LollipopReasonText));
            OnPropertyChanged(nameof(LollipopReasonVisibility));
        }

        /// <summary>
        /// 目印が変わっていたら状態を読み直す。
        /// </summary>
        private void RefreshLollipopIfChanged()
        {
            string? path = _lollipopPath;
            // No reread happens while a match or commit runs, or while a preview is shown or
            // queued. Reseeding at those times would overwrite the colors being edited.
            if (path is null || IsLollipopBusy || _lollipopPreviewShown || _lollipopPreviewPending is not null)
            {
                return;
            }

            // A reread happens only if the avatar/path signature has moved since the last read
            // started.
            if (string.Equals(LollipopRows.Signature(SelectedAvatar, path), _lollipopSignature, StringComparison.Ordinal))
            {
                return;
            }

            ReadLollipopState(path);
        }

        private async void ReadLollipopState(string path)
        {
            AvatarProject? project;
            try
            {
                project = SelectedAvatar;
                if (project is null)
                {
                    return;
                }

                // The signature is stored before the await, so a refresh that comes in during the
                // read sees a match and does not start a second read.
                _lollipopSignature = LollipopRows.Signature(project, path);
                // The service call runs on the thread pool. ConfigureAwait(true) resumes on the UI
                // context, where the wells and bound properties are touched.
                LollipopState state = await Task.Run(() => _customization.GetLollipopStateAsync(project.Id, path)).ConfigureAwait(true);
                // If the section moved to another path while this read was awaited, the answer is
                // stale and is dropped.
                if (!string.Equals(path, _lollipopPath, StringComparison.Ordinal))
                {
                    return;
                }

                _lollipopState = state;
                // Recorded colors win when they hold values. Otherwise the bridge's colors count
                // only if the bridge reports them applied. Otherwise the result is null, which
                // seeds the defaults.
                BridgeLollipopColors? colors = state.Recorded is { HasColors: true } recorded
                    ? new BridgeLollipopColors(recorded.Base, recorded.Highlight, recorded.Shadow, recorded.Tip)
                    : state.Bridge is { Applied: true } bridge ? bridge.Colors : null;
                _lollipopCommitted = colors;
                SeedLollipopWells(colors);
                RaiseLollipopChanged();
            }
            catch (Exception ex) when (ex is CustomizationException or BridgeException)
            {
            }
        }

        private void SeedLollipopWells(BridgeLollipopColors? colors)
        {
            // While this flag is set, EditLollipopColor ignores well changes, so seeding never
            // queues a preview. The finally clears it even if parsing throws.
            _loadingLollipop = true;
            try
            {
                // Null colors seed all four default colors. Otherwise each hex string is parsed
                // into its own well.
                LollipopWells[0].Color = colors is null ? DefaultLollipopBase : CustomizePanelViewModel.ParseHex(colors.Base);
                LollipopWells[1].Color = colors is null ? DefaultLollipopHighlight : CustomizePanelViewModel.ParseHex(colors.Highlight);
                LollipopWells[2].Color = colors is null ? DefaultLollipopShadow : CustomizePanelViewModel.ParseHex(colors.Shadow);
                LollipopWells[3].Color = colors is null ? DefaultLollipopTip : CustomizePanelViewModel.ParseHex(colors.Tip);
            }
            finally
            {
                _loadingLollipop = false;
            }
        }

        /// <summary>
        /// Reads the wells back as hex strings, in the same Base, Highlight, Shadow, Tip order used
        /// for seeding.
        /// </summary>
        private BridgeLollipopColors WellColors() => new(
            CustomizePanelViewModel.ToHex(LollipopWells[0].Color),
            CustomizePanelViewModel.ToHex(LollipopWells[1].Color),
            CustomizePanelViewModel.ToHex(LollipopWells[2].Color),
            CustomizePanelViewModel.ToHex(LollipopWells[3].Color));

        /// <summary>
        /// Hex strings compare case-insensitively, so "#FFAA00" equals "#ffaa00". If either side is
        /// null the result is false, so a commit with no baseline goes on to write.
        /// </summary>
        private static bool SameColors(BridgeLollipopColors? a, BridgeLollipopColors? b) =>
            a is not null && b is not null
            && string.Equals(a.Base, b.Base, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.Highlight, b.Highlight, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.Shadow, b.Shadow, StringComparison.OrdinalIgnoreCase)
            && string.Equals(a.Tip, b.Tip, StringComparison.OrdinalIgnoreCase);

        public async Task MatchLollipopSkinAsync()
        {
            // The call is a no-op without a selected avatar or a target path, or while another
            // lollipop operation runs.
            if (SelectedAvatar is not { } project || _lollipopPath is not { } path || IsLollipopBusy)
            {
                return;
            }

            IsLollipopBusy = true;
            LollipopSetupResult? result;
            try
            {
                LollipopStatusText = LollipopStageText(CustomizationStage.StartingEditor);
                // The Progress is created on the UI thread, so each stage is posted back there.
                // StartingEditor gets its own text and every other stage shows the syncing text.
                var progress = new Progress<CustomizationStage>(stage => LollipopStatusText = LollipopStageText(stage));
                result = await Task.Run(() => _customization.MatchLollipopSkinAsync(project.Id, path, progress)).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is CustomizationException or BridgeException)
            {
                // On failure the error is shown and journaled under op "lollipop". The wells keep
                // their current colors.
                ShowError(ex, "lollipop");
                LollipopStatusText = string.Empty;
                IsLollipopBusy = false;
                return;
            }

            IsLollipopBusy = false;
            LollipopStatusText = _strings["Transform_LollipopMatchedText"];
            // The matched colors replace any preview, so both preview flags reset. Those colors
            // become the committed baseline and reseed the wells.
            _lollipopPreviewRefused = false;
            _lollipopPreviewShown = false;
            _lollipopCommitted = result.Bridge.Colors;
            SeedLollipopWells(result.Bridge.Colors);
            RefreshSelectedFromStore();
            await RefreshBonesAsync(true);
        }

        public void EditLollipopColor(LollipopColorWellViewModel well, Color color)
        {
            ArgumentNullException.ThrowIfNull(well);
            // Ignored while seeding and when the color is unchanged. This stops the echo from a
            // seed, or a pick of the same color, from queuing a preview.
            if (_loadingLollipop || well.Color == color)
            {
                return;
            }

            well.Color = color;

            // The well keeps the new color either way. A preview is queued only when the bridge
            // reports the colors applied and no earlier preview was refused.
            if (_lollipopPreviewRefused || _lollipopState?.Bridge is not { Applied: true })
            {
                return;
            }

            // Only the latest snapshot is kept, so rapid edits overwrite each other and coalesce
            // into one pending preview.
            _lollipopPreviewPending = WellColors();
            PumpLollipopPreview();
        }

        /// <summary>
        /// 編集中の色を 1 本ずつ板ポリへ試し当てする。
        /// </summary>
        private async void PumpLollipopPreview()
        {
            try
            {
                // If a pump is already running, its loop picks up the new pending snapshot, so
                // this second call returns at once.
                if (_lollipopPreviewRunning || SelectedAvatar is not { } project || _lollipopPath is not { } path)
                {
                    return;
                }

                _lollipopPreviewRunning = true;
                try
                {
                    // Pending is cleared before each await, so edits made during a call queue
                    // exactly one more round. For example, three edits during one call lead to one
                    // more preview carrying the last colors.
                    while (_lollipopPreviewPending is { } colors)
                    {
                        _lollipopPreviewPending = null;
                        try
                        {
                            await Task.Run(() => _customization.SetLollipopColorsAsync(project.Id, path, colors, preview: true)).ConfigureAwait(true);
                            // Marks that the editor shows uncommitted colors. This blocks rereads
                            // and makes an unchanged commit withdraw the preview.
                            _lollipopPreviewShown = true;
                        }
                        catch (BridgeException ex) when (ex.Code == BridgeErrorCode.LollipopUnavailable)
                        {
                            // LollipopUnavailable stops previews until a match, a commit or a path
                            // change clears the refused flag. Other handled failures are dropped
                            // and the loop continues.
                            _lollipopPreviewRefused = true;
                            _lollipopPreviewPending = null;
                        }
                        catch (Exception ex) when (ex is CustomizationException or BridgeException)
                        {
                        }
                    }
                }
                finally
                {
                    _lollipopPreviewRunning = false;
                }
            }
            catch (Exception)
            {
                // The outer catch clears the running flag if some other exception escapes, so the
                // exception does not leave the async void method.
                _lollipopPreviewRunning = false;
            }
        }

        public async Task CommitLollipopColorsAsync()
        {
            if (SelectedAvatar is not { } project || _lollipopPath is not { } path || IsLollipopBusy)
            {
                return;
            }

            BridgeLollipopColors colors = WellColors();
            // When the wells equal the committed colors, nothing is written. If a preview was
            // shown, the flag is cleared and a preview call with null colors is sent instead.
            if (SameColors(colors, _lollipopCommitted))
            {
                if (_lollipopPreviewShown)
                {
                    _lollipopPreviewShown = false;
                    try
                    {
                        await Task.Run(() => _customization.SetLollipopColorsAsync(project.Id, path, null, preview: true)).ConfigureAwait(true);
                    }
                    catch (Exception ex) when (ex is CustomizationException or BridgeException)
                    {
                    }
                }
                return;
            }

            IsLollipopBusy = true;
            LollipopSetupResult? result;
            try
            {
                LollipopStatusText = _strings["Transform_LollipopStageColors"];
                // This is a non-preview write of the well colors.
                result = await Task.Run(() => _customization.SetLollipopColorsAsync(project.Id, path, colors)).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is CustomizationException or BridgeException)
            {
                ShowError(ex, "lollipop");
                LollipopStatusText = string.Empty;
                IsLollipopBusy = false;
                // On failure the wells roll back to the committed colors, discarding the edit.
                SeedLollipopWells(_lollipopCommitted);
                return;
            }

            IsLollipopBusy = false;
            _lollipopPreviewShown = false;
            _lollipopPreviewRefused = false;
            LollipopStatusText = _strings["Transform_LollipopColorsSetText"];
            // A null result leaves the baseline unchanged. Otherwise the colors the bridge reports
            // become the baseline and reseed the wells.
            if (result is not null)
            {
                _lollipopCommitted = result.Bridge.Colors;
                SeedLollipopWells(result.Bridge.Colors);
            }

            RefreshSelectedFromStore();
        }

        /// <summary>
        /// Any stage other than StartingEditor is shown with the syncing text.
        /// </summary>
        private string LollipopStageText(CustomizationStage stage) =>
            stage == CustomizationStage.StartingEditor ? _strings["Transform_LollipopStageStartingEditor"] : _strings["Transform_LollipopStageSyncing"];
    }
}
