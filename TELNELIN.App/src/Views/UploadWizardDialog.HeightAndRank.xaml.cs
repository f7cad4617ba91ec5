/*
 * Builds the upload wizard's decimation captions and bias labels, the target-height controls, the
 * scene rank readout, and the texture-quality and PhysBone weight expanders, which load their
 * content from the bridge on first expand. Height is kept in metres but edited through either
 * centimetre or feet-and-inch spin boxes; _heightWriting is raised around programmatic box and
 * radio writes so the change handlers ignore them. Saved edits go both into _project and through
 * _settings. Each bridge read uses _lifetime.Token and sets its own loaded or measured flag before
 * awaiting, which blocks a second concurrent read; a bridge, IO, timeout or cancellation failure
 * clears the flag so the next attempt retries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Sentry;
using Windows.System;
using WinRT.Interop;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    /// <summary>
    /// Starts with the triangle count formatted with N0 in the current culture, e.g. 12345 becomes
    /// "12,345" in en-US, then appends the face, hair and tiny badges in that fixed order, joined
    /// by ", ".
    /// </summary>
    private string BuildDecimationCaption(BridgeDecimationRendererInfo renderer)
    {
        var parts = new List<string>
        {
            _strings.Format("Upload_DecimationTrianglesFormat",
                renderer.Triangles.ToString("N0", CultureInfo.CurrentCulture)),
        };
        if (renderer.ReservedShapes)
        {
            parts.Add(_strings["Upload_DecimationBadgeFace"]);
        }
        if (renderer.Hair)
        {
            parts.Add(_strings["Upload_DecimationBadgeHair"]);
        }
        if (renderer.Tiny)
        {
            parts.Add(_strings["Upload_DecimationBadgeTiny"]);
        }
        return string.Join(", ", parts);
    }

    /// <summary>
    /// The index is clamped to 0..5 first, so -3 reads Lowest and 9 reads Keep; index 2 has no arm
    /// of its own and reads Auto.
    /// </summary>
    private string BiasLabel(int index) => _strings[System.Math.Clamp(index, 0, 5) switch
    {
        0 => "Upload_DecimationBiasLowest",
        1 => "Upload_DecimationBiasLower",
        3 => "Upload_DecimationBiasHigher",
        4 => "Upload_DecimationBiasHighest",
        5 => "Upload_DecimationBiasKeep",
        _ => "Upload_DecimationBiasAuto",
    }];

    /// <summary>
    /// Measures all six bias labels in an unconstrained throwaway TextBlock and returns the largest
    /// desired width rounded up, the width that fits any of them; the probe carries no style, so it
    /// measures with the default text settings.
    /// </summary>
    private double WidestBiasLabelWidth()
    {
        var probe = new TextBlock();
        var width = 0d;
        for (var index = 0; index <= 5; index++)
        {
            probe.Text = BiasLabel(index);
            probe.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            width = System.Math.Max(width, probe.DesiredSize.Width);
        }
        return System.Math.Ceiling(width);
    }

    /// <summary>
    /// Returns the detent nearest to bias; because the test is strictly less-than, a bias exactly
    /// midway between two detents keeps the lower index.
    /// </summary>
    private static int BiasIndexOf(double bias)
    {
        var best = 0;
        for (var index = 1; index < BiasDetents.Length; index++)
        {
            if (System.Math.Abs(BiasDetents[index] - bias) < System.Math.Abs(BiasDetents[best] - bias))
            {
                best = index;
            }
        }
        return best;
    }

    /// <summary>
    /// The value label is updated before anything is saved, so it follows the slider even when
    /// nothing changes.
    /// </summary>
    private void OnDecimationBiasChanged(string path, int index, TextBlock valueLabel)
    {
        valueLabel.Text = BiasLabel(index);
        // Any index at or above HoldDetent means hold: the stored bias becomes NeutralBias and the
        // hold flag is set; otherwise the detent's bias is stored and hold is cleared.
        var hold = index >= HoldDetent;
        var bias = hold ? DecimationPresets.NeutralBias : BiasDetents[System.Math.Clamp(index, 0, BiasDetents.Length - 1)];
        // Each Apply call reports whether the project's list actually changed, and settings are
        // written only then, so repeated slider events at the same detent write nothing.
        if (UploadSettingEdits.ApplyDecimationBias(_project.DecimationBiases, path, bias))
        {
            _settings.SetDecimationBias(_project.Id, path, bias);
        }
        if (UploadSettingEdits.ApplyDecimationHold(_project.DecimationBiases, path, hold))
        {
            _settings.SetDecimationHold(_project.Id, path, hold);
        }
    }

    private void OnBlankSpacePressed(object sender, PointerRoutedEventArgs e) =>
        VisualTree.DropFocus((DependencyObject)sender, true);

    /// <summary>
    /// Created on first use from the AppPaths service and reused by every later Load and Save.
    /// </summary>
    private InterfaceSettingsStore InterfaceStore =>
        _interfaceStore ??= new InterfaceSettingsStore(App.Services.GetRequiredService<AppPaths>());

    /// <summary>
    /// Sets the height controls from the saved target and the display-unit preference; with no
    /// target the boxes start at the default seed. The box writes are not edits.
    /// </summary>
    private void SeedHeight()
    {
        // "auto" (the default) follows the UI culture; "imperial" and "metric" are the user's choice.
        _heightUnits = InterfaceStore.Load().HeightUnits switch
        {
            "imperial" => HeightUnitSystem.Imperial,
            "metric" => HeightUnitSystem.Metric,
            _ => HeightUnits.DefaultFor(CultureInfo.CurrentUICulture),
        };
        // The flag covers the radio and box writes so OnHeightUnitChanged and OnHeightValueChanged
        // return early instead of saving the unit preference or a target height.
        _heightWriting = true;
        HeightImperialRadio.IsChecked = _heightUnits == HeightUnitSystem.Imperial;
        HeightMetricRadio.IsChecked = _heightUnits == HeightUnitSystem.Metric;
        WriteHeightBoxes(_project.TargetHeightMeters ?? DefaultSeedMetres);
        _heightWriting = false;
        HeightCheck.IsChecked = _project.TargetHeightMeters.HasValue;
        // Visibility and caption are computed only after the boxes hold their value, because
        // UpdateHeightCaption reads the target back from them.
        ApplyHeightUnitVisibility();
        UpdateHeightEnabled();
        UpdateHeightCaption();
    }

    /// <summary>
    /// The fields follow the checkbox alone, while the status and warning also need non-empty text,
    /// so this must run after those texts change.
    /// </summary>
    private void UpdateHeightEnabled()
    {
        var on = HeightCheck.IsChecked == true;
        HeightFields.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        HeightStatus.Visibility = on && HeightStatus.Text.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
        HeightWarning.Visibility = on && HeightWarning.Text.Length > 0
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApplyHeightUnitVisibility()
    {
        var imperial = _heightUnits == HeightUnitSystem.Imperial;
        HeightFeetBox.Visibility = imperial ? Visibility.Visible : Visibility.Collapsed;
        HeightInchesBox.Visibility = imperial ? Visibility.Visible : Visibility.Collapsed;
        HeightCmBox.Visibility = imperial ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// All three boxes are written whatever the working unit, so they agree; ReadHeightBoxes reads
    /// only the boxes of the current unit.
    /// </summary>
    private void WriteHeightBoxes(double metres)
    {
        var (feet, inches) = HeightUnits.ToFeetInches(metres);
        HeightFeetBox.Value = feet;
        HeightInchesBox.Value = inches;
        HeightCmBox.Value = HeightUnits.ToCentimetres(metres);
    }

    // The committed spin boxes, read back in metres.
    private double ReadHeightBoxes() => _heightUnits == HeightUnitSystem.Imperial
        ? HeightUnits.FromFeetInches((int)HeightFeetBox.Value, (int)HeightInchesBox.Value)
        : HeightUnits.FromCentimetres(HeightCmBox.Value);

    /// <summary>
    /// Unchecking clears the saved target. The first time the box is checked without a measurement,
    /// the read starts without being awaited, and on a successful read it saves the box value if
    /// the box is still checked; otherwise the current box value is saved at once.
    /// </summary>
    private void OnHeightToggled(object sender, RoutedEventArgs e)
    {
        var on = HeightCheck.IsChecked == true;
        UpdateHeightEnabled();
        if (!on)
        {
            PersistTargetHeight(null);
            return;
        }
        if (!_heightMeasured)
        {
            _ = MeasureHeightAsync();
            return;
        }
        PersistTargetHeight(ReadHeightBoxes());
        UpdateHeightCaption();
    }

    // Changing the display unit relabels the shown number; the metre value is
    // untouched, so switching never writes the target height.
    private void OnHeightUnitChanged(object sender, RoutedEventArgs e)
    {
        // Radio changes caused by SeedHeight's own writes are ignored.
        if (_heightWriting)
        {
            return;
        }
        var imperial = HeightImperialRadio.IsChecked == true;
        var units = imperial ? HeightUnitSystem.Imperial : HeightUnitSystem.Metric;
        if (units == _heightUnits)
        {
            return;
        }
        // The metres must be read before _heightUnits changes, since ReadHeightBoxes picks boxes
        // by the working unit: switching from metric at 170 cm reads 1.70 m and rewrites it as
        // feet and inches.
        var metres = ReadHeightBoxes();
        _heightUnits = units;
        _heightWriting = true;
        WriteHeightBoxes(metres);
        _heightWriting = false;
        ApplyHeightUnitVisibility();
        UpdateHeightCaption();

        // Once the user picks a unit the preference is saved as explicit, so the culture-based
        // default no longer applies.
        InterfaceStore.Save(InterfaceStore.Load() with
        {
            HeightUnits = imperial ? "imperial" : "metric",
        });
    }

    /// <summary>
    /// Ignores programmatic writes and edits while height is off. The read is clamped to
    /// MinMetres..MaxMetres and written back into all boxes, which pulls an out-of-range entry back
    /// and keeps the other unit's boxes in step.
    /// </summary>
    private void OnHeightValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (_heightWriting || HeightCheck.IsChecked != true)
        {
            return;
        }
        _heightWriting = true;
        WriteHeightBoxes(System.Math.Clamp(
            ReadHeightBoxes(), HeightUnits.MinMetres, HeightUnits.MaxMetres));
        _heightWriting = false;
        // The saved value is read again from the rewritten boxes, so what is stored is what the
        // boxes now show.
        PersistTargetHeight(ReadHeightBoxes());
        UpdateHeightCaption();
    }

    /// <summary>
    /// Skips the write only when both the stored and the new target are null, so clearing a target
    /// that was never set touches nothing; every other call, even with an unchanged value, writes
    /// both the project and the settings.
    /// </summary>
    private void PersistTargetHeight(double? metres)
    {
        if (!_project.TargetHeightMeters.HasValue && !metres.HasValue)
        {
            return;
        }
        _project.TargetHeightMeters = metres;
        _settings.SetTargetHeight(_project.Id, metres);
    }

    private async Task MeasureHeightAsync()
    {
        // With no base instance the flag stays clear, so a later call tries again; the caption
        // then shows the unavailable text.
        if (_heightMeasured || string.IsNullOrEmpty(_project.BaseInstanceName))
        {
            UpdateHeightCaption();
            return;
        }
        // Set before the await so another toggle during the read does not start a second one.
        _heightMeasured = true;

        HeightStatus.Text = _strings["Upload_HeightMeasuring"];
        HeightStatus.Visibility = HeightCheck.IsChecked == true
            ? Visibility.Visible : Visibility.Collapsed;
        try
        {
            var read = await _bridge.MeasureAvatarHeightAsync(
                _project.BaseInstanceName!, _lifetime.Token);
            // A reading with no renderers or a non-positive height counts as no measurement, yet
            // _heightMeasured stays true, so it is not re-read.
            _measuredHeight = read.RendererCount > 0 && read.TotalHeight > 0 ? read : null;
            // The measured height seeds the boxes only when there is no saved target, so a saved
            // choice is never replaced.
            if (_measuredHeight is not null && _project.TargetHeightMeters is null)
            {
                _heightWriting = true;
                WriteHeightBoxes(_measuredHeight.TotalHeight);
                _heightWriting = false;
            }
            // The checkbox is tested again because the user may have changed it while the read was
            // pending.
            if (HeightCheck.IsChecked == true)
            {
                PersistTargetHeight(ReadHeightBoxes());
            }
        }
        catch (Exception exception) when (
            exception is BridgeException or IOException or
                TimeoutException or OperationCanceledException)
        {
            // Clearing both lets the next toggle retry and makes the caption show the unavailable
            // text.
            _heightMeasured = false;
            _measuredHeight = null;
        }
        UpdateHeightCaption();
    }

    /// <summary>
    /// Same once-only pattern as the height read; the paths passed come from
    /// AvatarUploadService.OffAtRestKeepPaths with optimizing set. On failure the status stays
    /// visible with the unavailable text; on success it is hidden and the readout is built.
    /// </summary>
    private async Task MeasureRankAsync()
    {
        if (_rankMeasured || string.IsNullOrEmpty(_project.BaseInstanceName))
        {
            return;
        }
        _rankMeasured = true;

        DetailsRankStatus.Text = _strings["Upload_PerfNowReading"];
        DetailsRankStatus.Visibility = Visibility.Visible;
        try
        {
            _scenePerformance = await _bridge.MeasureAvatarPerformanceAsync(
                _project.BaseInstanceName!,
                AvatarUploadService.OffAtRestKeepPaths(_project, optimizing: true),
                _lifetime.Token);
        }
        catch (Exception exception) when (
            exception is BridgeException or IOException or
                TimeoutException or OperationCanceledException)
        {
            // A failed reading is retried on the next measurement.
            _rankMeasured = false;
            _scenePerformance = null;
            DetailsRankStatus.Text = _strings["Upload_PerfNowUnavailable"];
            return;
        }

        DetailsRankStatus.Visibility = Visibility.Collapsed;
        ShowSceneRank();
    }

    /// <summary>
    /// With no snapshot, or a rank that RankText cannot name, all four rank texts are hidden and
    /// their texts left as they are.
    /// </summary>
    private void ShowSceneRank()
    {
        var snapshot = _scenePerformance?.Snapshot;
        var rank = snapshot is null ? null : RankText(snapshot.Rank);
        if (snapshot is null || rank is null)
        {
            DetailsRankReadout.Visibility = Visibility.Collapsed;
            DetailsRankLeverNote.Visibility = Visibility.Collapsed;
            DetailsRankNoLeverNote.Visibility = Visibility.Collapsed;
            DetailsRankDecimationSkipNote.Visibility = Visibility.Collapsed;
            return;
        }

        DetailsRankReadout.Text = _strings.Format("Upload_PerfNowFormat", rank);
        DetailsRankReadout.Visibility = Visibility.Visible;
        // A missing RankReach counts as no particle levers.
        var particleLevers = _scenePerformance!.RankReach?.ParticleLevers ?? false;
        // When RankOrder reports 3 or more no stat is pinned, so both notes end up empty and
        // hidden.
        IReadOnlyList<BridgePerfStat> pinned = PerfStatTable.RankOrder(snapshot.Rank) is >= 3
            ? Array.Empty<BridgePerfStat>()
            : PerfStatTable.PinnedBy(snapshot);

        // Pinned stats are split by whether a lever exists for them; the lever note's visibility
        // also depends on OptimizeOnUpload, so it is set through UpdateRankLeverNote after its
        // text.
        var withLever = PerfStatTable.WithLever(pinned, particleLevers);
        DetailsRankLeverNote.Text = withLever.Count == 0
            ? string.Empty
            : _strings.Format("Upload_PerfNowLeverFormat",
                string.Join(", ", withLever.Select(PinnedText)));
        UpdateRankLeverNote();

        var withoutLever = PerfStatTable.WithoutLever(pinned, particleLevers);
        DetailsRankNoLeverNote.Text = withoutLever.Count == 0
            ? string.Empty
            : _strings.Format("Upload_PerfNoLeverFormat",
                string.Join(", ", withoutLever.Select(PinnedText)));
        DetailsRankNoLeverNote.Visibility = withoutLever.Count == 0
            ? Visibility.Collapsed : Visibility.Visible;
    }

    // The levering footer sits under the Optimize toggle that decides whether
    // it speaks, so both its text and the toggle's state own its visibility.
    private void UpdateRankLeverNote()
    {
        DetailsRankLeverNote.Visibility =
            DetailsRankLeverNote.Text.Length > 0 && _project.OptimizeOnUpload
                ? Visibility.Visible : Visibility.Collapsed;
        // The skip sentence reads _project too, so it is refreshed every time the lever note is.
        UpdateRankDecimationSkipNote();
    }

    // The decimation-skip sentence belongs to the rank readout's moment, so the
    // readout's own visibility owns it too.
    private void UpdateRankDecimationSkipNote()
    {
        // The sentence is only built while the readout is visible; empty text hides it.
        DetailsRankDecimationSkipNote.Text =
            DetailsRankReadout.Visibility == Visibility.Visible
                ? Say(RankReachReadout.DecimationSkipSentence(
                    _scenePerformance?.RankReach, _project))
                : string.Empty;
        DetailsRankDecimationSkipNote.Visibility =
            DetailsRankDecimationSkipNote.Text.Length == 0
                ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The target comes from the boxes even while height is off. With no measurement only the
    /// unavailable text shows; otherwise the current height is shown, plus the predicted eye height
    /// when PredictEyeHeight gives one, and a warning when that prediction fails
    /// IsWithinActionMenuRange.
    /// </summary>
    private void UpdateHeightCaption()
    {
        var target = ReadHeightBoxes();
        // Cleared first so a warning from an earlier target does not linger when the new
        // prediction is in range or missing.
        HeightWarning.Text = string.Empty;
        if (_measuredHeight is null)
        {
            HeightStatus.Text = _strings["Upload_HeightUnavailable"];
            UpdateHeightEnabled();
            return;
        }
        var current = _strings.Format("Upload_HeightCurrentFormat",
            FormatHeight(_measuredHeight.TotalHeight));
        var eye = HeightUnits.PredictEyeHeight(
            _measuredHeight.TotalHeight, _measuredHeight.EyeHeight, target);
        HeightStatus.Text = eye is null ? current : current + " " +
            _strings.Format("Upload_HeightEyeFormat", FormatHeight(eye.Value));
        if (eye is not null && !HeightUnits.IsWithinActionMenuRange(eye.Value))
        {
            // The warning cites the literal 0.2 and 5 metres, formatted in the working unit.
            HeightWarning.Text = _strings.Format("Upload_HeightRangeWarningFormat",
                FormatHeight(0.2),
                FormatHeight(5d));
        }
        // Runs last so the status and warning visibility follow the texts just set.
        UpdateHeightEnabled();
    }

    // One readout for measurement, prediction and the range warning, in the
    // working unit.
    private string FormatHeight(double metres)
    {
        // Imperial shows the ToFeetInches parts and metric the ToCentimetres value, each formatted
        // in the current culture.
        if (_heightUnits == HeightUnitSystem.Imperial)
        {
            var (feet, inches) = HeightUnits.ToFeetInches(metres);
            return _strings.Format("Upload_HeightFeetInchesFormat",
                feet.ToString(CultureInfo.CurrentCulture),
                inches.ToString(CultureInfo.CurrentCulture));
        }
        return _strings.Format("Upload_HeightCmFormat",
            HeightUnits.ToCentimetres(metres).ToString(CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// Loads the material list once, on the first expand; the flag is set before the await so
    /// expanding again during the load does nothing.
    /// </summary>
    private async void OnTextureAdvancedExpanding(
        Expander sender, ExpanderExpandingEventArgs args)
    {
        if (_textureMaterialsLoaded)
        {
            return;
        }
        _textureMaterialsLoaded = true;

        TextureAdvancedStatus.Text = _strings["Upload_TextureAdvancedLoading"];
        TextureAdvancedStatus.Visibility = Visibility.Visible;
        // With no base instance the flag is cleared for a retry and the status, already made
        // visible, shows the unavailable text.
        if (string.IsNullOrEmpty(_project.BaseInstanceName))
        {
            _textureMaterialsLoaded = false;
            TextureAdvancedStatus.Text = _strings["Upload_TextureAdvancedUnavailable"];
            return;
        }
        try
        {
            var renderers = await _bridge.ListMaterialsAsync(
                _project.BaseInstanceName!,
                new BridgeMaterialPropertyQuery(null, null, null, false),
                _lifetime.Token);
            var shown = BuildTextureSliderRows(renderers);
            // The empty text is set either way but is shown only when no row was built.
            TextureAdvancedStatus.Text = _strings["Upload_TextureAdvancedEmpty"];
            TextureAdvancedStatus.Visibility = shown > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception exception) when (
            exception is BridgeException or IOException or
                TimeoutException or OperationCanceledException)
        {
            // Clearing the flag lets the next expand retry the load.
            _textureMaterialsLoaded = false;
            TextureAdvancedStatus.Text = _strings["Upload_TextureAdvancedUnavailable"];
            TextureAdvancedStatus.Visibility = Visibility.Visible;
        }
    }

    // One label + slider per slot holding a material; returns the count built.
    private int BuildTextureSliderRows(IReadOnlyList<BridgeRendererMaterials> renderers)
    {
        // Earlier rows are removed first so a retried load does not duplicate them.
        TextureSliderList.Children.Clear();
        var captionStyle = (Style)Resources["StudioCaptionText"];
        var shown = 0;
        foreach (var renderer in renderers)
        {
            // Only slots with a non-null material name get rows; a renderer with none gets no
            // header either.
            var slots = renderer.Slots.Where(s => s.MaterialName is not null).ToList();
            if (slots.Count == 0)
            {
                continue;
            }
            TextureSliderList.Children.Add(new TextBlock
            {
                Text = renderer.Name,
                TextTrimming = TextTrimming.CharacterEllipsis,
            });
            foreach (var slot in slots)
            {
                var row = new Grid { ColumnSpacing = 12, Margin = new Thickness(12, 0, 0, 0) };
                row.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = GridLength.Auto });

                // A non-null but empty material name falls back to the slot-number label.
                var displayName = slot.MaterialName is { Length: > 0 } materialName
                    ? materialName
                    : _strings.Format("Upload_TextureSlotFormat",
                        slot.Slot.ToString(CultureInfo.CurrentCulture));
                var label = new TextBlock
                {
                    Text = displayName,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                    Style = captionStyle,
                };
                row.Children.Add(label);

                // The saved bias for this renderer path and slot, or the neutral bias when none is
                // saved, is snapped to its nearest detent index.
                var biasIndex = TextureBiasIndexOf(
                    UploadSettingEdits.FindTextureBias(
                        _project.TextureBiases, renderer.Path, slot.Slot)?.QualityBias
                    ?? TextureQualityPresets.NeutralBias);
                var valueLabel = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth = 70,
                    Text = TextureBiasLabel(biasIndex),
                };
                var slider = new Slider
                {
                    Minimum = 0,
                    Maximum = TextureBiasDetents.Length - 1,
                    StepFrequency = 1,
                    SnapsTo = SliderSnapsTo.StepValues,
                    Width = 180,
                    Value = biasIndex,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                // Copied to locals that the row's handler captures.
                var path = renderer.Path;
                var slotIndex = slot.Slot;
                // The slider reports a double, so the new value is rounded to a detent index.
                slider.ValueChanged += (_, changed) => OnTextureBiasChanged(
                    path, slotIndex, (int)System.Math.Round(changed.NewValue), valueLabel);
                var trailing = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                trailing.Children.Add(slider);
                trailing.Children.Add(valueLabel);
                Grid.SetColumn(trailing, 1);
                row.Children.Add(trailing);
                TextureSliderList.Children.Add(row);
                shown++;
            }
        }
        return shown;
    }

    /// <summary>
    /// The index is clamped to the detent range; any index without an arm, including 2, reads Auto.
    /// </summary>
    private string TextureBiasLabel(int index) => _strings[System.Math.Clamp(index, 0, TextureBiasDetents.Length - 1) switch
    {
        0 => "Upload_TextureBiasLowest",
        1 => "Upload_TextureBiasLower",
        3 => "Upload_TextureBiasHigher",
        4 => "Upload_TextureBiasPreserve",
        _ => "Upload_TextureBiasAuto",
    }];

    /// <summary>
    /// Nearest-detent search with the same tie rule as BiasIndexOf: an exact midpoint keeps the
    /// lower index.
    /// </summary>
    private static int TextureBiasIndexOf(double bias)
    {
        var best = 0;
        for (var index = 1; index < TextureBiasDetents.Length; index++)
        {
            if (System.Math.Abs(TextureBiasDetents[index] - bias)
                < System.Math.Abs(TextureBiasDetents[best] - bias))
            {
                best = index;
            }
        }
        return best;
    }

    /// <summary>
    /// The label follows the slider at once, but settings are written only when ApplyTextureBias
    /// reports a change in the project's list.
    /// </summary>
    private void OnTextureBiasChanged(string path, int slot, int index, TextBlock valueLabel)
    {
        valueLabel.Text = TextureBiasLabel(index);
        var bias = TextureBiasDetents[System.Math.Clamp(index, 0, TextureBiasDetents.Length - 1)];
        if (!UploadSettingEdits.ApplyTextureBias(_project.TextureBiases, path, slot, bias))
        {
            return;
        }
        _settings.SetTextureBias(_project.Id, path, slot, bias);
    }

    /// <summary>
    /// Loads the bone chains once, on the first expand, with the same pattern as the texture
    /// expander: the flag blocks a second load and is cleared on a missing instance or a failed
    /// read so the next expand retries.
    /// </summary>
    private async void OnPhysBoneWeightExpanding(
        Expander sender, ExpanderExpandingEventArgs args)
    {
        if (_physBoneChainsLoaded)
        {
            return;
        }
        _physBoneChainsLoaded = true;

        PhysBoneWeightStatus.Text = _strings["Upload_PhysBoneWeightLoading"];
        PhysBoneWeightStatus.Visibility = Visibility.Visible;
        if (string.IsNullOrEmpty(_project.BaseInstanceName))
        {
            _physBoneChainsLoaded = false;
            PhysBoneWeightStatus.Text = _strings["Upload_PhysBoneWeightUnavailable"];
            return;
        }
        try
        {
            // Kept are chains with an asset PhysBone not disabled by TELNELIN, or with a TELNELIN preset.
            // Chains under a top-level "TELNELIN " object are dropped.
            var chains = (await _bridge.ListBoneChainsAsync(
                    _project.BaseInstanceName!, _lifetime.Token))
                .Where(chain => (chain.HasAssetPhysBone && !chain.AssetDisabledByTelnelin)
                    || chain.HasTelnelinPreset)
                .Where(chain => !IsTelnelinContainerPath(chain.Path))
                .ToList();
            BuildPhysBoneWeightRows(chains);
            PhysBoneWeightStatus.Text = _strings["Upload_PhysBoneWeightEmpty"];
            PhysBoneWeightStatus.Visibility = chains.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        catch (Exception exception) when (
            exception is BridgeException or IOException or
                TimeoutException or OperationCanceledException)
        {
            _physBoneChainsLoaded = false;
            PhysBoneWeightStatus.Text = _strings["Upload_PhysBoneWeightUnavailable"];
            PhysBoneWeightStatus.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Only the first path segment is tested, and it needs the trailing space. "TELNELIN Rig/Hair"
    /// matches, while "Armature/TELNELIN Rig" and "TELNELINRig" do not.
    /// </summary>
    private static bool IsTelnelinContainerPath(string path)
    {
        // A path with no slash is its own first segment, so "TELNELIN Rig" alone also matches.
        var slash = path.IndexOf('/', StringComparison.Ordinal);
        return (slash < 0 ? path : path[..slash]).StartsWith("TELNELIN ", StringComparison.Ordinal);
    }
}
