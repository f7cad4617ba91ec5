using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.News;
using TELNELIN.Core.Samples;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;
using TELNELIN.Core.Upload;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;
using Windows.UI.Core;
using DispatcherQueueTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;
using UpdateWork = TELNELIN.App.ViewModels.ShellWhyNot.UpdateWork;
using WinUI = Microsoft.UI;
using Xaml = Microsoft.UI.Xaml;

namespace TELNELIN.App.Views;

public sealed partial class AppShell : Page, ITitleBarHost
{
    private readonly ILocalizedStrings _strings;
    private readonly IUpdateService _updates;
    private readonly ISessionJournal _journal;
    private readonly IStoreNavigator _storeNavigator;
    private readonly IImportIntakeService _intake;
    private readonly IImportItemRepository _importItems;
    private readonly OnboardingTourController _tour;
    private StudioPage? _studio;
    private StoreHubPage? _store;
    private LibraryPage? _library;
    private FeedbackPage? _feedback;
    private Window? _window;
    private readonly HomePage _home = new();
    private TitleBarRegionKeeper? _dragRegion;

    /// <summary>A News post is waiting to open on its own once the shell is quiet.</summary>
    private bool _newsAutoOpenPending;

    /// <summary>Set while an avatar is opening so a second click can't start a second open.
    /// The id says WHICH one — a click on a different avatar while this one loads is refused with a message
    /// that names the avatar that's still coming up, not silently swallowed.</summary>
    private Guid? _avatarOpenInFlightId;

    /// <summary>Where the library's Back returns: home by default; the workspace's library
    /// button sets this and shows the library from inside the workspace, so Back comes home.</summary>
    private bool _libraryBackToStudio;

    private readonly IBundleLaunchInbox _bundleInbox;
    private readonly IProblemReporter _problems;
    private readonly EditorStartupStatus _startupStatus;
    private readonly PostApplyNotices _postApplyNotices;
    private readonly OpenProjectTracker _openProject;
    private readonly IProblemContact _contact;
    private ProblemReport? _shownProblem;
    private IReadOnlyList<PostApplyNotice> _shownPostApply = Array.Empty<PostApplyNotice>();
    private ProblemContactOffer? _shownContact;
    private DispatcherQueueTimer? _contactWaitTimer;
    private DispatcherQueueTimer? _contactCloseTimer;
    private bool _startupSequenceDone;
    private bool _drainingBundles;
    private UpdateToastAction _updateToastAction;
    private bool _restartAfterUpdate;

    /// <summary>What the update toast is busy with right now; <c>null</c> when nothing is in flight.</summary>
    private UpdateWork? _updateWork;

    private DispatcherQueueTimer? _reviewToastTimer;
    private bool _screenshotBusy;
    private string? _lastScreenshotPath;
    private DispatcherQueueTimer? _screenshotBannerTimer;
    private bool _closeConfirmOpen;

    private double _zoomPercent = 100;

    /// <summary>Each titlebar overlay's in-flight hide animation, so reopening one mid-fade doesn't race its
    /// own close.</summary>
    private readonly Dictionary<UIElement, Storyboard> _overlayHides = new();

    public AppShell()
    {
        this.InitializeComponent();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _updates = App.Services.GetRequiredService<IUpdateService>();
        _journal = App.Services.GetRequiredService<ISessionJournal>();
        RefreshContactSend();
        _journal.Record(JournalEventKind.Lifecycle, "AppLaunched");
        _home.AvatarOpened += OnAvatarOpened;
        // This returns null when no project is active. Home then treats the workspace as free.
        _home.ActiveProjectStatus = () => _studio?.ActiveProjectId is { } id
            ? (id, _studio.ActiveProjectName ?? string.Empty, _studio.IsProjectLoading)
            : null;
        // With no workspace yet there's nothing to close, so a finished task is returned.
        _home.CloseActiveProjectAsync = () => _studio?.CloseProjectAsync() ?? Task.CompletedTask;
        _home.ShowProjectLoadingDialogAsync = ShowProjectLoadingDialogAsync;
        _home.StoreRequested += (_, _) => ShowStore();
        _home.LibraryRequested += (_, _) => ShowLibrary();
        _home.FeedbackRequested += (_, _) => ShowFeedback();
        _home.SettingsRequested += (_, _) => ShowAppSettings();
        SettingsOverlay.CloseRequested += (_, _) => HideAppSettings();
        _home.NewsRequested += (_, _) => ShowNews();
        NewsOverlay.CloseRequested += (_, _) => HideNews();
        // Nothing opens the overlay, so nothing else would tell the library its read state changed.
        NewsOverlay.ReadChanged += (_, _) => _home.RefreshNewsDot();
        _home.UpgradeRequested += (_, _) => ShowPurchase();
        SettingsOverlay.UpgradeRequested += (_, _) => ShowPurchase();
        SettingsOverlay.ManageSubscriptionRequested += (_, url) => ShowPortal(url);
        PurchaseOverlay.CloseRequested += (_, _) => HidePurchase();
        SettingsOverlay.ZoomChanged += (_, _) => ZoomPercent = SettingsOverlay.ZoomPercent;
        ZoomPercent = SettingsOverlay.ZoomPercent;
        SettingsOverlay.TextSizeChanged += (_, _) => FontSize = SettingsOverlay.TextSize;
        FontSize = SettingsOverlay.TextSize;
        SettingsOverlay.ViewportFrameRateChanged += (_, _) =>
            _studio?.ApplyViewportFrameRate(SettingsOverlay.ViewportFrameRate);
        // Home is the resting view from the first frame.
        ViewHost.Content = _home;

        _storeNavigator = App.Services.GetRequiredService<IStoreNavigator>();
        _storeNavigator.NavigationRequested += OnStoreNavigationRequested;

        _bundleInbox = App.Services.GetRequiredService<IBundleLaunchInbox>();
        _bundleInbox.Enqueued += OnBundleEnqueued;
        _updates.Changed += OnUpdatesChanged;
        // Surface any already-downloaded package, and check in the background.
        _ = ShowUpdateBannerAsync();
        _intake = App.Services.GetRequiredService<IImportIntakeService>();
        _importItems = App.Services.GetRequiredService<IImportItemRepository>();
        _intake.ItemChanged += OnIntakeItemChanged;
        // Items already waiting at launch get the same debounced toast as ones arriving later.
        if (_importItems.GetPending().Any(NeedsManualReview))
        {
            ScheduleReviewToast();
        }
        _problems = App.Services.GetRequiredService<IProblemReporter>();
        _problems.OfferChanged += OnProblemOfferChanged;
        RefreshProblemToast();
        _contact = App.Services.GetRequiredService<IProblemContact>();
        _contact.Changed += OnContactOfferChanged;
        RefreshContactToast();
        _startupStatus = App.Services.GetRequiredService<EditorStartupStatus>();
        _startupStatus.DialogChanged += OnUnityDialogChanged;
        RefreshUnityDialogToast();
        _postApplyNotices = App.Services.GetRequiredService<PostApplyNotices>();
        _postApplyNotices.Changed += OnPostApplyNoticesChanged;
        _openProject = App.Services.GetRequiredService<OpenProjectTracker>();
        _openProject.Changed += OnPostApplyNoticesChanged;
        RefreshPostApplyToast();
        Loaded += OnLoadedFirstRun;
        SettingsOverlay.TourRequested += OnTourRequestedFromSettings;
        _tour = new OnboardingTourController(
            _home,
            ShowHome,
            ShowLibrary,
            () => _library,
            App.Services.GetRequiredService<ISampleAvatarService>(),
            _journal);
        // The static Current is what TryAutoOpenNews reads to hold News back while the tour runs.
        OnboardingTourController.Current = _tour;
    }

