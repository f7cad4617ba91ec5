using TELNELIN.App.Controls;
using TELNELIN.App.ViewModels;
using JournalEventKind = TELNELIN.Core.Telemetry.JournalEventKind;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Upload;
using Microsoft.Extensions.DependencyInjection;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    /// <summary>
    /// Offers a Lite version of the project on the done page, at a rank the build hasn't
    /// reached yet (<see cref="LiteVersionPlan"/>), or an update of the Lite the project
    /// already has. A details-only run never shows this offer.
    /// </summary>
    private async Task ShowLiteOfferAsync()
    {
        if (_detailsOnlyRun)
        {
            return;
        }
        var offered = LiteVersionPlan.OfferedRanks(ReachedRank);
        // CanOffer is checked after OfferedRanks is computed but before offered[0] is read below,
        // so the indexing relies on CanOffer refusing when no rank is offered.
        if (!LiteVersionPlan.CanOffer(_project, AvatarUploadOutcome.Succeeded, ReachedRank, await BridgeHonorsTargetRankAsync()))
        {
            return;
        }
        var projects = App.Services.GetRequiredService<IAvatarProjectRepository>();
        // Reading every project runs off the UI thread; the dialog updates resume on the awaiting
        // context.
        var existing = await Task.Run(() => LiteVersionPlan.ExistingLite(_project, projects.GetAll()));

        if (existing is not null)
        {
            // The project already has a Lite: the button updates that one in place, so
            // the rank picker stays hidden.
            _existingLiteId = existing.Id;
            DoneLiteOfferHint.Text = _strings.Format("Upload_LiteUpdateHintFormat", existing.Name);
            DoneLiteRankPanel.Visibility = Visibility.Collapsed;
            DoneLiteRankHint.Visibility = Visibility.Collapsed;
            DoneLiteOfferButton.Content = _strings["Upload_LiteUpdateButton"];
            DoneLiteOfferPanel.Visibility = Visibility.Visible;
            JournalLite("LiteUpdateOfferShown", new Dictionary<string, string>
            {
                ["liteId"] = existing.Id.ToString("N"),
                ["reachedRank"] = ReachedRank,
            });
            return;
        }

        DoneLiteOfferHint.Text = _strings.Format(
            "Upload_LiteOfferHintFormat",
            _strings.Format("Studio_LiteNameFormat", _project.Name));
        // Each radio says why it's disabled when it is.
        var reachedBothWord = RankText(ReachedRank) ?? string.Empty;
        var mediumOffered = offered.Contains(LiteRank.Medium);
        var goodOffered = offered.Contains(LiteRank.Good);
        // A rank not in the offered list is disabled, and its tooltip names the rank already
        // reached.
        DisabledReason.SetText(DoneLiteMediumRadio, Say(UploadWizardWhyNot.LiteRank(mediumOffered, reachedBothWord)));
        DisabledReason.SetText(DoneLiteGoodRadio, Say(UploadWizardWhyNot.LiteRank(goodOffered, reachedBothWord)));

        // The first offered rank is the default choice.
        DoneLiteMediumRadio.IsChecked = offered[0] == LiteRank.Medium;
        DoneLiteGoodRadio.IsChecked = offered[0] == LiteRank.Good;
        DoneLiteOfferPanel.Visibility = Visibility.Visible;
        JournalLite("LiteOfferShown", new Dictionary<string, string>
        {
            ["offered"] = string.Join(",", offered.Select(LiteVersionPlan.WireRank)),
            ["reachedRank"] = ReachedRank,
        });
    }

    /// <summary>
    /// Either the compression-offer button or, when the project already has a Lite, the
    /// Update-it button (the panel's button doubles — <see cref="ShowLiteOfferAsync"/> swaps
    /// its label and which rank picker shows). Update mode takes precedence: <see cref="LiteRequest"/>
    /// and <see cref="LiteUpdateRequest"/> are never both non-null.
    /// </summary>
    private void OnLiteOfferClicked(object sender, RoutedEventArgs e)
    {
        if (_existingLiteId is { } liteId)
        {
            LiteUpdateRequest = liteId;
            JournalLite("LiteUpdateOfferTaken", new Dictionary<string, string>
            {
                ["liteId"] = liteId.ToString("N"),
            });
            // Hide closes the dialog; the caller reads LiteUpdateRequest or LiteRequest after it
            // returns.
            Hide();
            return;
        }
        // Anything but a checked Good radio, including an indeterminate or unset state, falls back
        // to Medium.
        var targetRank = DoneLiteGoodRadio.IsChecked == true ? LiteRank.Good : LiteRank.Medium;
        LiteRequest = targetRank;
        JournalLite("LiteOfferTaken", new Dictionary<string, string>
        {
            ["targetRank"] = LiteVersionPlan.WireRank(targetRank),
        });
        Hide();
    }

    /// <summary>
    /// Keeps the existing Lite unchanged: hides the choice panel and records the choice,
    /// without setting <see cref="LiteRequest"/>.
    /// </summary>
    private void OnLiteKeepClicked(object sender, RoutedEventArgs e)
    {
        DoneLiteChoicePanel.Visibility = Visibility.Collapsed;
        JournalLite("LiteKept", null);
    }

    private void OnLiteDeleteClicked(object sender, RoutedEventArgs e)
    {
        // Like the offer buttons, this closes the dialog, and the caller acts on the flag.
        DeleteLiteRequested = true;
        JournalLite("LiteDeleteChosen", null);
        Hide();
    }

    private static void JournalLite(string name, Dictionary<string, string>? data = null)
    {
        // The journal is resolved on each call, so it must be registered before the first Lite
        // event.
        App.Services.GetRequiredService<TELNELIN.Core.Telemetry.ISessionJournal>().Record(JournalEventKind.Interaction, name, data);
    }

    /// <summary>
    /// Why a Lite build missed its target rank: the stats of <paramref name="final"/> still
    /// below <paramref name="targetRank"/>, named by their readout labels, or a plain line
    /// when none is named.
    /// </summary>
    private string MissedText(BridgePerfSnapshot final, LiteRank targetRank, string target)
    {
        var unmet = LiteVersionPlan.StatsBelow(final, targetRank);
        // With no stat named as below the target, the plain wording is used, so the message never
        // ends in an empty list.
        return unmet.Count == 0
            ? _strings.Format("Upload_LiteMissedPlainFormat", RankText(ReachedRank), target)
            : _strings.Format(
                "Upload_LiteMissedFormat",
                RankText(ReachedRank),
                target,
                string.Join(", ", unmet.Select(PinnedText)));
    }

    /// <summary>
    /// Whether the bridge at the other end understands a <c>targetRank</c> request at all —
    /// read once, from the bridge's version handshake
    /// (<see cref="BridgeHello.ProtocolMajor"/>/<c>.ProtocolMinor</c>), and reused afterwards.
    /// </summary>
    private async Task<bool> BridgeHonorsTargetRankAsync()
    {
        if (_bridgeHonorsTargetRank is { } honors)
        {
            return honors;
        }
        try
        {
            var hello = await _bridge.HelloAsync(_lifetime.Token);
            // Only a successful handshake is cached, so a later call after a failed one asks the
            // bridge again.
            _bridgeHonorsTargetRank = LiteVersionPlan.BridgeHonorsTargetRank(hello.ProtocolMajor, hello.ProtocolMinor);
            return _bridgeHonorsTargetRank.Value;
        }
        catch (BridgeException)
        {
            // No answer: assume an older bridge for now, without remembering it.
            return false;
        }
    }

    /// <summary>
    /// For a project with a Lite version, learns whether the bridge honors a target rank
    /// and then settles the wording that names it (<see cref="ApplyLimitWording"/>).
    /// </summary>
    private async Task RefreshLiteAimAsync()
    {
        // Projects without a Lite never aim at a target rank, so there is no handshake and the
        // wording stays generic.
        if (_project.LiteVersion is null)
        {
            return;
        }
        // This must run before ApplyLimitWording, which reads _bridgeHonorsTargetRank. Left
        // unknown after a failed handshake, that reads as not honoring.
        await BridgeHonorsTargetRankAsync();
        ApplyLimitWording();
    }

    /// <summary>
    /// Speaks the target level's name — or the generic wording when no level is aimed at —
    /// in the optimization checkboxes, their hints and the details bar.
    /// </summary>
    private void ApplyLimitWording()
    {
        var aims = LiteVersionPlan.AimsAtTarget(_project, _bridgeHonorsTargetRank == true);
        // Set before the LimitText calls below, since they read it through TargetRankText. Null
        // selects the generic wording.
        _limitRankText = aims ? RankText(LiteVersionPlan.RankName(_project.LiteVersion!.TargetRank)) : null;
        PhysBoneTrimCheck.Content = LimitText("Upload_PhysBoneTrimCheck", "Upload_PhysBoneTrimCheckTargetFormat");
        PhysBoneTrimHint.Text = LimitText("Upload_PhysBoneTrimHint", "Upload_PhysBoneTrimHintTargetFormat");
        SkinnedMeshMergeCheck.Content = LimitText("Upload_SkinnedMeshMergeCheck", "Upload_SkinnedMeshMergeCheckTargetFormat");
        SkinnedMeshMergeHint.Text = LimitText("Upload_SkinnedMeshMergeHint", "Upload_SkinnedMeshMergeHintTargetFormat");
        AudioVariantTrimHint.Text = LimitText("Upload_AudioVariantTrimHint", "Upload_AudioVariantTrimHintTargetFormat");
        SocketBudgetHint.Text = LimitText("Upload_SocketBudgetHint", "Upload_SocketBudgetHintTargetFormat");
        OffAtRestHint.Text = LimitText("Upload_OffAtRestHint", "Upload_OffAtRestHintTargetFormat");
        // An empty message is paired with a closed bar so no blank bar shows.
        DetailsLiteBar.Message = aims ? _strings.Format("Upload_LiteDetailsFormat", _limitRankText!) : string.Empty;
        DetailsLiteBar.IsOpen = aims;
    }

    /// <summary>
    /// Shows the upload's own "before and after" from the <c>--perf</c> steps: the rank
    /// verdict, a note for each optimization step that reported a summary, what the run
    /// changed (<c>--optimizations</c>), and the stat grid. Steps that didn't report are
    /// left out quietly.
    /// </summary>
    private void ShowPerfReadout(
        BridgePerfReadout? perf,
        string? optimizations,
        BridgeDecimationSummary? decimation,
        BridgePhysBoneTrimSummary? physBoneTrim,
        BridgeSkinnedMeshMergeSummary? skinnedMeshMerge,
        BridgeLegacyDpsLightsSummary? legacyDpsLights,
        BridgeAudioVariantTrimSummary? audioVariantTrim,
        BridgeSocketBudgetSummary? socketBudget,
        BridgeOffAtRestSummary? offAtRest,
        BridgeParticleBudgetSummary? particleBudget)
    {
        // A readout with neither snapshot is treated the same as no readout at all.
        if (perf is null || (perf.Before is null && perf.After is null))
        {
            PerfExpander.Visibility = Visibility.Collapsed;
            // Nothing was measured: no verdict and no notes that lean on it.
            DoneRankVerdict.Visibility = Visibility.Collapsed;
            DonePinnedByNote.Visibility = Visibility.Collapsed;
            DoneNoLeverNote.Visibility = Visibility.Collapsed;
            return;
        }

        // The lead sentence's verdict, then its pinned-by note below it.
        var improved = ShowRankVerdict(perf);
        // The particle-budget flag tells the pinned-by note whether the particle step reported.
        ShowPinnedBy(perf.After, improved, particleBudget is not null);

        PerfExpander.Visibility = Visibility.Visible;
        // Stay open when the rank didn't improve, or when the project's Lite target rank wasn't
        // reached; Reached returning null (no after rank) leaves it closed unless nothing
        // improved.
        PerfExpander.IsExpanded = !improved || (_project.LiteVersion is { } liteVersion
            && LiteVersionPlan.Reached(liteVersion.TargetRank, perf.After?.Rank) is false);

        // The "optimizing is off" note shows only when it is off.
        PerfOffNote.Visibility = _project.OptimizeOnUpload ? Visibility.Collapsed : Visibility.Visible;

        // The decimation note, plus the entries that weren't held and the triangles they cut.
        var projected = decimation?.Entries?.Where(e => e.Allocated < e.Before).ToList() ?? new();
        // Entries that weren't held were decimated to help the PhysBone/skin limit; their cut
        // triangles are summed here. Example: two such entries cutting 1,200 and 800 give 2,000.
        long decimatedForPhysSkin = projected.Sum(e => (long)e.Before - e.Allocated);
        // What remains of the ineligible triangles after those cuts, clamped at zero. Example:
        // 3,000 ineligible minus 2,000 cut gives 1,000; 1,500 minus 2,000 gives 0, not -500. With
        // no decimation summary this is 0.
        long physSkinFixedTriangles = decimation is null
            ? 0
            : Math.Max(0, decimation.IneligibleTriangles - decimatedForPhysSkin);
        PerfDecimationNote.Text = Say(RankReachReadout.DecimationNote(decimation, perf.After, physSkinFixedTriangles));
        if (projected.Count > 0)
        {
            PerfDecimationNote.Text += " " + _strings.Format(
                "Upload_PerfDecimationHeldFormat",
                string.Join(", ", projected.Select(e => ScenePathSegments.Leaf(e.Path))),
                decimatedForPhysSkin.ToString("N0", CultureInfo.CurrentCulture));
        }
        // Visibility follows the summary, not the text, so a reported decimation always shows its
        // note.
        PerfDecimationNote.Visibility = decimation is null ? Visibility.Collapsed : Visibility.Visible;

        PerfPhysBoneTrimNote.Text = PhysBoneTrimText(physBoneTrim);
        PerfPhysBoneTrimNote.Visibility = physBoneTrim is null ? Visibility.Collapsed : Visibility.Visible;

        PerfSkinnedMeshMergeNote.Text = SkinnedMeshMergeText(skinnedMeshMerge);
        PerfSkinnedMeshMergeNote.Visibility = skinnedMeshMerge is null ? Visibility.Collapsed : Visibility.Visible;

        PerfLegacyDpsLightsNote.Text = LegacyDpsLightsText(legacyDpsLights);
        PerfLegacyDpsLightsNote.Visibility = legacyDpsLights is null ? Visibility.Collapsed : Visibility.Visible;

        PerfAudioVariantTrimNote.Text = AudioVariantTrimText(audioVariantTrim);
        PerfAudioVariantTrimNote.Visibility = audioVariantTrim is null ? Visibility.Collapsed : Visibility.Visible;

        PerfSocketBudgetNote.Text = SocketBudgetText(socketBudget);
        PerfSocketBudgetNote.Visibility = socketBudget is null ? Visibility.Collapsed : Visibility.Visible;

        PerfOffAtRestNote.Text = OffAtRestText(offAtRest, skinnedMeshMerge, particleBudget);
        PerfOffAtRestNote.Visibility = offAtRest is null ? Visibility.Collapsed : Visibility.Visible;
        PerfParticleBudgetNote.Text = particleBudget is null
            ? string.Empty
            : Sentences(Say(ParticleBudgetReadout.Sentences(particleBudget)), AtPoorLimitText(particleBudget.AtPoorLimit));
        // Unlike the other notes, this one hides by empty text, which also covers a summary whose
        // sentences all come out empty.
        PerfParticleBudgetNote.Visibility = PerfParticleBudgetNote.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

        ShowAttachSummary(optimizations);

        // The grid is rebuilt from scratch on every call, so repeated readouts don't stack rows.
        PerfGrid.Children.Clear();
        PerfGrid.RowDefinitions.Clear();
        PerfGrid.ColumnDefinitions.Clear();
        // Column 0 sizes to the labels; the before and after columns split the rest evenly.
        PerfGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
        PerfGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        PerfGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        AddPerfRow(string.Empty, _strings["Upload_PerfBefore"], _strings["Upload_PerfAfter"], header: true);
        AddPerfRow(_strings["Upload_PerfRank"], RankText(perf.Before?.Rank), RankText(perf.After?.Rank), header: false);
        AddPerfRow(_strings["Upload_PerfTriangles"], Count(perf.Before?.Triangles), Count(perf.After?.Triangles), header: false);
        AddPerfRow(_strings["Upload_PerfTextureMemory"], Megabytes(perf.Before?.TextureMemoryMB), Megabytes(perf.After?.TextureMemoryMB), header: false);
        AddPerfRow(_strings["Upload_PerfMaterialSlots"], Count(perf.Before?.MaterialSlots), Count(perf.After?.MaterialSlots), header: false);
        AddPerfRow(_strings["Upload_PerfSkinnedMeshes"], Count(perf.Before?.SkinnedMeshes), Count(perf.After?.SkinnedMeshes), header: false);
        AddPerfRow(_strings["Upload_PerfPhysBones"], Count(perf.Before?.PhysBoneComponents), Count(perf.After?.PhysBoneComponents), header: false);
    }

    /// <summary>
    /// Fills <see cref="DoneRankVerdict"/> from <paramref name="perf"/>'s own before/after
    /// rank pair: improved, worse, already at the top rank, still at the same rank — or just
    /// the final rank when there is no earlier rank to compare with.
    /// </summary>
    /// <returns>Whether the rank improved — carried into <see cref="ShowPinnedBy"/>.</returns>
    private bool ShowRankVerdict(BridgePerfReadout perf)
    {
        var afterRank = RankText(perf.After?.Rank);
        // No after rank means there is no verdict to give, and it counts as not improved.
        if (afterRank is null)
        {
            DoneRankVerdict.Visibility = Visibility.Collapsed;
            return false;
        }
        var beforeRank = RankText(perf.Before?.Rank);
        var beforeOrder = PerfStatTable.RankOrder(perf.Before?.Rank);
        var afterOrder = PerfStatTable.RankOrder(perf.After?.Rank);
        // Improved only when both orders are known and the after order is higher, so a missing
        // order never counts as improvement.
        var improved = beforeOrder is int b && afterOrder is int a && a > b;
        DoneRankVerdict.Text = beforeRank is null || beforeOrder is null || afterOrder is null
            // Nothing earlier to compare with: the final rank alone.
            ? _strings.Format("Upload_PerfVerdictFinalFormat", afterRank)
            : improved
                ? _strings.Format("Upload_PerfVerdictImprovedFormat", beforeRank, afterRank)
                : afterOrder < beforeOrder
                    ? _strings.Format("Upload_PerfVerdictWorseFormat", beforeRank, afterRank)
                    : afterOrder >= 3
                        ? _strings.Format("Upload_PerfVerdictAlreadyFormat", afterRank)
                        : _strings.Format("Upload_PerfVerdictStillFormat", afterRank);
        DoneRankVerdict.Visibility = Visibility.Visible;
        return improved;
    }

    /// <summary>
    /// The PhysBone trim note: what the trim did (with the target-rank wording when a
    /// target is aimed at), or that it wasn't needed. Returns empty when the step didn't
    /// report.
    /// </summary>
    private string PhysBoneTrimText(BridgePhysBoneTrimSummary? trim)
    {
        if (trim is null)
        {
            return string.Empty;
        }
        var atLimit = AtPoorLimitText(trim.AtPoorLimit);
        if (trim.NotNeeded)
        {
            // Not needed, but still say what sits at the limit when something does.
            return atLimit.Length != 0
                ? Sentences(_strings["Upload_PerfPhysBoneTrimAtLimitLead"], atLimit)
                : LimitText("Upload_PerfPhysBoneTrimNotNeeded", "Upload_PerfPhysBoneTrimNotNeededTargetFormat");
        }
        // What the trim actually did, then the bridge's warning as a separate clause.
        var ops = new List<string>();
        // Cross-parent and coerced merges are reported as one count.
        var merged = trim.CrossParentMerged + trim.CoercedMerged;
        if (merged > 0)
        {
            ops.Add(_strings.Format("Upload_PerfPhysBoneTrimOpMergedFormat", merged.ToString(CultureInfo.CurrentCulture)));
        }
        if (trim.CollidersPruned > 0)
        {
            ops.Add(_strings.Format("Upload_PerfPhysBoneTrimOpCollidersFormat", trim.CollidersPruned.ToString(CultureInfo.CurrentCulture)));
        }
        if (trim.LeafTransformsPruned > 0)
        {
            ops.Add(_strings.Format("Upload_PerfPhysBoneTrimOpTipsFormat", trim.LeafTransformsPruned.ToString(CultureInfo.CurrentCulture)));
        }
        if (trim.ComponentsRemoved > 0)
        {
            ops.Add(_strings.Format("Upload_PerfPhysBoneTrimOpRemovedFormat", trim.ComponentsRemoved.ToString(CultureInfo.CurrentCulture)));
            // Dormant removals are listed only under a nonzero removal count; a null or zero count
            // adds nothing.
            if (trim.DormantRemoved is { } dormant and > 0)
            {
                ops.Add(_strings.Format("Upload_PerfPhysBoneTrimOpDormantFormat", dormant.ToString(CultureInfo.CurrentCulture)));
            }
        }
        // With no operations there is no action sentence, but a warning can still stand alone.
        var action = ops.Count > 0 ? LimitText("Upload_PerfPhysBoneTrimFormat", "Upload_PerfPhysBoneTrimTargetFormat", string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], ops)) : string.Empty;
        if (trim.Warning is { Length: > 0 } warning)
        {
            action = (action.Length > 0 ? action + " " : string.Empty)
                + _strings.Format("Upload_PerfPhysBoneTrimShortfallFormat", warning);
        }
        // After TELNELIN's own action sentence: what stayed unreachable, what the after
        // snapshot measured, and what sits at the limit.
        return Sentences(
            action,
            PhysBoneTrimUnreachableText(trim),
            PhysBoneTrimMeasuredText(trim),
            atLimit);
    }

    /// <summary>
    /// Names the stats the trim reported as unreachable, with the target-rank wording when
    /// a target is aimed at — empty when there are none.
    /// </summary>
    private string PhysBoneTrimUnreachableText(BridgePhysBoneTrimSummary trim)
    {
        var categories = PerfStatTable.AtPoorLimitCategories(trim.Unreachable);
        if (categories.Count == 0)
        {
            return string.Empty;
        }
        var names = string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], categories.Select(StatName));
        return TargetRankText is { } target
            ? _strings.Format("Upload_PerfPhysBoneTrimUnreachableTargetFormat", names, target)
            : _strings.Format("Upload_PerfPhysBoneTrimUnreachableFormat", names);
    }

    /// <summary>
    /// What the after measurement said: the final components, transforms and collision
    /// checks when all three were reported, then the over-trimmed stats and the stats whose
    /// prediction missed the measured count.
    /// </summary>
    private string PhysBoneTrimMeasuredText(BridgePhysBoneTrimSummary trim)
    {
        // All three finals must be present; a partial set prints none of them rather than a half
        // sentence.
        var final = trim is { FinalComponents: { } c, FinalTransforms: { } t, FinalCollisionChecks: { } k }
            ? _strings.Format(
                "Upload_PerfPhysBoneTrimMeasuredFormat",
                c.ToString("N0", CultureInfo.CurrentCulture),
                t.ToString("N0", CultureInfo.CurrentCulture),
                k.ToString("N0", CultureInfo.CurrentCulture))
            : string.Empty;

        var separator = _strings["Upload_PerfPhysBoneTrimOpSeparator"];
        var overTrimmed = PhysBoneTrimMeasurement.OverTrimmed(trim)
            .Select(miss => _strings.Format(
                "Upload_PerfPhysBoneTrimOverTrimmedItemFormat",
                miss.Surplus.ToString("N0", CultureInfo.CurrentCulture),
                StatName(miss.Category)))
            .ToList();
        var misses = PhysBoneTrimMeasurement.Undercounted(trim)
            .Select(miss => _strings.Format(
                "Upload_PerfPhysBoneTrimMissItemFormat",
                StatName(miss.Category),
                miss.Predicted.ToString("N0", CultureInfo.CurrentCulture),
                miss.Measured.ToString("N0", CultureInfo.CurrentCulture)))
            .ToList();

        // Sentences drops the empty parts, so the result can be empty when nothing was measured or
        // missed.
        return Sentences(
            final,
            overTrimmed.Count == 0 ? string.Empty : _strings.Format("Upload_PerfPhysBoneTrimOverTrimmedFormat", string.Join(separator, overTrimmed)),
            misses.Count == 0 ? string.Empty : _strings.Format("Upload_PerfPhysBoneTrimMissFormat", string.Join(separator, misses)));
    }

    /// <summary>
    /// Names the stats sitting at the poor (or, when a target is aimed at, the target)
    /// rank's limit, through <see cref="PerfStatTable.AtPoorLimitCategories"/> — empty when
    /// nothing is at the limit.
    /// </summary>
    private string AtPoorLimitText(IReadOnlyList<string> tokens)
    {
        var categories = PerfStatTable.AtPoorLimitCategories(tokens);
        if (categories.Count == 0)
        {
            return string.Empty;
        }
        var names = string.Join(_strings["Upload_PerfPhysBoneTrimOpSeparator"], categories.Select(StatName));
        return TargetRankText is { } target
            ? _strings.Format("Upload_PerfAtTargetLimitFormat", names, target)
            : _strings.Format("Upload_PerfAtPoorLimitFormat", names);
    }

    /// <summary>
    /// Picks <paramref name="targetFormatKey"/>'s wording when a target level is aimed at,
    /// <paramref name="poorKey"/>'s generic one otherwise; <paramref name="detail"/>, when
    /// given, is the first format argument of either.
    /// </summary>
    private string LimitText(string poorKey, string targetFormatKey, string? detail = null)
    {
        // The level word settled by ApplyLimitWording, read at render time.
        var target = TargetRankText;
        if (target is not null)
        {
            // Target formats take the detail as argument 0 and the rank word last, or the rank
            // word alone when there is no detail.
            return detail is null
                ? _strings.Format(targetFormatKey, target)
                : _strings.Format(targetFormatKey, detail, target);
        }
        // A generic key with no detail is used as plain text without formatting, so it may contain
        // literal braces.
        return detail is null ? _strings[poorKey] : _strings.Format(poorKey, detail);
    }

    /// <summary>
    /// The current level's friendly word — the string <see cref="LimitText"/> interpolates,
    /// settled by <see cref="ApplyLimitWording"/>.
    /// </summary>
    private string? TargetRankText => _limitRankText;

    /// <summary>
    /// Empty parts are skipped so no doubled spaces appear. With all parts empty the result is an
    /// empty string.
    /// </summary>
    private static string Sentences(params string[] parts)
        => string.Join(" ", parts.Where(part => part.Length > 0));
}
