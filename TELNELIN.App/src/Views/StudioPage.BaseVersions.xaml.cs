using System.ComponentModel;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Wardrobe;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.Windows.ApplicationModel.Resources;

namespace TELNELIN.App.Views;

/// <summary>First viewport session.</summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Install the on-disk package <paramref name="row"/> as the avatar's base: ask for
    /// the scene root (several-root packages), install, re-resolve the row, ask the
    /// prefab only when several virtual models share the root — the picker and its
    /// fail-stop copy belong to Installers now (one home for every install path), so
    /// this no longer duplicates either — then run the install and sync the stage.
    /// </summary>
    private async Task ApplyBaseFromStudioAsync(WardrobeAssetViewModel row, string? prefabPath, string? packagePath)
    {
        // The scene root is asked before anything is installed, so cancelling here leaves the
        // avatar untouched.
        var (cancelled, sceneRoot) = await PickSceneRootIfNeededAsync(row);
        if (cancelled) return;
        // This starts empty so that a wardrobe operation that fails before returning a list takes
        // the no-sweep path below instead of a second scene-root prompt.
        IReadOnlyList<string> listed = Array.Empty<string>();
        await RunWardrobeOperationAsync(async () =>
        {
            await Library.ApplyBaseAsync(row, prefabPath, sceneRoot, packagePath);
        });
        // An empty list means no attach sweep ran, so nothing new needs a scene root and only the
        // stage is re-synced.
        if (listed.Count == 0)
        {
            // No attach sweep (not-editable, or nothing on the avatar qualified): the
            // byte-identical cached re-apply of the just-installed base rebuilds nothing,
            // but still reconciles the Materials card with the cached preview.
            await SyncStageToBaseAsync();
            return;
        }
        // The sweep may have moved the avatar onto a newly imported catalog package: offer
        // its scene roots, and install the row the avatar actually wears now — the row this
        // flow started from may have left the list entirely.
        var fresh = Library.FindRow(row.Asset.Id) ?? row;
        (cancelled, sceneRoot) = await PickSceneRootIfNeededAsync(fresh, listed);
        if (cancelled) return;
        await RunWardrobeOperationAsync(() => Library.ApplyBaseAsync(
            fresh, prefabPath, sceneRoot, packagePath));
        await SyncStageToBaseAsync();
    }

    /// <summary>The base card's change-version button. The version set: one independent package per AMELT
    /// catalog variant, or one edition per MUSTDUPE duplication package. Clicking the attached
    /// base's own version keeps the avatar as it is. Why the menu won't even open is settled on
    /// every card by the opening handler (the DescribeBaseCard shape) — no blame, no lock icon.</summary>
    private async void OnStudioChooseVersionClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // The menu item's Tag is stamped with the card's row when the menu opens. An untagged
            // sender, or a row without a detection, has nothing to offer versions from.
            if (sender is not FrameworkElement { Tag: WardrobeAssetViewModel stale } || stale.Asset.Detection is null)
            {
                return;
            }
            // Rank with the avatar's weights and package records first, so exactly the
            // card the user clicked is the one acted on.
            var row = await Library.RankStaleAsync(stale);
            // Detection is read again from the ranked row, because ranking can return a different
            // row than the one clicked.
            var detection = row.Asset.Detection;
            if (detection is null || !await ConfirmBaseWithNoAvatarAsync(row))
            {
                return;
            }
            // `selected` below is an index into this list and may be -1 when nothing is
            // preselected.
            var editions = BaseVersionChoices.Editions(detection);
            // The avatar's RECORD decides which edition is current — in the scene it sits
            // boxed whatever the selection, and the truth is the switch's own record.
            // No trustworthy record: the preselection rule.
            var selected = row.IsCurrentBase && Vm.SelectedAvatar is { } avatar
                && Library.CurrentBaseEdition(avatar.Id) is var (recordedPrefab, recordedPackage)
                    ? BaseVersionChoices.PreselectedEdition(editions, detection, recordedPrefab, recordedPackage)
                    : BaseVersionChoices.Preselected(
                        editions, detection, package => Library.RecordedBasePackage(row, package));
            // The chosen row is used only when the dialog was confirmed, so `chosen` is default
            // only on the cancelled path.
            var (cancelled, chosen) = await ShowVersionPickerAsync(row, detection, editions, selected);
            if (cancelled) return;
            // Only the avatar's attached base switches edition in place. Every other row goes
            // through the full install.
            if (row.IsCurrentBase && row.AvatarHasBase)
            {
                // The avatar's own edition: no install — a package switch keeps the held
                // package's own materials and puts the others in the scene beside it (the
                // MUSTDUPE model).
                await SwitchBaseEditionAsync(row, chosen, selected >= 0 && selected < editions.Count ? editions[selected].PackagePath : null);
                return;
            }
            await ApplyBaseFromStudioAsync(row, chosen.PrefabPath, chosen.PackagePath);
        }
        catch (Exception ex)
        {
            // A shared handler must record, never rethrow — a git-tracked avatar whose project
            // folder rewrite is refused (a read-only attribute) would otherwise tear straight
            // through the click. The locked-file case is handled in the service; this is the net
            // for anything else that lands here.
            App.Services.GetRequiredService<ISessionJournal>()
                .Record(JournalEventKind.Error, "ChooseVersionFailed",
                    new Dictionary<string, string> { ["error"] = ex.GetType().Name });
        }
    }

    /// <summary>Edition switch preview → limits + consent → realign.</summary>
    private async Task SwitchBaseEditionAsync(WardrobeAssetViewModel row, BaseVersionRow pick, string? heldPackage)
    {
        EditionPreview? preview = null;
        // The preview stays null when the wardrobe operation fails, and then no dialog is shown.
        await RunWardrobeOperationAsync(async () => preview = await Library.PlanEditionSwitchAsync(row, pick));
        if (preview is null) return;
        var edition = EditionLossCopy.EditionName(pick, row.Name);
        // Crossing into another package switches that package's own materials — the held
        // ones stay in the scene beside them, undo-able.
        var package = pick.PackagePath;
        // The comparison is ordinal, so paths that differ only in case count as a package switch.
        // A pick with no package is never a package switch.
        var packageSwitch = package is not null
            && !string.Equals(package, heldPackage, StringComparison.Ordinal);
        // A non-null Loss means the preview was measured. Its IsEmpty decides whether the user is
        // asked at all.
        if (preview.Loss is { } loss)
        {
            // Nothing gated (every swap kept) asks no question — the switch is clean.
            if (!loss.IsEmpty && !await ConfirmEditionSwitchAsync(
                    edition, EditionLossCopy.Lines(_strings, EditionLossCopy.Items(_strings, loss)), packageSwitch))
                return;
        }
        // The preview could not be measured: the consent's limit lines are omitted (it must
        // never cite invented numbers), but the package move stays a real cost and still
        // asks. Refusing to ask at all left the user with no way to step off the base.
        else if (!await ConfirmEditionSwitchAsync(edition, null, packageSwitch)) return;
        // Both outcomes are written inside the realign callback and read after it, so they stay
        // null if the operation throws or is skipped.
        RestoreResult? switched = null;
        RestoreResult? stoppedHalfWay = null;
        var projectId = Vm.SelectedAvatar?.Id ?? Guid.Empty;
        await StageRealign.FollowingAsync(
            () => RunWardrobeOperationAsync(async () =>
            {
                // The commit runs only after consent, inside the realign, so the history edge
                // brackets exactly the committed switch.
                // Cancel/Confirm (D014): a switch that stopped half way is handed back before
                // its error is rethrown, so the panels still reload what it changed.
                // Never split counts (a switch is atomic) and never embed strings in
                // services — that is what the one-string catalog and the seam are for.
                switched = await Library.SwitchBaseEditionAsync(row, pick, halfWay => stoppedHalfWay = halfWay);
            }),
            () => StageRealign.EditionSwitchReload(switched, stoppedHalfWay),
            outcome => OnProjectRestored(new ProjectRestoredEventArgs(projectId, outcome)));
        // A null outcome means the commit never completed. Nothing is reported, and there is no
        // drop dialog.
        if (switched is null || Vm.SelectedAvatar is null) return;
        History.ReportOutcome(switched);
        // Columns the two author sets disagree on: a UNION — their disagreement is inside.
        var unlisted = EditionLossCopy.Unlisted(_strings, switched.Dropped, preview.Loss);
        // The undo runs only when the user presses the dialog's primary button. Closing the dialog
        // keeps the switch.
        if (unlisted is { Count: > 0 } && await ShowEditionDroppedAsync(
                edition, EditionLossCopy.Lines(_strings, unlisted), packageSwitch))
            // Apply gated is exactly the one-click undo the dialog promised.
            History.RunGated(redo: false);
    }

    /// <summary>Asks before an edition switch: the measured limit lines when the preview had
    /// them, else the unpreviewed note, plus the package undo line on a package switch.</summary>
    private async Task<bool> ConfirmEditionSwitchAsync(string edition, IReadOnlyList<string>? lines, bool packageSwitch)
    {
        // When the preview could not be measured, `lines` is null and the body shows only the
        // unpreviewed note, never limit figures.
        var body = new StackPanel { Spacing = 8 };
        body.Children.Add(new TextBlock
        {
            Text = lines is null
                ? _strings["Studio_EditionSwitchUnpreviewedBody"]
                : _strings.Format("Studio_EditionSwitchConfirmBody", edition),
            TextWrapping = TextWrapping.Wrap,
        });
        foreach (var line in lines ?? Array.Empty<string>())
            body.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap });
        AddPackageUndoLine(body, packageSwitch);
        var confirm = new ContentDialog
        {
            Tag = "StudioEditionSwitchConfirm",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings.Format("Studio_EditionSwitchConfirmTitle", edition),
            PrimaryButtonText = _strings["Studio_EditionSwitchConfirmPrimary"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
            Content = body,
        };
        // Only the primary button counts as consent. Close is the default, so Enter or Escape
        // cancels the switch.
        return await DialogGate.TryShowAsync(confirm) == ContentDialogResult.Primary;
    }

    private void AddPackageUndoLine(StackPanel body, bool packageSwitch)
    {
        if (packageSwitch)
            body.Children.Add(new TextBlock { Text = _strings["Studio_EditionSwitchPackageUndo"], TextWrapping = TextWrapping.Wrap });
    }

    /// <summary>Names what the switch dropped; the primary button undoes it.</summary>
    private async Task<bool> ShowEditionDroppedAsync(string edition, IReadOnlyList<string> lines, bool packageSwitch)
    {
        var body = new StackPanel { Spacing = 8 };
        body.Children.Add(new TextBlock
        {
            Text = _strings.Format("Studio_EditionDroppedBody", edition),
            TextWrapping = TextWrapping.Wrap,
        });
        foreach (var line in lines)
            body.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap });
        AddPackageUndoLine(body, packageSwitch);
        var note = new ContentDialog
        {
            Tag = "StudioEditionSwitchNote",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Studio_EditionDroppedTitle"],
            PrimaryButtonText = _strings["Studio_EditionDroppedUndo"],
            CloseButtonText = _strings["Studio_EditionDroppedOk"],
            DefaultButton = ContentDialogButton.Close,
            Content = body,
        };
        // Only the primary button returns true. Close is the default here too, so dismissing the
        // dialog never triggers the undo.
        return await DialogGate.TryShowAsync(note) == ContentDialogResult.Primary;
    }

    private void OnBaseCardMenuOpening(object sender, object e)
    {
        // The row is taken from the flyout target's DataContext, and the menu items are re-stamped
        // with it on every open.
        if (sender is not MenuFlyout { Target: { DataContext: WardrobeAssetViewModel row } target } menu)
            return;
        // The avatar and the why-not settle HERE on every open — the flyout is built once and
        // reused, so a stamp applied only in the template can race the open.
        foreach (var item in menu.Items)
        {
            // The click handler reads this Tag, so it must point at the card that opened the menu.
            item.Tag = row;
            DisabledReason.SetText(item, row.ChooseVersionWhyNot);
        }
    }

    private async Task<(bool Cancelled, string? SceneRoot)> PickSceneRootIfNeededAsync(
        WardrobeAssetViewModel row, IReadOnlyList<string>? listed = null)
    {
        // With no list passed and no multi-root package, the picker is skipped and a null root
        // means "no choice needed".
        if (listed is null && !row.NeedsSceneRootChoice) return (false, null);
        // The install imports exactly its detected GameObject roots (StructuralSource), so
        // the importer's root list is the menu by construction — add nothing the install
        // cannot import (the old menu appended the project's single auto root).
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            MaxHeight = 280,
            ItemsSource = (listed ?? row.Asset.Detection!.CandidateSceneRoots.ToList()).Select(root => new TextBlock
            {
                Text = SceneRootPaths.Label(root),
                Tag = root,
                TextTrimming = TextTrimming.CharacterEllipsis,
            }).ToList(),
        };
        AutomationProperties.SetAutomationId(list, "SceneRootPickList");
        // Dialog lists select via SelectedIndex for the same view-switch reason as the
        // validation tray (a dialog's controls keep their last view too); no index chosen = the first root.
        list.SelectedIndex = 0;
        var dialog = new ContentDialog
        {
            Tag = "StudioSceneRootPicker",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_SceneRootDialogTitle"],
            PrimaryButtonText = _strings["Wardrobe_PrefabDialogChoose"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = _strings["Wardrobe_SceneRootDialogHint"], TextWrapping = TextWrapping.Wrap },
                    list,
                },
            },
        };
        // Any result other than primary, including a dismissal, counts as a cancel. A confirmed
        // dialog with no selected item yields a null root, not a cancel.
        return await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary
            ? (true, null)
            : (false, (list.SelectedItem as FrameworkElement)?.Tag as string);
    }

    private async void OnStudioRemoveBaseClicked(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: WardrobeAssetViewModel row }
            || Library.SelectedAvatar is not { } avatar) return;
        // Name which outfits the avatar loses for good (the honest cost), not the dependency
        // edges — those are repairable.
        var losing = Library.AbilityNamesLosingOutfitsWithBase();
        // The current culture is passed because these strings are user-facing copy.
        var body = string.Format(System.Globalization.CultureInfo.CurrentCulture, _strings["Wardrobe_RemoveBaseBodyFormat"], row.Name, avatar.Name);
        // The abilities line is appended only when some outfits would be lost, so a base with
        // nothing at stake shows the plain body.
        if (losing.Count > 0)
            body += "\n\n" + string.Format(System.Globalization.CultureInfo.CurrentCulture, _strings["Wardrobe_RemoveBaseAbilitiesFormat"], string.Join(", ", losing));
        if (!await ConfirmAsync(_strings["Wardrobe_RemoveBaseDialogTitle"], body, _strings["Wardrobe_RemoveBaseConfirm"]))
            return;
        // The stage is re-synced even if the removal operation reported a failure, so the preview
        // matches whatever state the library now holds.
        await RunWardrobeOperationAsync(() => Library.RemoveBaseAsync(row));
        await SyncStageToBaseAsync();
    }

    private async void OnImportPairedMaterialsClicked(object sender, RoutedEventArgs e) =>
    await RunWardrobeOperationAsync(Library.ImportPairedMaterialsAsync);

    private async void OnUndoAttachClicked(object sender, RoutedEventArgs e) =>
    await RunWardrobeOperationAsync(Library.UndoAttachAsync);

    /// <summary>What a TRACKED avatar's base install needs around the worker call.</summary>
    private async Task SyncStageToBaseAsync(bool rootReplaced = false)
    {
        // The transform and ability cards are told first so they re-read the base before the
        // preview rebuild.
        if (Vm.SelectedAvatar is { } avatar)
        {
            Transform.NotifyBaseChanged(avatar.Id);
            Abilities.NotifyBaseChanged(avatar.Id);
        }
        // A new base can supply a rig; resolve it before the 3D preview's rebuild so the
        // auto camera frames the new character.
        Viewport.PushResolution();
        // `rootReplaced` is passed through to the preview sync and defaults to false.
        await Vm.SyncPreviewToSelectedAsync(rootReplaced);
        // The selected avatar is read again after the await, because the selection can change
        // while the preview syncs.
        if (Vm.SelectedAvatar is { } settled)
        {
            RefreshStageHeader(settled);
        }
    }

    private async Task<(bool Cancelled, BaseVersionRow Chosen)> PickPrefabIfNeededAsync(WardrobeAssetViewModel row)
    {
        // `none` is the default value of the BaseVersionRow struct. It is returned uncancelled
        // when there are no versions to choose from.
        BaseVersionRow none = default;
        if (row.Asset.Detection is null || BaseVersionChoices.For(row.Asset.Detection) is not { Count: > 0 } choices)
            return (false, none);
        // The dropdown opens on the recorded edition, else the base the avatar wears, not on
        // the highest catalog market.
        return await ShowVersionPickerAsync(row, row.Asset.Detection, choices,
            BaseVersionChoices.Preselected(choices, row.Asset.Detection, package => Library.RecordedBasePackage(row, package)));
    }

    /// <summary>
    /// The version set's edition dropdown + preselection rule, shared by Install's
    /// picker and change-version. Nothing preselected when the detection carries no
    /// catalog prefab. ComboBox, not RadioButtons: the editions are ordinary picks of
    /// one selection, and every card shows the same chooser shape.
    /// </summary>
    private async Task<(bool Cancelled, BaseVersionRow Chosen)> ShowVersionPickerAsync(
        WardrobeAssetViewModel row, DetectionResult detection, IReadOnlyList<BaseVersionRow> choices, int selected)
    {
        BaseVersionRow none = default;
        // Wearables list their candidates differently (PrefabCandidatePresenter.ListItem).
        var wearable = row.Asset.Category.IsWearable();
        var items = new List<FrameworkElement>();
        foreach (var candidate in choices)
        {
            // A package path makes the package the listed identity, because prefab file names can
            // repeat across sibling packages.
            var item = candidate.PackagePath is { } package
                // A package's prefab FILE name repeats across sibling packages; the picker's
                // PACK can't — it carries the identity and install result.
                ? PrefabCandidatePresenter.PackageListItem(
                    _strings, detection, candidate.PrefabPath, package, wearable, Resources)
                : PrefabCandidatePresenter.ListItem(
                    _strings, detection, candidate.PrefabPath, wearable, Resources);
            // The Tag carries the row back out of the dialog's result.
            item.Tag = candidate;
            items.Add(item);
        }
        var list = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            MaxHeight = 280,
            ItemsSource = items,
        };
        AutomationProperties.SetAutomationId(list, "VariantPickList");
        // Dialog lists select via SelectedIndex for the same view-switch reason as the
        // validation tray (a dialog's ListView keeps its last view too): `selected`, else
        // the detected base — or the build still worn when the detection named nothing.
        list.SelectedIndex = selected;
        var dialog = new ContentDialog
        {
            Tag = "StudioVariantPicker",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_PrefabDialogTitle"],
            PrimaryButtonText = _strings["Wardrobe_PrefabDialogChoose"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = _strings["Wardrobe_PrefabDialogHint"], TextWrapping = TextWrapping.Wrap },
                    list,
                },
            },
        };
        // A confirmed dialog with nothing selected falls back to `none` rather than counting as a
        // cancel.
        return await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary
            ? (true, none)
            : (false, (list.SelectedItem as FrameworkElement)?.Tag as BaseVersionRow ?? none);
    }

}