    /// <summary>The startup sequence once the window is up: a rebuilt catalog, the privacy ask, the onboarding
    /// offer and News, in that order — then anything a launch queued.</summary>
    private async void OnLoadedFirstRun(object sender, RoutedEventArgs e)
    {
        var settings = App.Services.GetRequiredService<IAppSettingsService>();
        await ReportDatabaseRecoveryAsync();
        // Privacy prompt first if it hasn't been asked yet (crash reports are the user's choice, and
        // nothing may be sent before they answer).
        if (!settings.Current.PrivacyPromptSeen)
        {
            // A dismissed or refused prompt leaves PrivacyPromptSeen false, so the prompt comes
            // back on the next launch.
            await ShowPrivacyPromptAsync(settings);
        }
        // Then the onboarding wizard's offer.
        if (!settings.Current.OnboardingWizardSeen)
        {
            await OfferOnboardingTourAsync(settings);
        }
        // FirstLaunchHandled is written here, before the News step. The News step gets firstLaunch
        // from the value read before the write, so on a first launch the current posts are only
        // marked heard.
        var firstLaunch = !settings.Current.FirstLaunchHandled;
        if (firstLaunch)
        {
            settings.Update(s => s with
            {
                FirstLaunchHandled = true,
                LibraryPrimingStartedAt = DateTimeOffset.UtcNow,
            });
        }
        await PrepareNewsAutoOpenAsync(settings, firstLaunch);
        // The flag is set only after every startup prompt has finished. Bundles enqueued before
        // this point wait in the inbox, and the drain right after picks them up.
        _startupSequenceDone = true;
        // The library is the front door now, so whatever a launch queued shows up over it.
        await DrainBundleInboxAsync();
    }

    private void OnUnityDialogChanged(object? sender, string? token)
    {
        // Status events can come from other threads. The refresh is marshalled to the UI thread
        // before it touches the banner.
        DispatcherQueue.TryEnqueue(RefreshUnityDialogToast);
    }

    private void RefreshUnityDialogToast()
    {
        var token = _startupStatus.DialogToken;
        if (token is null)
        {
            UnityDialogBanner.IsOpen = false;
            return;
        }

        UnityDialogBanner.Title = _strings["AppShell_UnityDialogToastTitle"];
        UnityDialogBanner.Message = EditorNarrationStrings.DescribeUnityDialogToast(
            _strings,
            token,
            _startupStatus.DialogContent,
            _startupStatus.LowDisk);
        UnityDialogBanner.IsOpen = true;
    }

    private void OnUnityDialogShowClicked(object sender, RoutedEventArgs e)
    {
        var token = _startupStatus.DialogToken;
        var shown = _startupStatus.SurfaceDialog();
        _journal.Record(
            JournalEventKind.UserAction,
            "UnityDialogShowItPressed",
            new Dictionary<string, string> { ["dialog"] = token ?? "none", ["shown"] = shown ? "true" : "false" });
        // If surfacing the dialog failed, the toast closes instead of offering a button that does
        // nothing.
        if (!shown)
        {
            UnityDialogBanner.IsOpen = false;
        }
    }

    private void OnProblemOfferChanged(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(RefreshProblemToast);
    }

    /// <summary>Shows the pending report, or hides the toast once there's nothing to ASK about (consent may
    /// just have arrived on another thread).</summary>
    private void RefreshProblemToast()
    {
        // The pending offer is read fresh each time. If consent was given elsewhere the offer is
        // gone, and the toast closes without an answer being sent.
        _shownProblem = _problems.PendingOffer;
        if (_shownProblem is not { } report)
        {
            ProblemBanner.IsOpen = false;
            return;
        }
        ProblemBanner.Message = _strings.Format("ProblemToast_MessageFormat",
            _strings["ProblemToast_Kind" + report.Kind]);
        ProblemToastRememberCheck.IsChecked = false;
        ProblemBanner.IsOpen = true;
    }

    private void OnProblemSendClicked(object sender, RoutedEventArgs e) => AnswerProblem(send: true);

    private void OnProblemDontSendClicked(object sender, RoutedEventArgs e) => AnswerProblem(send: false);

    private void OnProblemToastCloseClicked(InfoBar sender, object args)
    {
        // Closing the toast is the same "don't send" answer the buttons give.
        ProblemToastRememberCheck.IsChecked = false;
        AnswerProblem(send: false);
    }

    private void AnswerProblem(bool send)
    {
        ProblemBanner.IsOpen = false;
        // Answering with nothing shown only closes the toast. This covers a double answer from the
        // buttons and the close button.
        if (_shownProblem is not { } report)
        {
            return;
        }
        _shownProblem = null;
        _problems.Answer(report, send, ProblemToastRememberCheck.IsChecked == true);
    }

    // ========================================================================== post-apply notices ==

    private void OnPostApplyNoticesChanged(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(RefreshPostApplyToast);
    }

    /// <summary>Shows the queue's notices for the currently open project, or hides the toast once
    /// nothing is queued for it (a switch just landed a different project's, or everything was dealt with).</summary>
    private void RefreshPostApplyToast()
    {
        // The notices are filtered to the open project. _openProject.Changed shares this handler,
        // so switching projects re-filters the toast.
        var pending = _postApplyNotices.PendingFor(_openProject.ProjectId);
        _shownPostApply = pending;
        if (pending.Count == 0)
        {
            PostApplyBanner.IsOpen = false;
            return;
        }
        PostApplyBanner.Title = PostApplyNoticeCopy.Title(_strings, pending);
        PostApplyBanner.Message = PostApplyNoticeCopy.Message(_strings, pending);
        PostApplyBanner.IsOpen = true;
    }

    private void OnPostApplyToastCloseClicked(InfoBar sender, object args)
    {
        // A copy of the notices shown is dismissed, not whatever is queued now. Notices that
        // arrived after the toast opened stay pending.
        _postApplyNotices.Dismiss(_shownPostApply.ToArray());
    }

    // ========================================================================== problem contact offer ==

    private void OnContactOfferChanged(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(RefreshContactToast);
    }

    private void RefreshContactToast()
    {
        var offer = _contact.Pending;
        if (offer is null)
        {
            _contactWaitTimer?.Stop();
            if (_shownContact is not null)
            {
                _shownContact = null;
                ContactBanner.IsOpen = false;
            }
            return;
        }

        // An offer already on screen isn't set up again.
        if (offer == _shownContact)
        {
            return;
        }
        // Wait while a dialog is up, and try again in a second.
        if (XamlRoot is null || DialogGate.IsOpen(XamlRoot))
        {
            _contactWaitTimer ??= CreateContactTimer(TimeSpan.FromSeconds(1), RefreshContactToast);
            _contactWaitTimer.Start();
            return;
        }
        _contactWaitTimer?.Stop();
        _shownContact = offer;
        ContactBanner.Severity = InfoBarSeverity.Informational;
        ContactBanner.Message = _strings.Format("ProblemContactToast_MessageFormat",
            _strings["ProblemToast_Kind" + offer.Kind]);
        ContactToastDontAskCheck.IsChecked = false;
        ContactToastEmail.Text = "";
        ContactToastNote.Text = "";
        ContactToastOffer.Visibility = Visibility.Visible;
        ContactToastForm.Visibility = Visibility.Collapsed;
        ContactToastBody.Visibility = Visibility.Visible;
        ContactBanner.IsOpen = true;
    }

    private DispatcherQueueTimer CreateContactTimer(TimeSpan interval, Action tick)
    {
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = interval;
        timer.IsRepeating = false;
        timer.Tick += (_, _) => tick();
        return timer;
    }

    private void OnContactAddClicked(object sender, RoutedEventArgs e)
    {
        ContactToastOffer.Visibility = Visibility.Collapsed;
        ContactToastForm.Visibility = Visibility.Visible;
        ContactToastEmail.Focus(FocusState.Programmatic);
    }

