/*
 * Drives the test, sync and publish side of the studio page: it mirrors the transform gizmo state
 * onto the toolbar toggles, sends ability edits, runs test mode and its menu items, and keeps the
 * Publish panel's readiness rows and upload gate current. An upload first settles any blueprint id
 * the project shares with others, then shows the wizard, copies the saved upload fields back onto
 * the held project and raises at most one follow-up event. The compile-help handlers each build an
 * offer for the culprit Unity named, ask through a dialog and record both the question and the
 * answer in the session journal. The lighting handlers share _lightingColorTarget, so the chip
 * last chosen decides which colour the wheel picker edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Input;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.UI;
using UIButton = Microsoft.UI.Xaml.Controls.Button;
using UICheckBox = Microsoft.UI.Xaml.Controls.CheckBox;
using UIComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using UITextBox = Microsoft.UI.Xaml.Controls.TextBox;
using UIToggleButton = Microsoft.UI.Xaml.Controls.Primitives.ToggleButton;
using WinRT.Interop;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Sets the toolbar toggles from Transform, letting an active modal operation win over the
    /// stored choice, so a Rotate modal checks Rotate even while GizmoMode is Move.
    /// </summary>
    private void MirrorGizmoChoice()
    {
        ViewportModalStatus? modal = Transform.ModalStatus;
        // A null modal gives a null Kind, and any kind other than Move, Rotate or Scale also falls
        // back to the stored GizmoMode.
        BridgeGizmoMode mode = modal?.Kind switch
        {
            BridgeModalKind.Move => BridgeGizmoMode.Move,
            BridgeModalKind.Rotate => BridgeGizmoMode.Rotate,
            BridgeModalKind.Scale => BridgeGizmoMode.Scale,
            _ => Transform.GizmoMode,
        };
        // At most one of the five mode buttons ends up checked; a mode such as None leaves all
        // five unchecked.
        TransformModeMoveButton.IsChecked = mode == BridgeGizmoMode.Move;
        TransformModeRotateButton.IsChecked = mode == BridgeGizmoMode.Rotate;
        TransformModeScaleButton.IsChecked = mode == BridgeGizmoMode.Scale;
        TransformModeAllButton.IsChecked = mode == BridgeGizmoMode.All;
        TransformSurfaceButton.IsChecked = mode == BridgeGizmoMode.Surface;

        // The modal's space overrides the stored space only while a modal exists; with no modal
        // the stored GizmoSpace is used.
        BridgeGizmoSpace space = modal?.Space ?? Transform.GizmoSpace;
        TransformSpaceLocalButton.IsChecked = space == BridgeGizmoSpace.Local;
        TransformSpaceWorldButton.IsChecked = space == BridgeGizmoSpace.World;

        // Any pivot other than Center is shown as the origin item, so the two menu items are
        // always opposite.
        bool centre = Transform.GizmoPivot == BridgeGizmoPivot.Center;
        TransformPivotCenterItem.IsChecked = centre;
        TransformPivotOriginItem.IsChecked = !centre;
        // The pivot button shows the same text as whichever menu item is checked.
        TransformPivotButtonText.Text = centre
            ? TransformPivotCenterItem.Text
            : TransformPivotOriginItem.Text;
    }

    private void RefreshModalReadout()
    {
        TransformModalReadout.Visibility = Transform.ModalVisibility;
        TransformModalReadoutText.Text = Transform.ModalReadoutText;
    }

    /// <summary>
    /// The chosen mode is sent only while the transform category is active; in any other category
    /// None goes out instead, while space, surface options and pivot are still sent as stored. The
    /// call is not awaited and is handed to FireAndForget under the "viewport gizmo" label.
    /// </summary>
    private void SendGizmoChoice() => FireAndForgetExtensions.FireAndForget(Vm.SetViewportGizmoAsync(ActiveCategoryKey == "transform" ? Transform.GizmoMode : BridgeGizmoMode.None, Transform.GizmoSpace, Transform.SurfaceOptions, Transform.GizmoPivot), "viewport gizmo");

    /// <summary>
    /// Sends every edit made since the last save to Unity.
    /// </summary>
    private async void OnAbilitySyncClicked(object sender, RoutedEventArgs e)
    {
        // The transform commit and the ability sync share this try, so a failure in either ends in
        // the same error dialog.
        try
        {
            // Send the pending movement too, so it travels with the sync.
            if (Transform.DirtyVisibility == Visibility.Visible)
            {
                // A pending transform is committed first, so it goes out even when no ability edit
                // is waiting.
                Transform.Commit();
            }

            // With no unsynced abilities this returns early, but the finally block below still
            // refreshes the Publish panel.
            if (Abilities.DirtyVisibility != Visibility.Visible)
                return;

            await Abilities.SyncAsync();
        }
        catch (Exception exception)
        {
            // The exception is shown to the user rather than rethrown, since this is an async void
            // click handler.
            await ShowAbilityErrorAsync(exception);
        }
        finally
        {
            // Runs on success, early return and failure alike; the refresh is skipped once the app
            // lifetime reports "goLivePanel" ended, or while the panel is hidden.
            if (!UiLifetime.App.Ended("goLivePanel") && GoLivePanel.Visibility == Visibility.Visible)
            {
                RefreshGoLivePanel();
            }
        }
    }

    /// <summary>
    /// Shows nothing once the app lifetime reports "abilityError" ended; otherwise the text comes
    /// from Abilities.DescribeError and the dialog result is ignored.
    /// </summary>
    private async Task ShowAbilityErrorAsync(Exception exception)
    {
        if (UiLifetime.App.Ended("abilityError"))
            return;

        var dialog = new ContentDialog
        {
            Tag = "StudioAbilityError",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Abilities_ErrorDialogTitle"],
            Content = new TextBlock
            {
                Text = Abilities.DescribeError(exception),
                TextWrapping = TextWrapping.Wrap,
            },
            CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
        };

        // The dialog goes through DialogGate rather than calling ShowAsync directly, like every
        // other dialog on this page.
        await DialogGate.TryShowAsync(dialog);
    }

    private async void OnEnterTestClicked(object sender, RoutedEventArgs e)
    {
        await EnterTestModeAsync();
    }

    private async Task EnterTestModeAsync()
    {
        // Called before the view model call and not undone here, whether or not entering test mode
        // then succeeds.
        Viewport.PushResolution();
        try
        {
            await Vm.EnterTestModeAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded by the filter, so a cancelled start raises no error dialog
            // and propagates to the caller.
            await ShowAbilityErrorAsync(ex);
        }
    }

    private async void OnExitTestClicked(object sender, RoutedEventArgs e)
    {
        await Vm.ExitTestModeAsync();
    }

    private void OnCancelTestStartClicked(object sender, RoutedEventArgs e)
    {
        Vm.CancelTestStart();
    }

    private void OnTestStartFindInWardrobeClicked(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the view model names the wardrobe item tied to the failed test
        // start.
        if (Vm.TestStartWardrobeItem is not { } item)
            return;

        // Builds search text for the item from the library's asset id and name pairs; a null
        // result means no search can find it.
        var search = MissingFilesCopy.WardrobeSearchFor(
            item,
            Library.Items.Select(i => (i.Asset.Id, i.Name)));
        if (search is null)
        {
            // With nothing to search for, the item is cleared instead of switching views.
            Vm.TestStartWardrobeItem = null;
            return;
        }

        // Switches to the wardrobe rail first, then fills the search box with the derived text.
        SetCategory(RailWardrobe);
        WardrobeSearch.Text = search;
    }

    private async void OnStopPlayModeClicked(object sender, RoutedEventArgs e)
    {
        // Any failure while stopping play mode is swallowed, so the click never ends in an error.
        try
        {
            await Vm.StopPlayModeAsync();
        }
        catch (Exception)
        {
            // Stop is non-critical
        }
    }

    private void OnTestSubMenuClicked(object sender, RoutedEventArgs e)
    {
        // The menu item comes from the clicked element's DataContext, which the item template
        // supplies; any other sender or context is ignored.
        if (sender is FrameworkElement fe && fe.DataContext is TestMenuItemViewModel item)
            Vm.ToggleSubMenu(item);
    }

    private async void OnTestToggleClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is TestMenuItemViewModel item)
        {
            // Raises the tour event only at the TryToggle step, and before the toggle is fired.
            if (_tourStep == OnboardingTourStep.TryToggle)
                TourToggleTried?.Invoke(this, EventArgs.Empty);
            await Vm.FireToggleAsync(item);
        }
    }

    private async void OnTestButtonClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is TestMenuItemViewModel item)
        {
            await Vm.FireButtonAsync(item);
        }
    }

    private void OnTestRadialChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is TestMenuItemViewModel item)
        {
            // Hands over the slider's new value without awaiting anything, so every value change
            // is queued synchronously.
            Vm.QueueRadial(item, e.NewValue);
        }
    }

    private async void OnTestRadialCloseClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Failures while closing the radial are swallowed, the same way as stopping play mode.
            if (sender is FrameworkElement fe && fe.DataContext is TestMenuItemViewModel item)
            {
                await Vm.CloseRadialAsync(item);
            }
        }
        catch (Exception)
        {
            // Radial close is non-critical
        }
    }

    /// <summary>
    /// The Publish panel's readiness rows: whether the abilities are applied on the avatar, and
    /// whether they fit the parameter budget; then the upload gate.
    /// </summary>
    private void RefreshGoLivePanel()
    {
        // Abilities count as unsynced while their dirty marker is visible; this one flag drives
        // the sync row and the apply button.
        var unsynced = Abilities.DirtyVisibility == Visibility.Visible;
        ReadySyncIcon.Glyph = unsynced ? WarningGlyph : ReadyGlyph;
        ReadySyncText.Text = _strings[unsynced ? "Studio_GoLiveSyncPending" : "Studio_GoLiveSyncReady"];
        // The budget row shows a warning whenever the abilities are over budget, whatever their
        // sync state.
        ReadyBudgetIcon.Glyph = Abilities.IsOverBudget ? WarningGlyph : ReadyGlyph;
        ReadyBudgetText.Text = Abilities.BudgetText;
        // Apply is enabled only when there is something to sync and the view model allows changes.
        GoLiveApplyButton.IsEnabled = unsynced && Vm.CanModify;
        // The upload gate is rebuilt last, as it also reads the dirty state of abilities and
        // transforms.
        UpdateUploadGate();
    }

    /// <summary>Enables Upload only when nothing stops it, and says what does otherwise.</summary>
    private void UpdateUploadGate()
    {
        // StudioWhyNot.Upload weighs four facts: a base asset on the selected avatar, the modify
        // block, and unapplied abilities or transforms. ReasonText.Of turns the result into
        // localized text, or null when nothing blocks the upload.
        var whyNot = ReasonText.Of(StudioWhyNot.Upload(
            hasBase: Vm.SelectedAvatar?.BaseAssetId is not null,
            modify: Vm.ModifyBlock,
            abilitiesUnapplied: Abilities.DirtyVisibility == Visibility.Visible,
            transformsUnapplied: Transform.DirtyVisibility == Visibility.Visible), _strings);
        // A null reason enables the button and collapses the note; any reason disables it and
        // shows that text.
        UploadButton.IsEnabled = whyNot is null;
        UploadGateNote.Text = whyNot ?? string.Empty;
        UploadGateNote.Visibility = whyNot is null ? Visibility.Collapsed : Visibility.Visible;
        // The disabled-reason helper gets the same text, or null once the button is enabled.
        DisabledReason.SetText(UploadButton, whyNot);
    }

    /// <summary>
    /// The two icon glyphs used for the ready and warning states of the readiness rows.
    /// </summary>
    private const string ReadyGlyph = "\uE73E";
    private const string WarningGlyph = "\uE7BA";

    private void OnUploadClicked(object sender, RoutedEventArgs e)
    {
        // The wizard task is not awaited and is passed to FireAndForget with the "upload wizard"
        // label.
        FireAndForgetExtensions.FireAndForget(RunUploadWizardAsync(), "upload wizard");
    }

    /// <summary>Opens the Publish panel and, when the upload button is enabled,
    /// the upload wizard. Tour arrivals call this.</summary>
    internal async Task OpenUploadWizardWhenReadyAsync()
    {
        // Opens the Publish rail first, then relies on whatever enabled state the upload button
        // has when checked.
        SetCategory(RailGoLive);
        if (UploadButton.IsEnabled)
            await RunUploadWizardAsync();
    }

    /// <summary>
    /// Wizard finished and asked for a Lite version of the project.
    /// </summary>
    internal event EventHandler<LiteVersionRequest>? LiteVersionRequested;

    /// <summary>
    /// Wizard finished and asked to update the Lite version with this id.
    /// </summary>
    internal event EventHandler<Guid>? LiteVersionUpdateRequested;

    /// <summary>Wizard finished and asked for the project with this id to be
    /// removed from the library.</summary>
    internal event EventHandler<Guid>? DeleteProjectRequested;

    private async Task RunUploadWizardAsync()
    {
        // Without a selected avatar there is nothing to upload, so the wizard never opens.
        AvatarProject? project = Vm.SelectedAvatar;
        if (project is null)
            return;

        // A false answer means the user cancelled or dismissed the shared-blueprint question, so
        // no wizard is shown.
        if (!await AnswerSharedBlueprintAsync(project))
            return;

        // Services are resolved from the app container each time the wizard opens.
        var dialog = new UploadWizardDialog(
            App.Services.GetRequiredService<IAvatarUploadService>(),
            App.Services.GetRequiredService<IUnityBridgeClient>(),
            App.Services.GetRequiredService<IUnityEditorHost>(),
            _strings,
            App.Services.GetRequiredService<IUploadSettingsService>(),
            App.Services.GetRequiredService<IAssetRepository>(),
            project)
        {
            XamlRoot = XamlRoot,
        };

        // The dialog result is ignored; what the wizard did is read from its properties
        // afterwards.
        await DialogGate.TryShowAsync(dialog);

        // The repository is the source of truth: the dialog writes there, but the
        // `project` reference held here would still be the pre-upload record.
        if (dialog.Uploaded)
        {
            // If the repository no longer has the project, the held record keeps its old upload
            // fields.
            var saved = App.Services.GetRequiredService<IAvatarProjectRepository>()
                .Find(project.Id);
            if (saved is not null)
            {
                project.BlueprintId = saved.BlueprintId;
                project.UploadName = saved.UploadName;
                project.UploadDescription = saved.UploadDescription;
                project.UploadVisibility = saved.UploadVisibility;
                project.UploadThumbnailPath = saved.UploadThumbnailPath;
                project.LastUploadedAt = saved.LastUploadedAt;
                project.UploadBuildFingerprint = saved.UploadBuildFingerprint;
                project.UpdatedAt = saved.UpdatedAt;
            }
        }

        if (dialog.Uploaded)
        {
            // Thumbnails are refreshed only after a successful upload, and after the saved fields
            // have been copied.
            await Vm.RefreshThumbnailsAfterUploadAsync();
        }

        // The panel is refreshed whether or not an upload happened.
        RefreshGoLivePanel();

        // At most one event fires, checked in order: a Lite request with its rank, then a Lite
        // update for an id, then deletion of the project.
        if (dialog.LiteRequest is { } rank)
        {
            LiteVersionRequested?.Invoke(this, new LiteVersionRequest(
                project.Id, project.Name, rank, dialog.ReachedRank));
        }
        else if (dialog.LiteUpdateRequest is { } liteId)
        {
            LiteVersionUpdateRequested?.Invoke(this, liteId);
        }
        else if (dialog.DeleteLiteRequested)
        {
            DeleteProjectRequested?.Invoke(this, project.Id);
        }
    }

    /// <summary>
    /// Names shared blueprint ids and lets the creator keep updating instead.
    /// Returns false when the upload is cancelled.
    /// </summary>
    private async Task<bool> AnswerSharedBlueprintAsync(AvatarProject project)
    {
        // Find returns null when the project shares no blueprint id, and the upload then goes
        // ahead without asking.
        var shared = App.Services.GetRequiredService<ISharedBlueprintService>();
        var question = shared.Find(project);
        if (question is null)
            return true;

        // The other projects' names are joined with a localized separator for both message lines.
        var names = string.Join(
            _strings["Studio_SharedBlueprintNameSeparator"],
            question.Others.Select(p => p.Name));
        var dialog = new ContentDialog
        {
            Tag = "StudioSharedBlueprint",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Studio_SharedBlueprintTitle"],
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock
                    {
                        // The singular message format is used when exactly one other project
                        // shares the id; otherwise the plural one.
                        Text = _strings.Format(
                            question.Others.Count == 1 ? "Studio_SharedBlueprintMessageFormat" : "Studio_SharedBlueprintManyMessageFormat",
                            project.Name, names),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    new TextBlock
                    {
                        Text = _strings.Format("Studio_SharedBlueprintNewHintFormat", names),
                        TextWrapping = TextWrapping.Wrap,
                        Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                    },
                },
            },
            PrimaryButtonText = _strings["Studio_SharedBlueprintKeep"],
            SecondaryButtonText = _strings["Studio_SharedBlueprintNew"],
            CloseButtonText = _strings["Upload_Cancel"],
            DefaultButton = ContentDialogButton.None,
        };

        // A null result, meaning the gate did not show the dialog, cancels; Primary keeps updating
        // the shared id; Secondary makes a new record; any other result is recorded as dismissed
        // and also cancels.
        switch (await DialogGate.TryShowAsync(dialog))
        {
            case null:
                return false;
            case ContentDialogResult.Primary:
                shared.KeepUpdating(project, question);
                return true;
            case ContentDialogResult.Secondary:
                // Making the new record is blocking I/O, so it runs off the UI thread.
                await Task.Run(() => shared.MakeNew(project, question));
                return true;
            default:
                shared.Dismissed(question);
                return false;
        }
    }

    // --- Compile help ---------------------------------------------------------
    //
    // Each button acts on the culprit Unity named and nothing else.

    private async void OnCompileRemoveClick(object sender, RoutedEventArgs e)
    {
        // A culprit Unity named gets its own removal; only when there is no removable culprit or
        // offer does the blanket removal below run.
        try
        {
            if (Vm.RemovableCompileCulprit is { } culprit
                && CompileCulpritCopy.Offer(_strings, culprit) is { } offer)
            {
                // Choice maps the offer and the answer (true, false or null) to an action; only
                // Remove runs the removal.
                var choice = CompileCulpritCopy.Choice(
                    offer,
                    await AskCompileCulpritAsync(offer, culprit, "start"));
                if (choice == CompileCulpritChoice.Remove)
                    await Vm.RemoveCompileCulpritAndRetryAsync();
                // Returns even when the user declines, so the blanket removal never follows a
                // named culprit.
                return;
            }

            // Unknown culprit: the blanket action, for a compiler message
            // this build does not parse.
            await Vm.RemoveEmbeddedPackagesAndRetryAsync();
        }
        catch (Exception ex)
        {
            // Any failure is shown in the status text rather than thrown from the async void
            // handler.
            Vm.StatusText = _strings.Format("Error_UnexpectedFormat", ex.Message);
        }
    }

    private async void OnCompileTakeOffClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Without a culprit to take off, or an offer for it, the click does nothing.
            if (Vm.TakeOffCompileCulprit is not { } taken
                || CompileCulpritCopy.Offer(_strings, taken) is not { } offer)
            {
                return;
            }

            var choice = CompileCulpritCopy.Choice(
                offer,
                await AskCompileCulpritAsync(offer, taken, "start"));
            if (choice == CompileCulpritChoice.TakeOffAndRemove)
            {
                // Passes the view model a delegate that forwards culprit and stage to
                // TakeOffCompileCulpritAsync, with false as its third argument.
                await Vm.TakeOffCompileCulpritAndRetryAsync(
                    (culprit, stage) => TakeOffCompileCulpritAsync(culprit, stage, false));
            }
        }
        catch (Exception ex)
        {
            Vm.StatusText = _strings.Format("Error_UnexpectedFormat", ex.Message);
        }
    }

    private void OnCompileShowClick(object sender, RoutedEventArgs e)
    {
        // The "start" tag marks this as the start flow in the journal entry.
        ShowCompileFolder(Vm.CompileFolderToShow, "start");
    }

    private async void OnCompileRepairClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The conditions short-circuit, so the dialog shows only when both a repairable
            // culprit and an offer exist, and the repair runs only for a RepairPackage choice.
            if (Vm.RepairableCompileCulprit is { } culprit
                && CompileCulpritCopy.Offer(_strings, culprit) is { } offer
                && CompileCulpritCopy.Choice(offer, await AskCompileCulpritAsync(offer, culprit, "start")) == CompileCulpritChoice.RepairPackage)
            {
                await Vm.RepairCompileCulpritAndRetryAsync();
            }
        }
        catch (Exception ex)
        {
            Vm.StatusText = _strings.Format("Error_UnexpectedFormat", ex.Message);
        }
    }

    /// <summary>
    /// Journals the question before the dialog and the answer after it; the answer is null when the
    /// gate did not show the dialog, true for Primary and false otherwise.
    /// </summary>
    private async Task<bool?> AskCompileCulpritAsync(CompileCulpritOffer offer, CompileCulprit culprit, string where)
    {
        var journal = App.Services.GetRequiredService<ISessionJournal>();
        journal.Record(JournalEventKind.Panel, "CompileCulpritAsked", new Dictionary<string, string>
        {
            ["where"] = where,
            ["culprit"] = culprit.Kind,
            ["removable"] = culprit.Removable ? "true" : "false",
            ["fix"] = CompileCulpritCopy.OfferToken(offer),
        });

        var dialog = new ContentDialog
        {
            Tag = "StudioCompileCulprit",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = offer.Title,
            Content = new TextBlock { Text = offer.Body, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = offer.CloseLabel,
            DefaultButton = ContentDialogButton.Close,
        };
        // Without a primary label the dialog has only Close, so the answer can only be false or
        // null.
        if (offer.PrimaryLabel is { } primary)
            dialog.PrimaryButtonText = primary;

        var result = await DialogGate.TryShowAsync(dialog);
        bool? answer = result is null ? null : result == ContentDialogResult.Primary;

        journal.Record(JournalEventKind.Panel, "CompileCulpritAnswered", new Dictionary<string, string>
        {
            ["where"] = where,
            ["answer"] = CompileCulpritCopy.AnswerToken(offer, answer),
        });
        return answer;
    }

    private static void ShowCompileFolder(string? path, string where)
    {
        // The folder is shown only when a path exists and revealing it succeeds; the journal
        // records the outcome either way.
        var shown = path is not null && ShellLauncher.TryRevealInExplorer(path);
        App.Services.GetRequiredService<ISessionJournal>().Record(JournalEventKind.Panel, "CompileCulpritShown", new Dictionary<string, string>
        {
            ["where"] = where,
            ["shown"] = shown ? "true" : "false",
        });
    }

    /// <summary>
    /// The retry flow's counterpart of the start-flow buttons above: Unity named a
    /// project part, so the retry panel offers its own fix as a panel-local action.
    /// Returns true when the fix ran and the retry did not fail.
    /// </summary>
    private async Task<bool> OfferWardrobeCompileCulpritAsync(CompileCulprit culprit, CompileCulpritOffer offer, Guid? takesOff)
    {
        // This dialog sets its XamlRoot here, like the other dialogs on this page.
        var merge = new ContentDialog
        {
            Tag = "StudioCompileImportMerge",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = takesOff is null ? "Import the piece into this avatar?" : "Import the piece anyway?",
            Content = new TextBlock
            {
                Text = (takesOff is null ? "The piece is " : "This compile problem comes from the piece being imported. The piece is ")
                    + "made of materials that look the same as materials already on this avatar. Let Unity work out, one by one, which of the two sets of "
                    + "materials is used where, and keep the avatar's materials on anything it cannot work out? The avatar's own materials are then "
                    + "changed, and the set of materials this copy creates grows."
                    + (takesOff is null ? " The add can be undone afterwards." : " The set that was taken off is put back afterwards."),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = takesOff is null ? "Try again and import" : "Try again and import the piece",
            SecondaryButtonText = "Cancel",
        };

        // Only the Primary button continues; Cancel, a dialog the gate did not show, or an ended
        // "wardrobeCompileImportMerge" lifetime all return false.
        if (await DialogGate.TryShowAsync(merge) != ContentDialogResult.Primary
            || UiLifetime.App.Ended("wardrobeCompileImportMerge"))
        {
            return false;
        }

        // The retry title comes from the offer, and the label falls back to RetryLabel when the
        // offer has no primary label. Both branches of the work delegate merge materials; the
        // take-off case also passes the id to ArrangeMergeAsync.
        return await Vm.RetryCompileCulpritAsync(
            offer.Title,
            offer.PrimaryLabel ?? CompileCulpritCopy.RetryLabel(_strings, culprit),
            progress => takesOff is { } oldestId
                ? WardrobeRollback.ArrangeMergeAsync(culprit, oldestId, mergeMaterials: true, progress)
                : VrcwUnityState.EnsureSafetyOptionsAsync(progress, mergeMaterials: true));
    }

    private async void OnPreviewRetryClick(object sender, RoutedEventArgs e)
    {
        try
        {
            await Vm.RetryPreviewAsync();
        }
        catch (Exception ex)
        {
            // A failed preview retry ends up in the status text rather than in a dialog.
            Vm.StatusText = _strings.Format("Error_UnexpectedFormat", ex.Message);
        }
    }

    private async void OnPresetClick(object sender, RoutedEventArgs e)
    {
        // The toggle visuals change before the preset is applied, so they stay set even if
        // applying fails.
        SetPresetVisual((UIToggleButton)sender);
        // "face" and "feet" map to their presets; any other tag, including null, gives FullBody.
        await Vm.ApplyPresetAsync(((UIToggleButton)sender).Tag switch
        {
            "face" => BridgeViewportPreset.Face,
            "feet" => BridgeViewportPreset.Feet,
            _ => BridgeViewportPreset.FullBody,
        });
    }

    /// <summary>
    /// Keeps a single checked preset by hand: it unchecks the previous button and re-checks this
    /// one, so clicking the active preset again leaves it checked.
    /// </summary>
    private void SetPresetVisual(UIToggleButton button)
    {
        if (_activePresetButton is not null && _activePresetButton != button)
            _activePresetButton.IsChecked = false;
        _activePresetButton = button;
        button.IsChecked = true;
    }

    /// <summary>
    /// Only an explicit true turns the turntable on; an indeterminate or null state counts as off.
    /// </summary>
    private void OnTurntableToggled(object sender, RoutedEventArgs e) { Vm.TurntableOn = TurntableToggle.IsChecked == true; }

    private void OnLightingPresetClick(object sender, RoutedEventArgs e)
    {
        // Buttons without a Guid tag are ignored.
        if (sender is UIButton button && button.Tag is Guid id)
            Vm.SelectLightingPreset(id);
    }

    private void OnBackdropSwatchClick(object sender, RoutedEventArgs e)
    {
        if (sender is UIButton button && button.Tag is string hex)
        {
            // Picking a swatch also moves the picker to the background, so it is seeded with the
            // new backdrop colour.
            Vm.SelectBackdropSwatch(hex);
            SetLightingColorTarget(LightingColorTarget.Background);
        }
    }

    private void OnLightingColorChipClick(object sender, RoutedEventArgs e)
    {
        // The chip's string tag must parse as a LightingColorTarget; chips with any other tag are
        // ignored.
        if (sender is UIToggleButton button
            && button.Tag is string tag
            && Enum.TryParse<LightingColorTarget>(tag, out var target))
        {
            SetLightingColorTarget(target);
        }
    }

    private void SetLightingColorTarget(LightingColorTarget target)
    {
        // Stores the target that OnLightingColorEdited reads, checks only its chip and seeds the
        // picker with that target's current colour; Background is also the fallback arm.
        _lightingColorTarget = target;
        LightingColorBackgroundChip.IsChecked = target == LightingColorTarget.Background;
        LightingColorKeyChip.IsChecked = target == LightingColorTarget.Key;
        LightingColorSkyChip.IsChecked = target == LightingColorTarget.Sky;
        LightingColorGroundChip.IsChecked = target == LightingColorTarget.Ground;
        LightingColorPicker.Seed(target switch
        {
            LightingColorTarget.Key => Vm.LightKeyColor,
            LightingColorTarget.Sky => Vm.LightAmbientSky,
            LightingColorTarget.Ground => Vm.LightAmbientGround,
            _ => Vm.BackdropColor,
        });
    }

    private void OnLightingColorEdited(WheelColorPicker _, Color color)
    {
        // Key, sky and ground are set directly on the view model, while the background goes
        // through PreviewBackdropColor.
        switch (_lightingColorTarget)
        {
            case LightingColorTarget.Key:
                Vm.LightKeyColor = color;
                break;
            case LightingColorTarget.Sky:
                Vm.LightAmbientSky = color;
                break;
            case LightingColorTarget.Ground:
                Vm.LightAmbientGround = color;
                break;
            default:
                Vm.PreviewBackdropColor(color);
                break;
        }
    }

    private void OnLightingEditOpening(object sender, object e)
    {
        // Each time the editor opens it starts on Background when the background row is visible,
        // and on Key otherwise.
        SetLightingColorTarget(Vm.LightBackgroundVisibility == Visibility.Visible
            ? LightingColorTarget.Background
            : LightingColorTarget.Key);
    }
}
