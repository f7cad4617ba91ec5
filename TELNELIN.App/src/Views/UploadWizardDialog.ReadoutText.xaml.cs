/*
 * Builds the localized readout text that the upload wizard shows after each performance pass, and
 * fills the result grid, the pinned-by notes and the attach list. Each summary method takes a
 * nullable bridge summary and returns an empty string for null. Otherwise it gathers sentence
 * fragments from `_strings` keys, formats counts as N0 in the current culture, and passes them
 * with the at-poor-limit note to `Sentences`. `Say`, `ArgText`, `PinText`, `StatName` and
 * `StatNumber` turn `ReadoutSentence` objects built by the readout helpers into display strings.
 * The `Show*` and `AddPerf*` methods write directly into named dialog controls.
 */
using System.Globalization;

using TELNELIN.Core.Bridge;

using TELNELIN.Core.Upload;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    /// <summary>
    /// Builds the light-pass sentence: either the not-needed text or the removed count. It then
    /// appends an over-limit note whenever the lit count still exceeds `Limit`. For example,
    /// `FinalLights` null, `LightsAfter` 5 and `Limit` 4 adds the lit note with "5" and "4".
    /// </summary>
    private string LegacyDpsLightsText(BridgeLegacyDpsLightsSummary? lights)
    {
        if (lights is null)
        {
            return string.Empty;
        }

        var text = lights.NotNeeded
            ? _strings["Upload_PerfLegacyDpsLightsNotNeeded"]
            : _strings.Format("Upload_PerfLegacyDpsLightsFormat",
                [lights.Removed.ToString("N0", CultureInfo.CurrentCulture)]);

        // `FinalLights` wins when present; `LightsAfter` is only the fallback.
        var lit = lights.FinalLights ?? lights.LightsAfter;
        if (lit > lights.Limit)
        {
            text += " " + _strings.Format("Upload_PerfLegacyDpsLightsLitFormat",
                [
                    lit.ToString("N0", CultureInfo.CurrentCulture),
                    lights.Limit.ToString("N0", CultureInfo.CurrentCulture),
                ]);
        }

        // `Sentences` receives the at-poor-limit text even when it is empty, so the null, empty or
        // joined result depends on how `Sentences` treats empty fragments.
        return Sentences([text, AtPoorLimitText(lights.AtPoorLimit)]);
    }

    /// <summary>
    /// Audio trim readout with up to three leading outcomes: not needed, variants removed, or
    /// nothing. It is followed by independent notes for dead sources and for sources still over the
    /// limit.
    /// </summary>
    private string AudioVariantTrimText(BridgeAudioVariantTrimSummary? trim)
    {
        if (trim is null)
        {
            return string.Empty;
        }

        var parts = new List<string>();
        if (trim.NotNeeded)
        {
            parts.Add(_strings["Upload_PerfAudioVariantTrimNotNeeded"]);
        }
        else if (trim.VariantsRemoved > 0)
        {
            parts.Add(_strings.Format("Upload_PerfAudioVariantTrimFormat",
                [
                    trim.VariantsRemoved.ToString("N0", CultureInfo.CurrentCulture),
                    trim.GroupsTrimmed.ToString("N0", CultureInfo.CurrentCulture),
                ]));
        }
        else if (trim.DeadRemoved == 0)
        {
            // "Nothing" is only said when no variants and no dead sources were removed. This keeps
            // it from contradicting the dead-removed note added just below.
            parts.Add(_strings["Upload_PerfAudioVariantTrimNothing"]);
        }

        if (trim.DeadRemoved > 0)
        {
            parts.Add(_strings.Format("Upload_PerfAudioVariantTrimDeadFormat",
                [trim.DeadRemoved.ToString("N0", CultureInfo.CurrentCulture)]));
        }

        // The over-limit check runs even when the trim was not needed, so a not-needed readout can
        // still report an overage.
        var sources = trim.FinalSources ?? trim.SourcesAfter;
        if (sources > trim.Limit)
        {
            parts.Add(_strings.Format("Upload_PerfAudioVariantTrimOverFormat",
                [
                    sources.ToString("N0", CultureInfo.CurrentCulture),
                    trim.Limit.ToString("N0", CultureInfo.CurrentCulture),
                ]));
        }

        return Sentences([string.Join(" ", parts), AtPoorLimitText(trim.AtPoorLimit)]);
    }

    /// <summary>
    /// Socket budget readout. It names dropped sockets and plugs and counts dropped depth actions.
    /// It then adds notes for contacts over the limit, pieces left out for materials, and
    /// unreachable materials; those last three are added whether or not the pass was needed.
    /// </summary>
    private string SocketBudgetText(BridgeSocketBudgetSummary? budget)
    {
        if (budget is null)
        {
            return string.Empty;
        }

        var parts = new List<string>();
        if (budget.NotNeeded)
        {
            parts.Add(_strings["Upload_PerfSocketBudgetNotNeeded"]);
        }
        else
        {
            // Only operations whose `Kind` is "socket" or "plug" are named. An empty `Name` falls
            // back to `Path`, and a null `Operations` list gives an empty list rather than
            // throwing.
            var dropped = budget.Operations?
                .Where(o => o.Kind is "socket" or "plug")
                .Select(o => o.Name.Length > 0 ? o.Name : o.Path)
                .ToList() ?? new List<string>();

            if (dropped.Count > 0)
            {
                parts.Add(_strings.Format("Upload_PerfSocketBudgetFormat",
                    [
                        dropped.Count.ToString("N0", CultureInfo.CurrentCulture),
                        string.Join(", ", dropped),
                    ]));
            }

            if (budget.DepthActionsDropped > 0)
            {
                parts.Add(_strings.Format("Upload_PerfSocketBudgetDepthFormat",
                    [budget.DepthActionsDropped.ToString("N0", CultureInfo.CurrentCulture)]));
            }

            // The "nothing" fragment appears only when both other fragments were skipped.
            if (dropped.Count == 0 && budget.DepthActionsDropped == 0)
            {
                parts.Add(_strings["Upload_PerfSocketBudgetNothing"]);
            }
        }

        // Actual final contacts take priority over the predicted count.
        var contacts = budget.FinalContacts ?? budget.PredictedAfter;
        if (contacts > budget.Limit)
        {
            parts.Add(_strings.Format("Upload_PerfSocketBudgetOverFormat",
                [
                    contacts.ToString("N0", CultureInfo.CurrentCulture),
                    budget.Limit.ToString("N0", CultureInfo.CurrentCulture),
                ]));
        }

        // Sockets and plugs left out for materials are reported as one combined number, e.g. 2 + 3
        // gives 5.
        var leftOut = budget.SocketsLeftOutForMaterials + budget.PlugsLeftOutForMaterials;
        if (leftOut > 0)
        {
            parts.Add(_strings.Format("Upload_PerfSocketBudgetMaterialsFormat",
                [leftOut.ToString("N0", CultureInfo.CurrentCulture)]));
        }

        if (budget.MaterialsUnreachable)
        {
            parts.Add(_strings["Upload_PerfSocketBudgetMaterialsUnreachable"]);
        }

        return Sentences([string.Join(" ", parts), AtPoorLimitText(budget.AtPoorLimit)]);
    }

    /// <summary>
    /// Off-at-rest readout. `merge` is only consulted when the pass found nothing, to explain that
    /// pieces were folded into a mesh merge. `effects` is only passed to the not-needed sentence.
    /// </summary>
    private string OffAtRestText(
        BridgeOffAtRestSummary? pieces,
        BridgeSkinnedMeshMergeSummary? merge,
        BridgeParticleBudgetSummary? effects = null)
    {
        if (pieces is null)
        {
            return string.Empty;
        }

        var parts = new List<string>();
        if (pieces.NotNeeded)
        {
            parts.Add(Say(OffAtRestReadout.NotNeededSentence(pieces, effects)));
        }
        else
        {
            // Only removals of kind "toggled" are listed by name, with the same `Name`-then-`Path`
            // fallback as the socket list.
            var toggled = pieces.Removed?
                .Where(r => r.Kind == "toggled")
                .Select(r => r.Name.Length > 0 ? r.Name : r.Path)
                .ToList() ?? new List<string>();

            if (toggled.Count > 0)
            {
                parts.Add(_strings.Format("Upload_PerfOffAtRestFormat",
                    [
                        toggled.Count.ToString("N0", CultureInfo.CurrentCulture),
                        string.Join(", ", toggled),
                    ]));
            }

            if (pieces.DeadRemoved > 0)
            {
                parts.Add(_strings.Format("Upload_PerfOffAtRestDeadFormat",
                    [pieces.DeadRemoved.ToString("N0", CultureInfo.CurrentCulture)]));
            }

            var skipped = OffAtRestReadout.Skipped(pieces);
            if (skipped is not null)
            {
                parts.Add(Say(skipped));
            }

            if (OffAtRestReadout.FoundNothing(pieces))
            {
                var folded = OffAtRestReadout.PiecesFoldedByMerge(merge);
                // The folded count picks a key: 0 gives the plain nothing text, 1 a singular
                // merged text, and any other count the format key, e.g. 3 is formatted as "3".
                parts.Add(folded switch
                {
                    0 => _strings["Upload_PerfOffAtRestNothing"],
                    1 => _strings["Upload_PerfOffAtRestMergedOne"],
                    _ => _strings.Format("Upload_PerfOffAtRestMergedFormat",
                        [folded.ToString("N0", CultureInfo.CurrentCulture)]),
                });
            }
        }

        // Checked outside the `NotNeeded` branch, so an over-limit note can follow either outcome.
        if (OffAtRestReadout.SaysOver(pieces))
        {
            parts.Add(_strings.Format("Upload_PerfOffAtRestOverFormat",
                [
                    OffAtRestReadout.Remaining(pieces).ToString("N0", CultureInfo.CurrentCulture),
                    pieces.Limit.ToString("N0", CultureInfo.CurrentCulture),
                ]));
        }

        return Sentences([string.Join(" ", parts), AtPoorLimitText(pieces.AtPoorLimit)]);
    }

    /// <summary>
    /// Skinned-mesh merge readout. The material-slot note is computed once and attached to every
    /// return path. When the merge was not needed but the stat sits at its poor limit, a lead
    /// sentence replaces the not-needed text.
    /// </summary>
    private string SkinnedMeshMergeText(BridgeSkinnedMeshMergeSummary? merge)
    {
        if (merge is null)
        {
            return string.Empty;
        }

        var atLimit = AtPoorLimitText(merge.AtPoorLimit);
        var slots = MaterialSlotNote(merge);
        if (merge.NotNeeded)
        {
            if (atLimit.Length != 0)
            {
                return Sentences([_strings["Upload_PerfSkinnedMeshMergeAtLimitLead"], atLimit, slots]);
            }

            return Sentences(
            [
                LimitText("Upload_PerfSkinnedMeshMergeNotNeeded", "Upload_PerfSkinnedMeshMergeNotNeededTargetFormat", null),
                slots,
            ]);
        }

        var ops = new List<string>();
        // Wardrobe and toggle-root merges are reported as one merged count, and plain and FX
        // rewrites as one rewritten count. These numbers use the culture's default integer format
        // rather than N0.
        var merged = merge.WardrobeMerged + merge.ToggleRootMerged;
        if (merged > 0)
        {
            ops.Add(_strings.Format("Upload_PerfSkinnedMeshMergeOpMergedFormat",
                [merged.ToString(CultureInfo.CurrentCulture)]));
        }

        var rewritten = merge.PiecesRewritten + merge.FxPiecesRewritten;
        if (rewritten > 0)
        {
            ops.Add(_strings.Format("Upload_PerfSkinnedMeshMergeOpRewrittenFormat",
                [rewritten.ToString(CultureInfo.CurrentCulture)]));
        }

        if (merge.FxDeadRemoved > 0)
        {
            ops.Add(_strings.Format("Upload_PerfSkinnedMeshMergeOpRemovedFormat",
                [merge.FxDeadRemoved.ToString(CultureInfo.CurrentCulture)]));
        }

        var namesSlots = SkinnedMeshMergeReadout.NamesMaterialSlots(merge);
        // `NamesMaterialSlots` selects the materials variant of both keys. The operations are
        // joined with the separator string stored under the phys-bone trim key.
        var text = ops.Count > 0
            ? LimitText(
                namesSlots ? "Upload_PerfSkinnedMeshMergeMaterialsFormat" : "Upload_PerfSkinnedMeshMergeFormat",
                namesSlots ? "Upload_PerfSkinnedMeshMergeMaterialsTargetFormat" : "Upload_PerfSkinnedMeshMergeTargetFormat",
                string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], ops))
            : string.Empty;

        // A non-empty warning is appended as a shortfall sentence, with a separating space only
        // when text already exists.
        if (merge.Warning is { Length: > 0 } warning)
        {
            text = (text.Length > 0 ? text + " " : string.Empty)
                + _strings.Format("Upload_PerfSkinnedMeshMergeShortfallFormat", [warning]);
        }

        return Sentences([text, atLimit, slots]);
    }

    private string MaterialSlotNote(BridgeSkinnedMeshMergeSummary merge) =>
        Say(SkinnedMeshMergeReadout.MaterialSentence(merge));

    /// <summary>
    /// Fills the three done-page notes. Pinning is only looked up when there is a final snapshot
    /// and the rank did not improve. `final!` holds because `pinned` is non-empty only on that
    /// path. Each note collapses when its text is empty.
    /// </summary>
    private void ShowPinnedBy(BridgePerfSnapshot? final, bool improved, bool particleLevers)
    {
        IReadOnlyList<BridgePerfStat> pinned = final is null || improved
            ? Array.Empty<BridgePerfStat>()
            : PerfStatTable.PinnedBy(final);

        DonePinnedByNote.Text = pinned.Count == 0
            ? string.Empty
            : _strings.Format("Upload_PerfPinnedByFormat",
                [RankText(final!.Rank) ?? string.Empty, string.Join(", ", pinned.Select(PinnedText))]);
        DonePinnedByNote.Visibility = pinned.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        // `particleLevers` is passed through so `WithoutLever` can decide which pinned stats have
        // no available lever.
        var withoutLever = PerfStatTable.WithoutLever(pinned, particleLevers);
        DoneNoLeverNote.Text = withoutLever.Count == 0
            ? string.Empty
            : _strings.Format("Upload_PerfNoLeverFormat", [string.Join(", ", withoutLever.Select(PinnedText))]);
        DoneNoLeverNote.Visibility = withoutLever.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        var markers = Say(RankReachReadout.MaterialNote(final, pinned));
        DoneMaterialMarkersNote.Text = markers;
        DoneMaterialMarkersNote.Visibility = markers.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Only a stat rated "VeryPoor" that has both `Value` and `PoorLimit` shows numbers; any other
    /// stat shows just its name. For example, `Value` 85000 and `PoorLimit` 70000 in an en-US
    /// culture give the name followed by " 85,000/70,000".
    /// </summary>
    private string PinnedText(BridgePerfStat stat) =>
        stat is { Rating: "VeryPoor", Value: { } value, PoorLimit: { } limit }
            ? $"{StatName(stat.Name)} {StatNumber(value)}/{StatNumber(limit)}"
            : StatName(stat.Name);

    /// <summary>
    /// Maps stat category strings to localized labels; any unlisted category is shown as its raw
    /// string.
    /// </summary>
    private string StatName(string category) => category switch
    {
        "PolyCount" => _strings["Upload_PerfTriangles"],
        "TextureMegabytes" => _strings["Upload_PerfTextureMemory"],
        "MaterialCount" => _strings["Upload_PerfMaterialSlots"],
        "SkinnedMeshCount" => _strings["Upload_PerfSkinnedMeshes"],
        "PhysBoneComponentCount" => _strings["Upload_PerfPhysBones"],
        "MeshCount" => _strings["Upload_PerfStatMeshes"],
        "BoneCount" => _strings["Upload_PerfStatBones"],
        "PhysBoneTransformCount" => _strings["Upload_PerfStatPhysBoneTransforms"],
        "PhysBoneColliderCount" => _strings["Upload_PerfStatPhysBoneColliders"],
        "PhysBoneCollisionCheckCount" => _strings["Upload_PerfStatPhysBoneCollisionChecks"],
        "ContactCount" => _strings["Upload_PerfStatContacts"],
        "ConstraintsCount" => _strings["Upload_PerfStatConstraints"],
        "ConstraintDepth" => _strings["Upload_PerfStatConstraintDepth"],
        "AnimatorCount" => _strings["Upload_PerfStatAnimators"],
        "LightCount" => _strings["Upload_PerfStatLights"],
        "AudioSourceCount" => _strings["Upload_PerfStatAudioSources"],
        "ClothCount" => _strings["Upload_PerfStatCloth"],
        "ClothMaxVertices" => _strings["Upload_PerfStatClothVertices"],
        "PhysicsColliderCount" => _strings["Upload_PerfStatPhysicsColliders"],
        "PhysicsRigidbodyCount" => _strings["Upload_PerfStatRigidbodies"],
        "ParticleSystemCount" => _strings["Upload_PerfStatParticleSystems"],
        "ParticleTotalCount" => _strings["Upload_PerfStatParticles"],
        "ParticleMaxMeshPolyCount" => _strings["Upload_PerfStatParticleMeshTriangles"],
        "ParticleTrailsEnabled" => _strings["Upload_PerfStatParticleTrails"],
        "ParticleCollisionEnabled" => _strings["Upload_PerfStatParticleCollision"],
        "TrailRendererCount" => _strings["Upload_PerfStatTrailRenderers"],
        "LineRendererCount" => _strings["Upload_PerfStatLineRenderers"],
        "RaycastCount" => _strings["Upload_PerfStatRaycasts"],
        "AABB" => _strings["Upload_PerfStatBounds"],
        _ => category,
    };

    /// <summary>
    /// Fractional values keep at most one decimal place and whole values get group separators. For
    /// example, 12.34 gives "12.3" and 1234.0 gives "1,234" in en-US.
    /// </summary>
    private static string StatNumber(double value) =>
        value != Math.Floor(value)
            ? value.ToString("0.#", CultureInfo.CurrentCulture)
            : value.ToString("N0", CultureInfo.CurrentCulture);

    /// <summary>
    /// A null sentence becomes empty text. A sentence with zero args is a plain key lookup, and any
    /// other sentence is formatted with each argument rendered by `ArgText`.
    /// </summary>
    private string Say(ReadoutSentence? sentence) =>
        sentence is null
            ? string.Empty
            : sentence.Args is { Count: 0 }
                ? _strings[sentence.Key]
                : _strings.Format(sentence.Key, sentence.Args.Select(ArgText).ToArray<object>());

    /// <summary>
    /// Renders each sentence and joins the results through `Sentences`.
    /// </summary>
    private string Say(IReadOnlyList<ReadoutSentence> sentences) =>
        Sentences(sentences.Select(s => Say(s)).ToArray());

    /// <summary>
    /// Counts are rendered as N0 and text passes through unchanged. Name and pin lists use the same
    /// separator as the merge operations, and any other argument type renders as empty.
    /// </summary>
    private string ArgText(ReadoutArg arg) => arg switch
    {
        ReadoutCount count => count.Value.ToString("N0", CultureInfo.CurrentCulture),
        ReadoutText text => text.Value,
        ReadoutNames names => string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], names.Names),
        ReadoutPins pins => string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], pins.Pins.Select(PinText)),
        _ => string.Empty,
    };

    /// <summary>
    /// Unlike `PinnedText`, no rating check is made: any pin with both `Value` and `PoorLimit`
    /// shows "value/limit".
    /// </summary>
    private string PinText(BridgeRankPin pin) =>
        pin is { Value: { } value, PoorLimit: { } limit }
            ? $"{StatName(pin.Name)} {StatNumber(value)}/{StatNumber(limit)}"
            : StatName(pin.Name);

    /// <summary>
    /// Appends one row to `PerfGrid`, with the row index taken from the current row count, so rows
    /// appear in call order. Non-header rows with both sides null or empty are skipped. The label
    /// cell is always caption-styled, and the value cells only in header rows.
    /// </summary>
    private void AddPerfRow(string label, string? before, string? after, bool header = false)
    {
        if (!header && string.IsNullOrEmpty(before) && string.IsNullOrEmpty(after))
        {
            return;
        }

        var row = PerfGrid.RowDefinitions.Count;
        PerfGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

        var caption = (Style)Resources["StudioCaptionText"];
        AddPerfCell(label, row, 0, caption);
        AddPerfCell(before ?? string.Empty, row, 1, header ? caption : null);
        AddPerfCell(after ?? string.Empty, row, 2, header ? caption : null);
    }

    /// <summary>
    /// Creates a `TextBlock` placed at the given row and column. With a null style it keeps the
    /// default text style.
    /// </summary>
    private void AddPerfCell(string text, int row, int column, Style? style)
    {
        var cell = new TextBlock { Text = text };
        if (style is not null)
        {
            cell.Style = style;
        }

        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        PerfGrid.Children.Add(cell);
    }

    /// <summary>
    /// Rebuilds the attach list from the optimizations string. The list is cleared first so
    /// repeated calls do not stack entries, and the panel is collapsed when parsing yields no rows.
    /// Each tool gets a stack of its friendly name plus wrapped caption lines indented by 12.
    /// </summary>
    private void ShowAttachSummary(string optimizations)
    {
        PerfAttachList.Children.Clear();
        var rows = AttachSummary.Parse(optimizations);
        if (rows.Count == 0)
        {
            PerfAttachPanel.Visibility = Visibility.Collapsed;
            return;
        }

        PerfAttachPanel.Visibility = Visibility.Visible;
        PerfAttachHeader.Text = _strings["Upload_PerfAttachHeader"];

        var caption = (Style)Resources["StudioCaptionText"];
        foreach (var (tool, lines) in rows)
        {
            var entry = new StackPanel { Spacing = 2 };
            entry.Children.Add(new TextBlock
            {
                Text = FriendlyToolName(tool),
                TextWrapping = TextWrapping.Wrap,
            });

            foreach (var line in lines)
            {
                entry.Children.Add(new TextBlock
                {
                    Text = line,
                    Style = caption,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(12, 0, 0, 0),
                });
            }

            PerfAttachList.Children.Add(entry);
        }
    }

    /// <summary>
    /// A "tool: state" name is split at the first colon, and `colon &gt; 0` means a leading colon
    /// is not treated as a separator. For example, "Foo: on" formats `ToolName("Foo")` with
    /// `ToolState("on")`. Names ending in `MeasuredRowSuffix` get the measured state label.
    /// Anything else is just `ToolName`.
    /// </summary>
    private string FriendlyToolName(string name)
    {
        var colon = name.IndexOf(':', StringComparison.Ordinal);
        if (colon > 0)
        {
            return _strings.Format("Upload_PerfToolStateFormat",
                [ToolName(name[..colon].Trim()), ToolState(name[(colon + 1)..].Trim())]);
        }

        if (name.EndsWith(MeasuredRowSuffix, StringComparison.Ordinal))
        {
            return _strings.Format("Upload_PerfToolStateFormat",
                [
                    ToolName(name[..^MeasuredRowSuffix.Length].Trim()),
                    _strings["Upload_PerfToolStateMeasured"],
                ]);
        }

        return ToolName(name);
    }
}