    /// <summary>Send unlocks only when the email is actually email-shaped.</summary>
    private void OnContactFormChanged(object sender, TextChangedEventArgs e) => RefreshContactSend();

    private void RefreshContactSend() => DisabledReason.SetText(
        ContactToastSendButton, ReasonText.Of(ShellWhyNot.ContactSend(ContactToastEmail.Text), _strings));

    private void OnContactNoClicked(object sender, RoutedEventArgs e)
    {
        // From either the offer or the form: both times it means decline; "don't ask again" only counts on the offer.
        var wasOffer = ContactToastOffer.Visibility == Visibility.Visible;
        // Don't-ask-again is only honoured from the first step, where its checkbox is visible.
        // From the form, a decline always stays askable.
        DeclineContact(dontAskAgain: wasOffer && ContactToastDontAskCheck.IsChecked == true);
    }

    private void OnContactToastCloseClicked(InfoBar sender, object args)
    {
        // Closing by hand stops the pending auto-close, so it can't fire against a later offer's
        // toast.
        _contactCloseTimer?.Stop();
        DeclineContact(dontAskAgain: false);
    }

    private void DeclineContact(bool dontAskAgain)
    {
        ContactBanner.IsOpen = false;
        if (_shownContact is not { } offer)
        {
            return;
        }
        _shownContact = null;
        _contact.Decline(offer, dontAskAgain);
    }

