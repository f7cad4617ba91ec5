/*
 * Switches the Studio rail between its category panels and runs the wardrobe flows behind the base
 * list and the wardrobe grid. SetCategory shows exactly one panel per rail tag, sends open and
 * close notices to the abilities and transform panels, and then recomputes the modify gate. Search
 * and checkbox changes are merged through the dispatcher into one rebuild of the filtered base
 * list and the grouped wardrobe list. A wardrobe tap either takes the item off, opens retexturing,
 * shows a refusal, or goes through compatibility, swap and piece choices before wearing. Removals
 * capture paired shapes before the take-off and relax them afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.ApplicationModel.Resources;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    private void SetCategory(ToggleButton button)
    {
        // The previous button is unchecked only when a different one was active. On the first call
        // _activeRailButton is null, so nothing is unchecked.
        bool categoryCloses = _activeRailButton is not null && _activeRailButton != button;
        if (categoryCloses) _activeRailButton!.IsChecked = false;
        // This must be read before _activeRailButton is replaced. It is false when the same button
        // is chosen again, which skips the click-picker and gizmo notifications at the end.
        bool categoryOpens = _activeRailButton != button;
        _activeRailButton = button;
        button.IsChecked = true;
        string tag = (string)button.Tag;
        // Any tag not listed here, "golive" included, falls through to the Go Live header text.
        PanelHeader.Text = UidText(tag switch
        {
            "base" => "Studio_RailBaseText",
            "wardrobe" => "Studio_RailWardrobeText",
            "style" => "Studio_RailStyleText",
            "morph" => "Studio_RailMorphText",
            "physics" => "Studio_RailPhysicsText",
            "equipped" => "Studio_RailEquippedText",
            "abilities" => "Studio_RailAbilitiesText",
            "transform" => "Studio_RailTransformText",
            "tryit" => "Studio_RailTryItText",
            _ => "Studio_RailGoLiveText",
        });
        // The Go Live rail icon and label use the on-hero brush while Go Live is the selected tag,
        // and the gold brush otherwise.
        SolidColorBrush goLiveBrush = ThemeSettings.Skin<SolidColorBrush>(
            Resources, tag == "golive" ? "StudioOnHeroBrush" : "StudioGoldBrush");
        RailGoLiveIcon.Foreground = goLiveBrush;
        RailGoLiveLabel.Foreground = goLiveBrush;
        // Both visibilities are captured before the panels are toggled. That way the close notices
        // below fire only for a panel that was actually showing.
        bool transformWasActive = TransformPanel.Visibility == Visibility.Visible;
        bool abilitiesWasActive = AbilitiesPanel.Visibility == Visibility.Visible;
        BasePanel.Visibility = tag == "base" ? Visibility.Visible : Visibility.Collapsed;
        WardrobePanel.Visibility = tag == "wardrobe" ? Visibility.Visible : Visibility.Collapsed;
        // PanelScroll is the inverse of WardrobePanel: it is visible for every tag except
        // "wardrobe".
        PanelScroll.Visibility = tag == "wardrobe" ? Visibility.Collapsed : Visibility.Visible;
        StylePanel.Visibility = tag == "style" ? Visibility.Visible : Visibility.Collapsed;
        MorphPanel.Visibility = tag == "morph" ? Visibility.Visible : Visibility.Collapsed;
        PhysicsPanel.Visibility = tag == "physics" ? Visibility.Visible : Visibility.Collapsed;
        EquippedPanel.Visibility = tag == "equipped" ? Visibility.Visible : Visibility.Collapsed;
        AbilitiesPanel.Visibility = tag == "abilities" ? Visibility.Visible : Visibility.Collapsed;
        TransformPanel.Visibility = tag == "transform" ? Visibility.Visible : Visibility.Collapsed;
        TryItPanel.Visibility = tag == "tryit" ? Visibility.Visible : Visibility.Collapsed;
        GoLivePanel.Visibility = tag == "golive" ? Visibility.Visible : Visibility.Collapsed;
        // Reselecting abilities calls OnPanelOpened again. OnPanelClosed is called only when
        // leaving a panel that was visible.
        if (tag == "abilities")
            Abilities.OnPanelOpened();
        else if (abilitiesWasActive)
            Abilities.OnPanelClosed();
        if (tag == "transform")
            Transform.OnPanelOpened();
        else if (transformWasActive)
            Transform.OnPanelClosed();
        // The Go Live panel is refreshed on every selection of its tag, including a repeat click.
        if (tag == "golive")
            RefreshGoLivePanel();
        if (categoryOpens)
        {
            _clickPicker.RailChanged(tag);
            SendGizmoChoice();
        }
        // The customize flag, modify gate and socket tips are recomputed on every call, even when
        // the category did not change.
        Vm.CustomizePanelActive = IsCustomizeCategory(tag);
        UpdateModifyGate();
        EvaluateSocketTips();
    }

    private void UpdateModifyGate()
    {
        // The customize set excludes "tryit" and "golive". For those two tags, and for any unknown
        // tag, gateMessage is null, which clears the disabled reasons.
        string category = ActiveCategoryKey;
        bool customize = category is "base" or "wardrobe" or "equipped" or "style" or "morph" or "physics"
            or "abilities" or "transform";
        string? gateMessage = customize ? Vm.ModifyWhyNot : null;
        // Worked cases: in test mode with "style" active, the bar opens with the test text and the
        // exit button. With "tryit", the bar stays closed whether busy or not. With "golive" while
        // busy, it opens with the loading text.
        ModifyGateBar.Message = _strings[Vm.TestModeActive ? "Studio_ModifyGateTestText" : "Studio_ModifyGateLoadingText"];
        ModifyGateExitTestButton.Visibility = Vm.TestModeActive ? Visibility.Visible : Visibility.Collapsed;
        ModifyGateBar.IsOpen = (customize || category == "golive") && (Vm.IsBusy || Vm.TestModeActive);
        DisabledReason.SetText(PanelHostGate, gateMessage);
        RefreshTransformToolbar();
        DisabledReason.SetText(WardrobePanel, gateMessage);
    }

    public void RefreshLibraryPanels()
    {
        // This does nothing when no avatar is selected.
        AvatarProject? project = Vm.SelectedAvatar;
        if (project is not null) SyncLibraryToProject(project.Id);
    }

    private void SyncLibraryToProject(Guid projectId)
    {
        Library.Load();
        // FirstOrDefault leaves the selection null if the project is not among the freshly loaded
        // avatars. The view rebuild is queued rather than run inline.
        Library.SelectedAvatar = Library.Avatars.FirstOrDefault(a => a.Id == projectId);
        ScheduleRebuildLibraryViews();

        Abilities.Load();
        Abilities.SelectedAvatar = Abilities.Avatars.FirstOrDefault(a => a.Id == projectId);

        Transform.Select(projectId);
    }

    private void ScheduleRebuildLibraryViews()
    {
        // Requests are merged: the flag stays set until the queued callback runs, so several
        // keystrokes made before the queue drains produce one rebuild.
        if (_libraryRebuildQueued) return;
        _libraryRebuildQueued = true;
        DispatcherQueue.TryEnqueue(() =>
        {
            // The flag is cleared before rebuilding, so a change made during the rebuild queues a
            // fresh one.
            _libraryRebuildQueued = false;
            RebuildLibraryViews();
        });
    }

    private void RebuildLibraryViews()
    {
        // When UiLifetime reports "studioWardrobe" as ended, the lists are left as they were.
        if (TELNELIN.App.Services.UiLifetime.App.Ended("studioWardrobe")) return;
        // Null search text counts as an empty filter, and surrounding whitespace is ignored.
        string baseFilter = BaseSearch.Text?.Trim() ?? string.Empty;
        FilteredBases.Clear();
        foreach (WardrobeAssetViewModel item in Library.Items.Where(i => ListsAsBase(i.Asset.Category) &&
                     i.MatchesSearch(baseFilter)))
            FilteredBases.Add(item);

        string filter = WardrobeSearch.Text?.Trim() ?? string.Empty;
        bool showIncompatible = ShowIncompatibleCheck.IsChecked == true;
        WardrobeGroups.Clear();
        // Applied items always stay listed. Other incompatible items appear only while the
        // checkbox is checked. Groups are ordered by the first key part, and the second part is
        // the string key for the group's display name.
        foreach (var group in Library.Items
                     .Where(i => ListsInWardrobe(i.Asset.Category) &&
                                 i.MatchesSearch(filter))
                     .Where(i => showIncompatible || i.IsApplied ||
                                 Library.EvaluateCompatibility(i) != OutfitCompatibility.Incompatible)
                     .GroupBy(LibraryPage.GroupKeyFor)
                     .OrderBy(g => g.Key.Item1))
        {
            // The group is materialized once, so the count shown in the header equals the rows
            // handed to the group. A group of 3 items formats its header with 3.
            var items = group.ToList();
            WardrobeGroups.Add(new StudioWardrobeGroup(
                string.Format(CultureInfo.CurrentCulture, _strings["Studio_GroupCountFormat"],
                    _strings[group.Key.Item2], items.Count),
                items));
        }
        // The empty placeholder shows when the search or compatibility filter leaves no groups.
        WardrobeEmpty.Visibility = WardrobeGroups.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The base list's rows: avatar bases.</summary>
    public static bool ListsAsBase(AssetCategory category) => category == AssetCategory.Base;

    /// <summary>The wardrobe grid's rows: what is worn on a base, and presets.</summary>
    public static bool ListsInWardrobe(AssetCategory category) => category.IsWearable() || category == AssetCategory.Preset;

    private void OnBaseSearchChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        => ScheduleRebuildLibraryViews();

    private void OnWardrobeSearchChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        => ScheduleRebuildLibraryViews();

    private void OnShowIncompatibleToggled(object sender, RoutedEventArgs e)
        => ScheduleRebuildLibraryViews();

    private async void OnWardrobeItemClick(object sender, ItemClickEventArgs e)
    {
        // The checks run in a fixed order: busy refusal, take-off of an applied item, retexture
        // when customize is offered, refusal when the item cannot be applied, and finally the wear
        // path.
        if (e.ClickedItem is not WardrobeAssetViewModel row) return;

        if (Library.IsBusy)
        {
            RecordWardrobeTapRefused("busy");
            return;
        }

        if (row.IsApplied)
        {
            // Tapping an applied item removes it through the abilities confirmation and
            // paired-shape handling. The operation wrapper gets the asset id.
            await TakeOffWithAbilitiesAsync(row, () => RunWardrobeOperationAsync(() => Library.RemoveOutfitAsync(row),
                row.Asset.Id));
            return;
        }

        if (row.CustomizeVisibility == Visibility.Visible)
        {
            await ShowRetextureDialogAsync(row.Asset);
            return;
        }

        if (row.ApplyVisibility != Visibility.Visible)
        {
            // The refusal bar is brought into view on a later dispatcher pass, after the refusal
            // has been shown.
            WardrobeTapRefusal refusal = Library.ShowTapRefusal(row);
            DispatcherQueue.TryEnqueue(WardrobeTapRefusedBar.StartBringIntoView);
            RecordWardrobeTapRefused("notWearable", refusal.ToString());
            return;
        }

        // Every later check uses the row returned here, not the tapped one.
        row = await Library.RankStaleAsync(row);

        // An incompatible item needs confirmation. Slugs that cannot be displayed fall back to the
        // unknown-base text.
        if (Library.EvaluateCompatibility(row) == OutfitCompatibility.Incompatible
            && !await ConfirmAsync(_strings["Wardrobe_IncompatibleDialogTitle"],
                string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_IncompatibleDialogBodyFormat"],
                    row.Name, Library.TargetSlugDisplay(row) ?? _strings["Wardrobe_UnknownBase"],
                    Library.BaseSlugDisplay() ?? _strings["Wardrobe_UnknownBase"]),
                _strings["Wardrobe_DialogApplyAnyway"]))
            return;

        IReadOnlyList<WardrobeAssetViewModel>? takeOff = await OfferSwapAsync(row);
        // Null means the swap dialog was cancelled or not shown. An empty list means nothing will
        // be taken off.
        if (takeOff is null) return;

        // By default a single null piece is worn and nothing is remembered. When a prefab choice
        // is needed, a cancel or an empty pick stops the wear. Otherwise the picked combo is worn
        // and an empty remember set is passed.
        IReadOnlyList<string?> pieces = [null];
        IReadOnlyCollection<string>? rememberWith = null;
        if (row.NeedsPrefabChoice)
        {
            (bool cancelled, List<string> combo) = await PickPiecesAsync(row, Array.Empty<string>());
            if (cancelled || combo.Count == 0) return;
            pieces = [.. combo];
            rememberWith = Array.Empty<string>();
        }

        await WearOutfitPiecesAsync(row, rememberWith, takeOff, pieces);
    }

    /// <summary>
    /// Only the first character of why is lowercased, so "Abc" is recorded as "abc". A null or
    /// empty why adds no "why" entry.
    /// </summary>
    private static void RecordWardrobeTapRefused(string reason, string? why = null)
    {
        var data = new Dictionary<string, string> { ["reason"] = reason };
        if (why is not null && why.Length > 0) data["why"] = char.ToLowerInvariant(why[0]) + why[1..];
        App.Services.GetRequiredService<TELNELIN.Core.Telemetry.ISessionJournal>().Record(
            TELNELIN.Core.Telemetry.JournalEventKind.Outcome, "WardrobeTapRefused", data);
    }

    private async Task<IReadOnlyList<WardrobeAssetViewModel>?> OfferSwapAsync(WardrobeAssetViewModel row)
    {
        IReadOnlyList<WardrobeAssetViewModel> worn = Library.FindSlotConflicts(row);
        // With no slot conflicts, an empty take-off list is returned and no dialog is shown.
        if (worn.Count == 0) return Array.Empty<WardrobeAssetViewModel>();

        string occupied = string.Join(", ", worn.Select(w => w.Name));
        IReadOnlyList<string> abilities = Library.AbilityNamesReferencing(worn);
        // When abilities reference the conflicting items, the abilities variant of the body names
        // them.
        string body = abilities.Count == 0
            ? _strings.Format("Wardrobe_SwapDialogBodyFormat", occupied, row.Name)
            : _strings.Format("Wardrobe_SwapDialogBodyAbilitiesFormat", occupied, row.Name,
                string.Join(", ", abilities));
        var dialog = new ContentDialog
        {
            Tag = "StudioSwapOffer",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings.Format("Wardrobe_SwapDialogTitleFormat", occupied, row.Name),
            PrimaryButtonText = _strings["Wardrobe_SwapDialogSwap"],
            SecondaryButtonText = _strings["Wardrobe_SwapDialogWearBoth"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
        };
        ContentDialogResult? result = await DialogGate.TryShowAsync(dialog);
        // Swap returns the conflicting rows to remove. Wear both returns an empty list. Cancel, or
        // a null result from DialogGate, returns null, which aborts the wear.
        return result switch
        {
            ContentDialogResult.Primary => worn,
            ContentDialogResult.Secondary => Array.Empty<WardrobeAssetViewModel>(),
            _ => null,
        };
    }

    private async Task<bool> TakeOffWithAbilitiesAsync(
        WardrobeAssetViewModel row, Func<Task> takeOff)
    {
        // Confirmation is asked only when abilities reference the row. The colorway note is added
        // only in that case, when the library promises the abilities come back.
        IReadOnlyList<string> referencing = Library.AbilityNamesReferencing(row);
        string body = string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_RemoveWithAbilitiesBodyFormat"],
            row.Name, string.Join(", ", referencing));
        if (referencing.Count > 0 && Library.PromisesAbilitiesBack(row))
            body += "\n\n" + _strings["Wardrobe_RemoveWithAbilitiesColorwayNote"];
        if (referencing.Count > 0
            && !await ConfirmAsync(_strings["Wardrobe_RemoveWithAbilitiesTitle"], body,
                _strings["Wardrobe_RemoveWithAbilitiesConfirm"]))
            return false;
        // Guid.Empty is used when no avatar is selected.
        Guid projectId = Library.SelectedAvatar?.Id ?? Guid.Empty;
        // Shapes are captured before removal, because they are read from the row's applied
        // instance paths.
        List<(WardrobeAssetViewModel Row, List<string> Shapes)> paired =
            await CapturePairedShapesAsync(projectId, [row]);
        try
        {
            await takeOff();
        }
        finally
        {
            if (referencing.Count > 0) Abilities.OnPanelOpened();
        }
        await RelaxPairedShapesAsync(projectId, paired);
        // This returns false only when the confirmation was declined.
        return true;
    }

    private async Task<WardrobeRollbackResult?> TakeOffCompileCulpritAsync(
        CompileCulprit culprit, IProgress<string> stage, bool grammarRan = false)
    {
        // When grammarRan is true, the call goes straight to the library, with no abilities
        // confirmation or shape handling.
        if (grammarRan) return await Library.TakeOffCompileCulpritAsync(culprit, stage);
        // The result is null when the culprit has no asset id, when no row matches it, or when the
        // user declines the confirmation, because result is then never assigned.
        if (culprit.AssetId is not { } id || Library.FindRow(id) is not { } row) return null;
        WardrobeRollbackResult? result = null;
        await TakeOffWithAbilitiesAsync(row, async () => result = await Library.TakeOffCompileCulpritAsync(
            culprit, stage));
        return result;
    }

    private async Task<List<(WardrobeAssetViewModel Row, List<string> Shapes)>> CapturePairedShapesAsync(
        Guid projectId, IReadOnlyList<WardrobeAssetViewModel> rows)
    {
        // Each row gets its own shape list. Shapes are merged across all its applied instance
        // paths, ordinally de-duplicated, and kept in first-seen order.
        var paired = new List<(WardrobeAssetViewModel Row, List<string> Shapes)>();
        foreach (WardrobeAssetViewModel row in rows)
        {
            var shapes = new List<string>();
            foreach (string path in Library.AppliedInstancePaths(row))
                foreach (string s in await Vm.Customize.CaptureOutfitPairedShapesAsync(projectId, path))
                    if (!shapes.Contains(s, StringComparer.Ordinal)) shapes.Add(s);
            paired.Add((row, shapes));
        }
        return paired;
    }

    private async Task RelaxPairedShapesAsync(
        Guid projectId, List<(WardrobeAssetViewModel Row, List<string> Shapes)> paired)
    {
        // Only rows with no applied instances left contribute shapes, so a row still worn
        // elsewhere keeps its shapes. Duplicates across rows are merged ordinally.
        List<string> candidates = paired.Where(p => Library.AppliedInstancePaths(p.Row).Count == 0)
            .SelectMany(p => p.Shapes).Distinct(StringComparer.Ordinal).ToList();
        if (candidates.Count > 0)
            await Vm.Customize.RelaxShapesAfterOutfitRemovalAsync(projectId, candidates);
    }

    private async void OnStudioApplyBaseClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: WardrobeAssetViewModel row }) return;
        // SDK2 bases are refused with an error dialog before ranking, confirmation or prefab
        // picking.
        if (row.IsLegacySdk2Base)
        {
            await DialogGate.TryShowAsync(WardrobeErrorDialog(
                new WardrobeException(WardrobeError.LegacySdk2Base, "'" + row.Name + "' is a VRChat SDK2 avatar", null)));
            return;
        }

        row = await Library.RankStaleAsync(row);
        if (!await ConfirmBaseWithNoAvatarAsync(row))
            return;

        (bool cancelled, BaseVersionRow? baseVersion) = await PickPrefabIfNeededAsync(row);
        // Cancelling the prefab pick stops the apply. Otherwise the chosen version supplies both
        // the prefab and package paths.
        if (cancelled) return;

        await ApplyBaseFromStudioAsync(row, baseVersion!.PrefabPath, baseVersion.PackagePath);
    }

    private async Task<bool> ConfirmBaseWithNoAvatarAsync(WardrobeAssetViewModel row)
    {
        // A base that has an avatar proceeds with no dialog.
        if (!row.HasNoAvatar) return true;

        // The default button is Close, and only the primary "try anyway" button counts as
        // proceeding. A dialog that is not shown reads as cancel.
        bool proceed = await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "StudioBaseNoAvatar",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_NoAvatarDialogTitle"],
            Content = new TextBlock
            {
                Text = string.Format(CultureInfo.CurrentCulture,
                    _strings["Wardrobe_NoAvatarDialogBodyFormat"], row.Name),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = _strings["Wardrobe_NoAvatarTryAnyway"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;

        // The answer is journaled either way, tagged with the "setUp" moment.
        App.Services.GetRequiredService<ISessionJournal>().Record(
            JournalEventKind.Outcome, "BaseNoAvatarWarned",
            new Dictionary<string, string> { ["when"] = "setUp", ["answer"] = proceed ? "tryAnyway" : "cancel" });
        return proceed;
    }
}