    private async void OnContactSendClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_shownContact is not { } offer)
            {
                return;
            }
            var email = ContactToastEmail.Text;
            var note = ContactToastNote.Text;
            // The offer is cleared and the fields emptied before the await. A second Send click
            // during the call finds no offer and returns.
            _shownContact = null;
            ContactToastEmail.Text = "";
            ContactToastNote.Text = "";
            ContactToastBody.Visibility = Visibility.Collapsed;
            var sent = await _contact.GiveAsync(offer, email, note);
            if (UiLifetime.App.Ended("contactToast"))
            {
                return;
            }
            ContactBanner.Severity = sent ? InfoBarSeverity.Success : InfoBarSeverity.Warning;
            ContactBanner.Message = _strings[sent ? "ProblemContactToast_Thanks" : "ProblemContactToast_Failed"];
            ContactBanner.IsOpen = true;
            if (sent)
            {
                // The thank-you closes itself after 6 seconds. A failure message stays until the
                // user closes it.
                _contactCloseTimer ??= CreateContactTimer(TimeSpan.FromSeconds(6), () => ContactBanner.IsOpen = false);
                _contactCloseTimer.Start();
            }
        }
        catch (Exception)
        {
            ContactBanner.IsOpen = false;
        }
    }

    /// <summary>Someone handed a bundle to the already-running copy: import it through the home page's own
    /// flow.</summary>
    private async void OnBundleEnqueued(object? sender, EventArgs e)
    {
        await DrainBundleInboxAsync();
    }

    private async Task DrainBundleInboxAsync()
    {
        // Before the startup sequence is done: a launched bundle must not interleave with its prompts.
        if (!_startupSequenceDone || _drainingBundles)
        {
            return;
        }
        _drainingBundles = true;
        try
        {
            // Bundles import one at a time in queue order. Home is re-shown before each one,
            // because an import can navigate away.
            while (_bundleInbox.TakePending() is { } file)
            {
                ShowHome();
                await _home.ImportAvatarFlowAsync(file, HomePage.ImportSource.Launch);
            }
        }
        finally
        {
            // The flag is reset in finally, so a failed import can't leave the inbox stuck
            // undrained forever.
            _drainingBundles = false;
        }
    }

    /// <summary>A corrupt catalog was rebuilt at launch — one calm ContentDialog carries the one
    /// option a user has for taking a second look: the quarantined files, opened in the file manager.</summary>
    private async Task ReportDatabaseRecoveryAsync()
    {
        var recovery = App.Services.GetRequiredService<TelnelinDatabase>().Recovery;
        if (recovery is null)
        {
            return;
        }
        var dialog = new ContentDialog
        {
            Tag = "ShellDatabaseRecovered",
            XamlRoot = XamlRoot,
            Title = _strings["Shell_DatabaseRecoveredTitle"],
            Content = _strings["Shell_DatabaseRecoveredMessage"],
            PrimaryButtonText = _strings["Shell_DatabaseRecoveredShow"],
            CloseButtonText = _strings["Shell_DatabaseRecoveredClose"],
        };
        if (await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary)
        {
            ShellLauncher.TryOpenFolder(recovery.QuarantineDirectory);
        }
    }

    private async Task ShowPrivacyPromptAsync(IAppSettingsService settings)
    {
        var dialog = new PrivacyPromptDialog { XamlRoot = XamlRoot };
        // A null result means the dialog never showed. Nothing is saved then, so the defaults stay
        // in force and the question is asked again later.
        if (await DialogGate.TryShowAsync(dialog) is null)
        {
            return;
        }
        settings.Update(s => s with
        {
            PrivacyPromptSeen = true,
            CrashReportingEnabled = dialog.CrashReportingEnabled,
            CrashUploadEnabled = dialog.CrashUploadEnabled,
            DetectionTelemetryEnabled = dialog.DetectionTelemetryEnabled,
            SessionReplayEnabled = dialog.SessionReplayEnabled,
            UsageCountsEnabled = dialog.UsageCountsEnabled,
        });
        // The upload service is refreshed after the settings are written, so it reads the new
        // answers.
        App.Services.GetRequiredService<ICrashUploadService>().Refresh();
        if (dialog.UsageCountsEnabled)
        {
            App.Services.GetRequiredService<IUsageCounter>().FlushAsync().FireAndForget("usage counts on");
        }
        _journal.Record(
            JournalEventKind.UserAction,
            "PrivacyPromptAnswered",
            new Dictionary<string, string>
            {
                ["crashReporting"] = dialog.CrashReportingEnabled ? "on" : "off",
                ["crashUpload"] = dialog.CrashUploadEnabled ? "on" : "off",
                ["detectionTelemetry"] = dialog.DetectionTelemetryEnabled ? "on" : "off",
                ["sessionReplay"] = dialog.SessionReplayEnabled ? "on" : "off",
                ["usageCounts"] = dialog.UsageCountsEnabled ? "on" : "off",
            });
    }

    /// <summary>One calm offer on first launch — Yes starts the tour; No records the decision and leaves
    /// the app in its ordinary empty-library state.</summary>
    private async Task OfferOnboardingTourAsync(IAppSettingsService settings)
    {
        // The tour needs the sample base. Without it there is no offer and OnboardingWizardSeen
        // stays false, so it can be offered on a later launch.
        if (!App.Services.GetRequiredService<ISampleAvatarService>().BaseAvailable)
        {
            return;
        }
        var dialog = new OnboardingWelcomeDialog { XamlRoot = XamlRoot };
        var result = await DialogGate.TryShowAsync(dialog);
        if (result is null)
        {
            return;
        }
        // Any answer the dialog actually returned, Yes or No, marks the offer as seen.
        settings.Update(s => s with { OnboardingWizardSeen = true });
        if (result == ContentDialogResult.Primary)
        {
            await StartOnboardingTourAsync("firstRun");
        }
        else
        {
            _journal.Record(JournalEventKind.UserAction, "WizardSkipped");
        }
    }

    /// <summary>Settings → Replay onboarding: restart on command, no guard or prompt.</summary>
    private async void OnTourRequestedFromSettings(object? sender, EventArgs e)
    {
        HideAppSettings();
        await StartOnboardingTourAsync("settings");
    }

    /// <summary>Kicks the tour controller off; it checks its own preconditions, so every entry point can
    /// call it.</summary>
    private Task StartOnboardingTourAsync(string entryPoint) => _tour.StartAsync(entryPoint);

    private async Task ShowUpdateBannerAsync()
    {
        await _updates.CheckAsync();
        RefreshUpdateBanner();
    }

    /// <summary>The check can land after a launch that found nothing staged, or land twice — always route to
    /// the same one refresh, which reads the retained result.</summary>
    private void OnUpdatesChanged(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(RefreshUpdateBanner);
    }

    /// <summary>Every signal the update manager has — a ready download, a
    /// newer release, or a newer build on the other channel.</summary>
    private void RefreshUpdateBanner()
    {
        switch (_updates.LastResult)
        {
            case { State: UpdateState.Staged } staged:
                ShowStagedBanner(staged.Version);
                break;
            case { State: UpdateState.Available } available:
                // The newer release is in hand — say so BEFORE downloading, and let the same button fetch and stage it.
                ShowAvailableBanner(available.Version);
                break;
            // The other-channel offer only shows when the current channel is up to date. Staged
            // and Available always win.
            case { State: UpdateState.UpToDate, OtherChannel: { } other }:
                ShowOtherChannelBanner(other);
                break;
            default:
                UpdateBanner.IsOpen = false;
                break;
        }
    }

    /// <summary>Records what the update toast is busy with; the button then says why it can't be pressed
    /// while it is.</summary>
    private void SetUpdateWork(UpdateWork? work)
    {
        _updateWork = work;
        // Work landing after the window ended.
        if (UiLifetime.App.Ended("updateToast"))
        {
            return;
        }
        DisabledReason.SetText(UpdateNowButton, ReasonText.Of(ShellWhyNot.Update(work), _strings));
    }

    private void ShowStagedBanner(string? version) => ShowUpdateBanner(
        UpdateToastAction.RestartNow,
        _strings["UpdateBanner_RestartNow"],
        _strings["UpdateBanner_StagedTitle"],
        _strings.Format("UpdateBanner_StagedMessage", version ?? string.Empty));

    private void ShowAvailableBanner(string? version) => ShowUpdateBanner(
        UpdateToastAction.UpdateNow,
        _strings["UpdateBanner_UpdateNow"],
        _strings["UpdateBanner_AvailableTitle"],
        _strings.Format("UpdateBanner_AvailableMessage", version ?? string.Empty));

    private void ShowOtherChannelBanner(OtherChannelUpdate other) => ShowUpdateBanner(
        UpdateToastAction.SwitchAndUpdate,
        _strings["UpdateBanner_SwitchAndUpdate"],
        _strings[other.IsBeta ? "UpdateBanner_OtherChannelBetaTitle" : "UpdateBanner_OtherChannelStableTitle"],
        _strings.Format(
            other.IsBeta ? "UpdateBanner_OtherChannelBetaMessage" : "UpdateBanner_OtherChannelStableMessage",
            other.Version));

    private void ShowUpdateBanner(UpdateToastAction action, string buttonText, string title, string message)
    {
        // A click in flight owns the toast — a later background check asking the same question can't
        // relabel an action already under way.
        if (_updateWork is null)
        {
            _updateToastAction = action;
        }
        UpdateNowButton.Content = buttonText;
        UpdateNowButton.Visibility = Visibility.Visible;
        // Re-applying the current work keeps the disabled reason in step with the new button text.
        SetUpdateWork(_updateWork);
        UpdateBanner.Title = title;
        UpdateBanner.Message = message;
        UpdateBanner.IsOpen = true;
    }

    private enum UpdateToastAction
    {
        UpdateNow,
        RestartNow,
        SwitchAndUpdate,
        CheckAgain,
    }

    private async void OnUpdateNowClicked(object sender, RoutedEventArgs e)
    {
        // Restart doesn't go through the work/try block: it closes the window and hands off on
        // exit.
        if (_updateToastAction == UpdateToastAction.RestartNow)
        {
            RestartToUpdate();
            return;
        }
        SetUpdateWork(_updateToastAction switch
        {
            UpdateToastAction.SwitchAndUpdate => UpdateWork.Switching,
            UpdateToastAction.CheckAgain => UpdateWork.Checking,
            _ => UpdateWork.Downloading,
        });
        // Availability → acquisition → staging: the SAME button fetches the package after the
        // check found a newer build.
        UpdateCheckResult outcome;
        try
        {
            outcome = _updateToastAction == UpdateToastAction.SwitchAndUpdate
                ? await _updates.SwitchToOtherChannelAndStageAsync()
                : _updateToastAction == UpdateToastAction.CheckAgain
                    ? await CheckAndStageAsync()
                    : await _updates.DownloadAndStageAsync();
        }
        finally
        {
            // The work is cleared in finally, so a throwing download still re-enables the button.
            // The exception itself still leaves this async void handler.
            SetUpdateWork(null);
        }
        if (UiLifetime.App.Ended("updateToast"))
        {
            return;
        }
        if (outcome is { State: UpdateState.Staged } staged)
        {
            ShowStagedBanner(staged.Version);
        }
        else
        {
            // Only a failed switch changes the action. A failed download keeps its action, so the
            // next click retries the same fetch.
            if (_updateToastAction == UpdateToastAction.SwitchAndUpdate)
            {
                // After a failed switch the next click checks again rather than retrying the switch.
                _updateToastAction = UpdateToastAction.CheckAgain;
            }
            UpdateBanner.Message = _strings["UpdateBanner_Failed"];
            UpdateBanner.IsOpen = true;
            _journal.Record(
                JournalEventKind.Error,
                "UpdateDownloadFailed",
                new Dictionary<string, string> { ["state"] = outcome.State.ToString() });
        }
    }

    /// <summary>Checks again, and downloads and stages the release when the check finds one.</summary>
    private async Task<UpdateCheckResult> CheckAndStageAsync()
    {
        var checked_ = await _updates.CheckAsync();
        // Only Available leads to a download. Every other state is returned as it is, and anything
        // but Staged counts as a failure in the caller.
        return checked_.State == UpdateState.Available ? await _updates.DownloadAndStageAsync() : checked_;
    }

    /// <summary>The quit-apply-relaunch seam — called only from the Restart button.</summary>
    private void RestartToUpdate()
    {
        // A race: the staged update can be gone by the time of the click; restarting then would reopen
        // the same old build, so the toast just closes.
        if (!_updates.UpdatePendingOnExit)
        {
            UpdateBanner.IsOpen = false;
            return;
        }
        // A double click would hand off twice.
        SetUpdateWork(UpdateWork.Restarting);
        _restartAfterUpdate = true;
        _window?.Close();
    }

    static bool NeedsManualReview(ImportItem? item) =>
        item is not null
        && item.Status == ImportStatus.Detected
        && item.AssetId is null
        && item.Detection?.RoutesToManualFallback() is true;

    private void OnIntakeItemChanged(object? sender, ImportItemEventArgs e)
    {
        if (NeedsManualReview(e.Item))
        {
            DispatcherQueue.TryEnqueue(ScheduleReviewToast);
        }
    }

    private void ScheduleReviewToast()
    {
        // While the library is showing, review items are already visible there, so neither the
        // schedule nor the timer tick opens a toast.
        if (ViewHost.Content is LibraryPage)
        {
            return;
        }
        // Debounce against bursts of item events before the toast appears.
        _reviewToastTimer ??= CreateReviewToastTimer();
        // Stopping and starting again restarts the 3-second wait. A burst of changes shows one
        // toast, 3 seconds after the last of them.
        _reviewToastTimer.Stop();
        _reviewToastTimer.Start();
    }

    private DispatcherQueueTimer CreateReviewToastTimer()
    {
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(3);
        timer.IsRepeating = false;
        timer.Tick += (_, _) => ShowReviewToast();
        return timer;
    }

    private void ShowReviewToast()
    {
        if (ViewHost.Content is LibraryPage)
        {
            return;
        }
        // The tick re-reads the repository and does not trust the events. If everything was
        // reviewed in the meantime, the toast closes.
        var items = _importItems.GetPending().Where(NeedsManualReview).ToList();
        if (items.Count == 0)
        {
            ReviewBanner.IsOpen = false;
            return;
        }
        ReviewBanner.Title = _strings["ReviewToast_Title"];
        ReviewBanner.Message = items.Count == 1
            ? _strings.Format("ReviewToast_SingleFormat", items[0].Page?.Title ?? Path.GetFileNameWithoutExtension(items[0].FileName))
            : _strings.Format("ReviewToast_ManyFormat", items.Count);
        ReviewBanner.IsOpen = true;
        _journal.Record(
            JournalEventKind.UserAction,
            "ReviewToastShown",
            new Dictionary<string, string> { ["count"] = items.Count.ToString(CultureInfo.InvariantCulture) });
    }

    private void OnReviewToastOpenClicked(object sender, RoutedEventArgs e)
    {
        ShowLibrary();
    }

    /// <summary>The settings overlay — a panel over the current view, so switching is instant and
    /// loses nothing; Close is back to whatever was showing.</summary>
    public void ShowAppSettings()
    {
        ShowOverlay(SettingsOverlay);
        _journal.Record(JournalEventKind.ModeEntered, "AppSettingsOverlay");
        SettingsOverlay.FocusOverlay();
    }

    private void HideAppSettings()
    {
        HideOverlay(SettingsOverlay);
    }

    private void ShowPurchase()
    {
        ShowOverlay(PurchaseOverlay);
        _journal.Record(JournalEventKind.ModeEntered, "PurchaseOverlay");
        PurchaseOverlay.BeginPurchase();
        // Move keyboard focus into the panel so it isn't mouse-only.
        PurchaseOverlay.FocusOverlay();
    }

    /// <summary>Settings → Your subscription: the same panel, pointed at the customer portal.</summary>
    private void ShowPortal(Uri portalUrl)
    {
        ShowOverlay(PurchaseOverlay);
        _journal.Record(JournalEventKind.ModeEntered, "SubscriptionPortal");
        PurchaseOverlay.BeginPortal(portalUrl);
        PurchaseOverlay.FocusOverlay();
    }

    private void HidePurchase()
    {
        HideOverlay(PurchaseOverlay);
    }

    /// <summary>The "What's new" overlay — opened by the home page's news button or automatically
    /// after an update.</summary>
    private void ShowNews(string trigger = "button")
    {
        ShowOverlay(NewsOverlay);
        _journal.Record(JournalEventKind.ModeEntered, "NewsOverlay:" + trigger);
        NewsOverlay.OpenAsync().FireAndForget("NewsOverlay.Open");
        NewsOverlay.FocusOverlay();
    }

    private void HideNews()
    {
        NewsOverlay.Release();
        HideOverlay(NewsOverlay);
        _home.RefreshNewsDot();
    }

    internal IReadOnlyList<FrameworkElement> Overlays => [SettingsOverlay, NewsOverlay, PurchaseOverlay];

    private bool AnyOverlayOpen => Overlays.Any(overlay => overlay.Visibility == Visibility.Visible);

    private void ShowOverlay(FrameworkElement overlay)
    {
        // Snap any fade-out still in flight before making it visible: it holds opacity while
        // running, so opacity set directly would be ignored until the animation ended.
        if (_overlayHides.Remove(overlay, out var inFlight))
        {
            inFlight.Stop();
        }
        overlay.Visibility = Visibility.Visible;
        FadeIn(overlay);
    }

    /// <summary>Every overlay fades its opacity out on the way down, so the close action can
    /// be seen.</summary>
    private void HideOverlay(FrameworkElement overlay)
    {
        // With motion off there is no storyboard to track, so the overlay collapses at once.
        if (!MotionSettings.MotionEnabled)
        {
            overlay.Visibility = Visibility.Collapsed;
            return;
        }
        var fade = new DoubleAnimation { From = 1, To = 0, Duration = new Duration(MotionSettings.Scale(180)) };
        Storyboard.SetTarget(fade, overlay);
        Storyboard.SetTargetProperty(fade, "Opacity");
        var storyboard = new Storyboard();
        storyboard.Children.Add(fade);
        storyboard.Completed += (_, _) =>
        {
            // Only our own run: ShowOverlay snapped this one and a second HideOverlay may have started a
            // newer fade under the same key, whose completion must not be stomped by this stale one.
            if (_overlayHides.TryGetValue(overlay, out var current) && ReferenceEquals(current, storyboard))
            {
                _overlayHides.Remove(overlay);
                overlay.Visibility = Visibility.Collapsed;
                storyboard.Stop();
            }
        };
        // This replaces any earlier fade for the same overlay. That earlier fade's Completed then
        // fails the reference check and leaves Visibility alone.
        _overlayHides[overlay] = storyboard;
        storyboard.Begin();
    }

    /// <summary>Fetch the news and open News when its newest headline is still unread — otherwise
    /// mark the version heard straight away.</summary>
    private async Task PrepareNewsAutoOpenAsync(IAppSettingsService settings, bool firstLaunch)
    {
        var version = AppVersion.Current;
        // A corrupt save handed back provisional defaults — writing this version's "heard" marker then
        // would stamp over the user's real News read state.
        if (settings.IsProvisional || settings.Current.NewsLastAutoOpenedVersion == version)
        {
            return;
        }
        var posts = await App.Services
            .GetRequiredService<INewsFeed>()
            .GetPostsAsync(NewsOverlay.NewsLocaleFor(), _updates.IsFollowingBeta);
        // On a first launch, with no posts, or with the newest post already read, the version is
        // stamped heard at once. NewsReadThrough moves up to the newest post only when one exists.
        if (firstLaunch || posts.Count == 0 || !NewsReadMarker.IsUnread(posts.First(), settings.Current.NewsReadThrough))
        {
            // Heard-once semantics preserved when there's nothing to show.
            settings.Update(s => s with
            {
                NewsLastAutoOpenedVersion = version,
                NewsReadThrough = posts.Count > 0 ? NewsReadMarker.Advance(s.NewsReadThrough, posts.First()) : s.NewsReadThrough,
            });
            _home.RefreshNewsDot();
            return;
        }
        // The flag holds the open until a quiet moment. ShowHome retries it on every return to
        // home.
        _newsAutoOpenPending = true;
        TryAutoOpenNews();
    }

    /// <summary>Waits for a quiet window — home showing, nothing else open, no dialog up — so News never
    /// stacks over a wizard or another overlay.</summary>
    private void TryAutoOpenNews()
    {
        // The open is deferred while any view other than home is up, an overlay is open, the tour
        // is running, there is no XamlRoot yet, or a ContentDialog popup is open.
        if (!_newsAutoOpenPending || !ReferenceEquals(ViewHost.Content, _home) || AnyOverlayOpen
            || OnboardingTourController.Current?.IsRunning == true || XamlRoot is null
            || VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot).Any(p => p.Child is ContentDialog))
        {
            return;
        }
        // The flag is cleared and the version stamped before showing, so a re-entrant ShowHome
        // can't open News twice.
        _newsAutoOpenPending = false;
        App.Services.GetRequiredService<IAppSettingsService>().Update(s => s with
        {
            NewsLastAutoOpenedVersion = AppVersion.Current,
        });
        ShowNews("afterUpdate");
    }

    /// <summary>The library manages the whole bank, seated and unseated alike.</summary>
    public void ShowLibrary() => ShowLibrary(backToStudio: false);

    /// <summary>The workspace's library button — Back returns to the workspace, not home.</summary>
    public void ShowLibraryFromStudio() => ShowLibrary(backToStudio: true);

    private void ShowLibrary(bool backToStudio)
    {
        if (_library is null)
        {
            _library = new LibraryPage();
            _library.BackRequested += OnLibraryBackRequested;
        }
        else
        {
            _library.Refresh();
        }
        // Back can only return to the workspace if one exists. Otherwise it falls back to home.
        _libraryBackToStudio = backToStudio && _studio is not null;
        _library.SetBackTarget(_libraryBackToStudio);
        // Opening the library cancels a pending review toast and closes any that is showing.
        _reviewToastTimer?.Stop();
        ReviewBanner.IsOpen = false;
        // The library owns the viewport now.
        _studio?.SetPresenting(false);
        Swap(_library);
    }

    private void OnLibraryBackRequested(object? sender, EventArgs e)
    {
        if (_libraryBackToStudio && _studio is { } studio)
        {
            studio.RefreshLibraryPanels();
            Swap(studio);
            studio.SetPresenting(true);
        }
        else
        {
            ShowHome();
        }
    }

    public void ShowStore()
    {
        if (_store is null)
        {
            _store = new StoreHubPage();
            _store.HomeRequested += (_, _) => ShowHome();
        }
        _studio?.SetPresenting(false);
        Swap(_store);
        _store.OpenPending();
    }

    public void ShowFeedback()
    {
        if (_feedback is null)
        {
            _feedback = new FeedbackPage();
            _feedback.HomeRequested += (_, _) => ShowHome();
        }
        _studio?.SetPresenting(false);
        Swap(_feedback);
    }

    public void ShowHome()
    {
        _studio?.SetPresenting(false);
        _home.RefreshProjects();
        Swap(_home);
        // A pending News auto-open waits for this moment: home restored, nothing else up.
        TryAutoOpenNews();
    }

    /// <summary>An avatar card's open action — the same open as the workspace button, picking
    /// up an opened project where the user left it. Switch-confirmed: nothing previously opened is
    /// closed before the user agrees.</summary>
    private async void OnAvatarOpened(object? sender, EventArgs e)
    {
        if (_home.SelectedProjectId is Guid id)
        {
            await OpenAvatarAsync(id, confirmSwitch: true);
        }
    }

    /// <summary>Returns whether the avatar is the one the workspace is now showing: false covers every
    /// refused, cancelled or failed open, so no caller can mistake "ran this" for a confirmed open.</summary>
    private async Task<bool> OpenAvatarAsync(Guid projectId, bool confirmSwitch)
    {
        // A click on ANOTHER avatar while this one loads says which avatar holds the launcher up.
        // A click on the avatar that is ALREADY coming up just brings the workspace back.
        if (_avatarOpenInFlightId is { } openingId)
        {
            // A repeat click on the avatar already opening only re-presents the workspace. It
            // still returns false, because this call did not perform the open.
            if (openingId == projectId && _studio is { } openedStudio)
            {
                Swap(openedStudio);
                openedStudio.SetPresenting(true);
                _tour.NotifyStudioOpened(openedStudio);
                return false;
            }
            // A click on a different avatar while one is opening is refused, with a dialog naming
            // the project currently in the workspace.
            await ShowProjectLoadingDialogAsync(_studio?.ActiveProjectName ?? string.Empty);
            return false;
        }
        _avatarOpenInFlightId = projectId;
        try
        {
            // A switch is only considered when another project is active. Reopening the same
            // project skips both the confirm dialog and the close.
            if (_studio is { } studio && studio.ActiveProjectId is { } activeId && activeId != projectId)
            {
                var activeName = studio.ActiveProjectName ?? string.Empty;
                // "Loading blocks navigation" — say so rather than offering the switch.
                if (studio.IsProjectLoading)
                {
                    await ShowProjectLoadingDialogAsync(activeName);
                    return false;
                }
                // Never close the open project to pick up another without asking; cancel keeps it intact.
                if (confirmSwitch && !await ConfirmSwitchProjectAsync(activeName))
                {
                    return false;
                }
                // The old project is closed before the workspace is swapped in and the new open
                // starts. The workspace holds one active project at a time.
                await studio.CloseProjectAsync();
            }

            if (_studio is null)
            {
                _studio = new StudioPage();
                _studio.HomeRequested += (_, _) => ShowHome();
                _studio.AppSettingsRequested += (_, _) => ShowAppSettings();
                _studio.LibraryRequested += (_, _) => ShowLibraryFromStudio();
                _studio.LiteVersionRequested += OnLiteVersionRequested;
                _studio.LiteVersionUpdateRequested += OnLiteVersionUpdateRequested;
                _studio.DeleteProjectRequested += OnDeleteProjectRequested;
            }
            // The workspace is shown and presenting before OpenProjectAsync runs, so loading
            // progress is visible inside it instead of over home.
            Swap(_studio);
            _studio.SetPresenting(true);
            _tour.NotifyStudioOpened(_studio);
            _journal.Record(JournalEventKind.UserAction, "AvatarOpenStarted");
            try
            {
                await _studio.OpenProjectAsync(projectId);
            }
            finally
            {
                _journal.Record(
                    JournalEventKind.UserAction,
                    "AvatarOpenEnded",
                    new Dictionary<string, string> { ["opened"] = _studio.ActiveProjectId == projectId ? "true" : "false" });
            }
            // Success is judged by what the workspace reports as active, not by the open
            // returning. An open that returns without loading this project still yields false.
            return _studio.ActiveProjectId == projectId;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _journal.Record(JournalEventKind.UserAction, "AvatarOpenFailed", new Dictionary<string, string> { ["error"] = exception.GetType().Name });
            await ShowOpenFailedDialogAsync(exception);
            return false;
        }
        finally { _avatarOpenInFlightId = null; }
    }

    private void OnLiteVersionRequested(object? sender, LiteVersionRequest request)
    {
        RunLiteVersionAsync(request).FireAndForget("lighter version");
    }

    /// <summary>The Create path: when the new version lands, open it in the workspace the way a
    /// click on its card would, and bring up the upload wizard for it.</summary>
    private async Task RunLiteVersionAsync(LiteVersionRequest request)
    {
        var library = App.Services.GetRequiredService<IAvatarProjectRepository>().GetAll();
        var cap = App.Services.GetRequiredService<ILicenseContext>().MaxActiveAvatars;
        // The cap check needs both an at-cap count and a concrete cap number for the prompt. With
        // no cap value the request goes ahead.
        if (LibraryRules.IsAtCap(library.Count, cap) && cap is { } captured)
        {
            _journal.Record(JournalEventKind.Error, "LiteFailed", new Dictionary<string, string> { ["outcome"] = "capReached" });
            if (await CapReachedConfirm.AskAsync(XamlRoot, _strings, _journal, CapReachedAction.Lite, captured))
            {
                ShowPurchase();
            }
            return;
        }
        var flow = new LiteVersionFlow(
            XamlRoot,
            _strings,
            App.Services.GetRequiredService<IAvatarProjectImporter>(),
            App.Services.GetRequiredService<ILiteVersionService>(),
            App.Services.GetRequiredService<IUnityBridgeClient>(),
            App.Services.GetRequiredService<IEditorBusyTracker>(),
            _journal,
            App.Services.GetRequiredService<AppPaths>());
        if (await flow.RunAsync(request) is not { } liteId)
        {
            return;
        }
        // The library behind the workspace learns about the card right away.
        _home.RefreshProjects();
        // confirmSwitch is false: the user already asked for this lighter version, so the project
        // it replaces is closed without a second prompt. The upload wizard only follows a
        // confirmed open.
        if (await OpenAvatarAsync(liteId, confirmSwitch: false) && _studio is { } studio)
        {
            await studio.OpenUploadWizardWhenReadyAsync();
        }
    }

    private void OnLiteVersionUpdateRequested(object? sender, Guid liteId)
    {
        UpdateLiteVersionAsync(liteId).FireAndForget("update lighter version");
    }

    /// <summary>The update journey: a view-only version gets the cap prompt; otherwise it opens
    /// and the upload wizard comes up for it.</summary>
    private async Task UpdateLiteVersionAsync(Guid liteId)
    {
        var library = App.Services.GetRequiredService<IAvatarProjectRepository>().GetAll();
        var cap = App.Services.GetRequiredService<ILicenseContext>().MaxActiveAvatars;
        // A version outside the active cap opens view-only, so it gets the cap prompt instead of
        // the update flow.
        if (LibraryRules.IsViewOnly(liteId, library, cap) && cap is { } captured)
        {
            _journal.Record(JournalEventKind.Error, "LiteUpdateFailed", new Dictionary<string, string> { ["outcome"] = "viewOnly" });
            if (await CapReachedConfirm.AskAsync(XamlRoot, _strings, _journal, CapReachedAction.LiteUpdate, captured))
            {
                ShowPurchase();
            }
            return;
        }
        if (await OpenAvatarAsync(liteId, confirmSwitch: false) && _studio is { } studio)
        {
            await studio.OpenUploadWizardWhenReadyAsync();
        }
    }

    /// <summary>The "Delete…" from a workspace card: home comes up first, and then the
    /// library's own removal runs against the card.</summary>
    private void OnDeleteProjectRequested(object? sender, Guid projectId)
    {
        DeleteFromStudioAsync(projectId).FireAndForget("delete from studio");
    }

    private async Task DeleteFromStudioAsync(Guid projectId)
    {
        // Home comes up before the delete runs, so the removal flow and its dialogs run against
        // the home page's cards and not the workspace.
        ShowHome();
        await _home.RequestDeleteAsync(projectId);
    }

    private async Task ShowOpenFailedDialogAsync(Exception exception)
    {
        var dialog = new ContentDialog
        {
            Tag = "ShellAvatarOpenFailed",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Studio_OpenFailedTitle"],
            Content = new TextBlock
            {
                Text = exception is BridgeException bridge
                    ? EditorNarrationStrings.DescribeBridgeError(_strings, bridge)
                    : _strings.Format("Error_UnexpectedFormat", exception.Message),
                TextWrapping = TextWrapping.Wrap,
            },
            CloseButtonText = _strings["SwitchProject_LoadingClose"],
            DefaultButton = ContentDialogButton.Close,
        };
        // The result is ignored: the dialog only informs, and Close is its only button.
        _ = await DialogGate.TryShowAsync(dialog);
    }

    internal async Task ShowProjectLoadingDialogAsync(string activeName)
    {
        // With no workspace yet, the wait copy falls back to the Loading wording.
        var (titleKey, messageKey) = ProjectLeaveGate.WaitCopy(_studio?.LeaveBlock ?? ProjectLeaveBlock.Loading);
        var dialog = new ContentDialog
        {
            Tag = "ShellProjectLoadingWait",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings[titleKey],
            Content = _strings.Format(messageKey, activeName),
            CloseButtonText = _strings["SwitchProject_LoadingClose"],
            DefaultButton = ContentDialogButton.Close,
        };
        _ = await DialogGate.TryShowAsync(dialog);
    }

    private async Task<bool> ConfirmSwitchProjectAsync(string activeName)
    {
        var dialog = new ContentDialog
        {
            Tag = "ShellAvatarSwitchConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["SwitchProject_Title"],
            Content = _strings.Format("SwitchProject_Message", activeName),
            PrimaryButtonText = _strings["SwitchProject_Confirm"],
            CloseButtonText = _strings["SwitchProject_Cancel"],
            DefaultButton = ContentDialogButton.Close,
        };
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary;
    }

    /// <summary>
    /// The current view decides the titlebar drag area. Views that don't implement ITitleBarHost
    /// fall back to the whole shell.
    /// </summary>
    public UIElement TitleBarDragRegion => (ViewHost.Content as ITitleBarHost)?.TitleBarDragRegion ?? this;

    public void Attach(Window window)
    {
        _window = window;
        // The drag region keeper must exist before the first Swap after Attach. Swap re-applies it
        // whenever the content changes.
        _dragRegion = new TitleBarRegionKeeper(window, this);
        window.Closed += OnWindowClosed;
        // Close confirmation is asked after the window close has been cancelled and the UI thread is
        // available; putting a dialog inside WM_CLOSE itself can self-deadlock the nested HWND dialog.
        window.AppWindow.Closing += OnWindowClosing;
        ThemeSettings.RegisterRoot(this, window);
        // handledEventsToo is needed because controls that consume PrintScreen mark the key-up as
        // handled. Without it the screenshot shortcut would depend on which control has focus.
        AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(OnShellKeyUp), handledEventsToo: true);
        // Undo/redo shortcuts: the shell sees the keys whatever control is focused, so focus
        // never decides reachability.
        KeyDown += OnShellKeyDown;
    }

    private static bool IsKeyDown(VirtualKey key) =>
        InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(CoreVirtualKeyStates.Down);

    private void OnShellKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Ctrl+Y and Ctrl+Z are only taken while the workspace is the current view and no overlay
        // is open. An overlay over the workspace must not edit the project behind it.
        if (e.Handled
            || e.Key is not (VirtualKey.Y or VirtualKey.Z)
            || !IsKeyDown(VirtualKey.Control)
            || ViewHost.Content is not StudioPage studio
            || AnyOverlayOpen)
        {
            return;
        }
        // A text field in ANY view keeps the keys — Ctrl+Z and Ctrl+Y are its own undo and redo.
        if (FocusManager.GetFocusedElement(XamlRoot) is TextBox or PasswordBox or RichEditBox)
        {
            return;
        }
        // Marking the event handled stops the same keystroke from reaching a control further along
        // the route and undoing twice.
        e.Handled = true;
        // Ctrl+Shift+Z is redo as well as Ctrl+Y.
        var redo = e.Key == VirtualKey.Y || IsKeyDown(VirtualKey.Shift);
        studio.History.RunGated(redo);
    }

    /// <summary>Shift+PrintScreen saves a clean screenshot; the confirmation names the path and
    /// can reveal it.</summary>
    private async void OnShellKeyUp(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Snapshot || _window is null || _screenshotBusy)
        {
            return;
        }
        // Only Shift+PrintScreen takes the shot.
        if (!IsKeyDown(VirtualKey.Shift))
        {
            return;
        }
        // This flag guards against auto-repeat and rapid presses. Only one save is ever in flight,
        // and any key-up that arrives during it is dropped, not queued.
        _screenshotBusy = true;
        try
        {
            var path = await CleanScreenshot.SaveAsync(WinRT.Interop.WindowNative.GetWindowHandle(_window));
            // The save may finish after the window has closed.
            if (UiLifetime.App.Ended("screenshotToast"))
            {
                return;
            }
            _lastScreenshotPath = path;
            _journal.Record(JournalEventKind.UserAction, "ScreenshotCaptured");
            ScreenshotBanner.Severity = InfoBarSeverity.Success;
            ScreenshotBanner.Title = _strings["Screenshot_SavedTitle"];
            ScreenshotBanner.Message = path;
            ScreenshotShowButton.Visibility = Visibility.Visible;
        }
        catch (Exception exception)
        {
            _lastScreenshotPath = null;
            if (UiLifetime.App.Ended("screenshotToast"))
            {
                return;
            }
            ScreenshotBanner.Severity = InfoBarSeverity.Error;
            ScreenshotBanner.Title = _strings["Screenshot_FailedTitle"];
            ScreenshotBanner.Message = _strings.Format("Error_UnexpectedFormat", exception.Message);
            ScreenshotShowButton.Visibility = Visibility.Collapsed;
        }
        finally
        {
            _screenshotBusy = false;
        }
        // This second lifetime check is for the success path. Its own check only returns from the
        // try, and control then falls through here, so the banner must not be opened on a page
        // that has ended.
        if (UiLifetime.App.Ended("screenshotToast"))
        {
            return;
        }
        ScreenshotBanner.IsOpen = true;
        // The 5-second hide timer is restarted on every shot, so a quick second screenshot gets
        // its own full 5 seconds of banner.
        _screenshotBannerTimer ??= CreateScreenshotBannerTimer();
        _screenshotBannerTimer.Stop();
        _screenshotBannerTimer.Start();
    }

    private DispatcherQueueTimer CreateScreenshotBannerTimer()
    {
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(5);
        timer.IsRepeating = false;
        timer.Tick += (_, _) => ScreenshotBanner.IsOpen = false;
        return timer;
    }

    private void OnScreenshotShowClicked(object sender, RoutedEventArgs e)
    {
        // The file may have been moved or deleted since the shot. In that case the button does
        // nothing and the banner stays as it is.
        if (_lastScreenshotPath is { } path && File.Exists(path))
        {
            if (!ShellLauncher.TryRevealInExplorer(path))
            {
                ScreenshotBanner.Severity = InfoBarSeverity.Error;
                ScreenshotBanner.Title = _strings["Screenshot_FailedTitle"];
                ScreenshotBanner.Message = _strings.Format("Shell_RevealFailedFormat", path);
                return;
            }
            ScreenshotBanner.IsOpen = false;
        }
    }

    private void OnStoreNavigationRequested(object? sender, Uri url)
    {
        ShowStore();
    }

    private async void OnWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        try
        {
            // With no project open this handler does nothing, and the close goes ahead
            // uncancelled.
            if (_studio is { ActiveProjectId: { } } studio)
            {
                // A project is open — cancel this close and ask first; a confirmed answer closes the window.
                args.Cancel = true;
                // A second close request while the dialog is up is still cancelled, but no second
                // dialog is stacked. _closeConfirmOpen is reset in the finally, so a dismissed
                // dialog lets the next close ask again.
                if (!_closeConfirmOpen)
                {
                    _closeConfirmOpen = true;
                    try
                    {
                        var dialog = new ContentDialog
                        {
                            Tag = "ShellCloseConfirm",
                            RequestedTheme = ThemeSettings.EffectiveElementTheme,
                            XamlRoot = XamlRoot,
                            Title = _strings["CloseApp_Title"],
                            Content = _strings.Format(ProjectLeaveGate.CloseMessageKey(studio.LeaveBlock), studio.ActiveProjectName ?? string.Empty),
                            PrimaryButtonText = _strings["CloseApp_Confirm"],
                            CloseButtonText = _strings["CloseApp_Cancel"],
                            DefaultButton = ContentDialogButton.Close,
                        };
                        if (await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary)
                        {
                            // Calling Close raises Closing again. The project is still open at
                            // that point, so the dialog would come back; the confirm flag is still
                            // set during that re-entry, so the nested call only cancels and
                            // nothing loops. Keep the flag's reset in the finally after this call.
                            _window?.Close();
                        }
                    }
                    finally
                    {
                        _closeConfirmOpen = false;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Clicking close must still close the window.
            _window?.Close();
        }
    }

    private void OnWindowClosed(object sender, WindowEventArgs args)
    {
        // Every subscription made in the constructor to a long-lived service is undone here.
        // Otherwise the services would keep this page alive and keep posting work to a dispatcher
        // whose window is gone. _openProject is unhooked too, because it shares the post-apply
        // handler.
        _bundleInbox.Enqueued -= OnBundleEnqueued;
        _storeNavigator.NavigationRequested -= OnStoreNavigationRequested;
        _intake.ItemChanged -= OnIntakeItemChanged;
        _updates.Changed -= OnUpdatesChanged;
        _problems.OfferChanged -= OnProblemOfferChanged;
        _contact.Changed -= OnContactOfferChanged;
        _postApplyNotices.Changed -= OnPostApplyNoticesChanged;
        _openProject.Changed -= OnPostApplyNoticesChanged;
        _startupStatus.DialogChanged -= OnUnityDialogChanged;
        _contactWaitTimer?.Stop();
        _contactCloseTimer?.Stop();
        _reviewToastTimer?.Stop();
        _studio?.ShutdownAsync();
        // Only the app's main window ends the session.
        if (ReferenceEquals(App.MainWindow, _window))
        {
            // Every editor this client launched this session is stopped on the user's quit.
            App.Services.GetRequiredService<IUnityEditorHost>().StopTrackedEditors();
            // The journal line is written before the hand-off. After ApplyStagedOnExit the process
            // may be on its way out, and nothing later would get recorded.
            if (_updates.UpdatePendingOnExit)
            {
                _journal.Record(
                    JournalEventKind.Lifecycle,
                    "UpdateHandedOff",
                    new Dictionary<string, string> { ["restart"] = _restartAfterUpdate ? "true" : "false" });
            }
            _updates.ApplyStagedOnExit(launchApplied: _restartAfterUpdate);
        }
    }

    /// <summary>100% is the window's resting state; the zoom setting scales everything below that,
    /// refitting each bounds box to the same outer rectangle — the window never resizes.</summary>
    public double ZoomPercent
    {
        get => _zoomPercent;
        set
        {
            // The setter clamps to 50–200 before storing, so a stray setting value can never
            // shrink the layout to nothing or blow it past four times the area. For example, 300
            // is stored as 200 and 10 as 50.
            _zoomPercent = Math.Clamp(value, 50d, 200d);
            ApplyZoom();
        }
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ApplyZoom();
    }

    private void ApplyZoom()
    {
        // Before the first layout pass ActualWidth and ActualHeight are 0. Dividing by the scale
        // would still give 0, and setting Width and Height to 0 would pin HostRoot at zero size
        // until the next SizeChanged. So nothing is touched until the page has a real size.
        if (ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }
        // Worked numbers: at 125% on a 1000×800 window, the scale is 1.25, so HostRoot is laid out
        // at 800×640. The 1.25 render transform then draws it back out to exactly 1000×800. At
        // 50%, layout gets 2000×1600 and is drawn at half size.
        var scale = _zoomPercent / 100.0;
        // Left/Top alignment is needed because the scale transform's origin is the top-left
        // corner. A centred or stretched grid would be shifted after scaling and leave a gap or an
        // overflow.
        HostRoot.HorizontalAlignment = HorizontalAlignment.Left;
        HostRoot.VerticalAlignment = VerticalAlignment.Top;
        // Layout runs in outer/scale units and the ScaleTransform lays it back out across exactly the
        // window's bounds, so nothing ends up past the window's edges.
        HostRoot.Width = ActualWidth / scale;
        HostRoot.Height = ActualHeight / scale;
        HostZoom.ScaleX = scale;
        HostZoom.ScaleY = scale;
    }

    /// <summary>Fades a view in on swap — motion that fits the nav, not a hard cut. Reduced motion
    /// swaps instantly instead.</summary>
    internal void Swap(FrameworkElement view)
    {
        // Swapping to the current view is a no-op: no journal entry, no drag-region refresh, no
        // replayed fade.
        if (ReferenceEquals(ViewHost.Content, view))
        {
            return;
        }
        ViewHost.Content = view;
        _dragRegion?.Apply();
        _journal.Record(JournalEventKind.ModeEntered, view.GetType().Name);
        FadeIn(view);
    }

    private static void FadeIn(FrameworkElement view)
    {
        // Opacity is reset to 1 first, so with motion off, or after a stopped fade-out, the view
        // is fully visible and not left at its last animated value.
        view.Opacity = 1;
        if (!MotionSettings.MotionEnabled)
        {
            return;
        }
        var fade = new DoubleAnimation { From = 0, To = 1, Duration = new Duration(MotionSettings.Scale(180)) };
        Storyboard.SetTarget(fade, view);
        Storyboard.SetTargetProperty(fade, "Opacity");
        var storyboard = new Storyboard();
        storyboard.Children.Add(fade);
        storyboard.Begin();
    }
}
