using System.Diagnostics;
using TELNELIN.App.Services;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Controls;

public sealed partial class UnitySetupSteps : UserControl
{
    private readonly TELNELIN.App.Services.ILocalizedStrings _strings;
    private readonly IUnityHubTraySettings _hubTraySettings;
    private readonly IUnityHubLocator _hubLocator;
    private readonly IAppSettingsService _settings;
    private readonly AppPaths _paths;

    // Set while setup waits on the Hub panel.
    private TaskCompletionSource? _hubSignInContinue;

    private readonly DispatcherQueueTimer _editorClock;

    public event EventHandler? StartSetupClicked;

    /// <summary>
    /// Fires whenever the Hub panel opens. The bool is <i>midFlow</i>: true while
    /// setup is waiting on the panel.
    /// </summary>
    public Action<bool, UnityHubCheckpoint>? HubPanelShown { get; set; }

    /// <summary>
    /// Fires when the user continues from the Hub panel. The flag is whether a
    /// setup task was waiting on it.
    /// </summary>
    public Action<bool>? HubContinued { get; set; }

    public UnitySetupSteps()
    {
        _strings = App.Services.GetRequiredService<TELNELIN.App.Services.ILocalizedStrings>();
        _hubTraySettings = App.Services.GetRequiredService<IUnityHubTraySettings>();
        _hubLocator = App.Services.GetRequiredService<IUnityHubLocator>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        _paths = App.Services.GetRequiredService<AppPaths>();
        InitializeComponent();

        // Re-renders the editor-install panel periodically so its time lines age
        // without a fresh progress report.
        _editorClock = DispatcherQueue.CreateTimer();
        // Fifteen seconds sets how coarsely the time lines age between reports.
        _editorClock.Interval = TimeSpan.FromSeconds(15);
        _editorClock.Tick += (_, _) => ShowEditorInstall();
        // Stop the timer once the control leaves the tree.
        Unloaded += (_, _) => _editorClock.Stop();
    }

    // ---------------------------------------------------------------
    // Panel targets: explicit element references for the host page.
    // ---------------------------------------------------------------

    public FrameworkElement ProgressTarget => CreateProgressPanel;

    public FrameworkElement StartSetupTarget => StartSetupButton;

    public FrameworkElement HubContinueTarget => HubContinueButton;

    // ---------------------------------------------------------------
    // Public API for the host page
    // ---------------------------------------------------------------

    public bool IsProgressShowing => CreateProgressPanel.Visibility == Visibility.Visible;

    public bool IsBriefShowing => CreateBriefPanel.Visibility == Visibility.Visible;

    public bool IsHubShowing => CreateHubTermsPanel.Visibility == Visibility.Visible;

    /// <summary>
    /// Whether stopping the worker at this stage can no longer be undone.
    /// </summary>
    public static bool IsUninterruptible(SetupStage stage) =>
        UnityRepairSession.IsUninterruptible(stage);

    /// <summary>Resource key for displaying a setup stage.</summary>
    public static string StageKey(SetupStage stage) => stage switch
    {
        SetupStage.CheckingEnvironment => "SetupStage_CheckingEnvironment",
        SetupStage.DownloadingUnityHub => "SetupStage_DownloadingUnityHub",
        SetupStage.InstallingUnityHub => "SetupStage_InstallingUnityHub",
        SetupStage.WaitingForUnityHubSignIn => "SetupStage_WaitingForUnityHubSignIn",
        SetupStage.InstallingUnityEditor => "SetupStage_InstallingUnityEditor",
        SetupStage.InstallingVrcGet => "SetupStage_InstallingVrcGet",
        SetupStage.CreatingProject => "SetupStage_CreatingProject",
        SetupStage.Ready => "SetupStage_Ready",
        _ => "SetupStage_CheckingEnvironment"
    };

    public void HideAll()
    {
        CreateProgressPanel.Visibility = Visibility.Collapsed;
        CreateBriefPanel.Visibility = Visibility.Collapsed;
        CreateHubTermsPanel.Visibility = Visibility.Collapsed;
    }

    public void ShowBrief()
    {
        HideAll();
        CreateBriefPanel.Visibility = Visibility.Visible;
    }

    public void ShowProgress()
    {
        HideAll();
        CreateProgressPanel.Visibility = Visibility.Visible;
    }

    public void ResetProgress()
    {
        CreateStageText.Text = _strings[StageKey(SetupStage.CheckingEnvironment)];
        CreateProgressBar.IsIndeterminate = true;
        // Clearing the stage forces the next report to start a fresh high-water mark even if it
        // repeats the previous stage.
        _barStage = null;
        _barHighest = 0;
        // Passing null also stops the clock and closes the stall bar.
        ShowEditorInstall(null);
    }

    /// <summary>The editor-install state the panel currently shows.</summary>
    private EditorInstallProgress? _editorLook;

    /// <summary>
    /// When <see cref="_editorLook"/> was last replaced — the clock that ages it.
    /// </summary>
    private long _editorLookAt;

    private SetupStage? _barStage;

    private double _barHighest;

    public void Report(SetupProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);
        // A report older than the state already shown is dropped whole, so stage text and bar
        // never step back to it.
        if (EditorInstallCopy.IsStale(progress.Editor, _editorLook)) return;
        CreateStageText.Text = _strings[StageKey(progress.Stage)];

        // One bar per stage: the high-water mark resets when the stage changes.
        if (_barStage != progress.Stage)
        {
            _barStage = progress.Stage;
            _barHighest = 0;
        }
        // The bar keeps a per-stage high-water mark: with percents 40 then 30 in one stage, the
        // bar stays at 0.4.
        var (indeterminate, fraction) = EditorInstallCopy.BarValue(progress.Percent, _barHighest);

        CreateProgressBar.IsIndeterminate = indeterminate;
        if (!indeterminate)
        {
            _barHighest = fraction;
            CreateProgressBar.Value = fraction * 100;
        }

        // The editor panel shows only while the Unity editor is being installed.
        ShowEditorInstall(progress.Stage == SetupStage.InstallingUnityEditor
            ? EditorInstallCopy.Merge(progress.Editor, _editorLook) ?? _editorLook
            : null);
    }

    private void ShowEditorInstall(EditorInstallProgress? look)
    {
        // The age clock restarts only when a different state object arrives; re-showing the same
        // object keeps its elapsed time growing.
        if (!ReferenceEquals(look, _editorLook))
        {
            _editorLook = look;
            _editorLookAt = Stopwatch.GetTimestamp();
        }
        if (look is null)
        {
            // With nothing to show, the timer stops so ticks do not re-render a hidden panel.
            _editorClock.Stop();
            EditorInstallPanel.Visibility = Visibility.Collapsed;
            CloseStallBar();
            return;
        }
        _editorClock.Start();
        ShowEditorInstall();
    }

    private void ShowEditorInstall()
    {
        if (_editorLook is not { } look) return;
        // Elapsed time since the state was replaced is folded in, so time lines and stall
        // questions can appear between progress reports.
        var lines = EditorInstallCopy.Describe(EditorInstallCopy.Aged(look, Stopwatch.GetElapsedTime(_editorLookAt)), _strings);
        EditorInstallDetailText.Text = lines.Detail;
        EditorInstallTimeText.Text = lines.Time;
        EditorInstallExpectationText.Text = lines.Expectation;
        EditorInstallPanel.Visibility = Visibility.Visible;
        // A stall question opens the bar with its retry and wait choices.
        if (lines.Stall is { } stall)
        {
            EditorStallBar.Title = stall.Title;
            EditorStallBar.Message = stall.Body;
            DisabledReason.SetText(EditorStallRetryButton, stall.RetryReason);
            EditorStallBar.Visibility = Visibility.Visible;
            EditorStallBar.IsOpen = true;
        }
        else
        {
            // No stall: hide the bar.
            CloseStallBar();
        }
    }

    private void CloseStallBar()
    {
        EditorStallBar.IsOpen = false;
        EditorStallBar.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Acts on the state currently shown; if no stall is attached the click does nothing.
    /// </summary>
    private void OnEditorStallRetryClicked(object sender, RoutedEventArgs e) =>
        _editorLook?.Stall?.Retry();

    private void OnEditorStallWaitClicked(object sender, RoutedEventArgs e) =>
        _editorLook?.Stall?.KeepWaiting();

    // ---------------------------------------------------------------
    // Unity Hub mid-setup instructions
    // ---------------------------------------------------------------

    /// <summary>
    /// Shows the Hub panel. Mid-flow, a checkpoint names a license the Hub has
    /// not yet accepted and no checkpoint asks for sign-in; outside the flow the
    /// panel shows the Hub's terms notice.
    /// </summary>
    public void ShowHub(bool midFlow, UnityHubCheckpoint reason = UnityHubCheckpoint.None)
    {
        // Mid-flow, checkpoints above None up to License pick the license copy; any other
        // checkpoint, None included, picks sign-in. Outside the flow the checkpoint is ignored.
        var (titleKey, messageKey) = reason switch
        {
            > UnityHubCheckpoint.None and <= UnityHubCheckpoint.License when midFlow => ("CreateProject_HubLicenseTitle", "CreateProject_HubLicenseMessage"),
            _ when midFlow => ("CreateProject_HubSignInTitle", "CreateProject_HubSignInMessage"),
            _ => ("CreateProject_HubTermsTitle", "CreateProject_HubTermsMessage"),
        };
        HubPanelTitle.Text = _strings[titleKey];
        HubPanelMessage.Text = _strings[messageKey];
        HubPanelNotFound.Text = _strings["CreateProject_HubLicenseNotFound"];
        // The not-found line belongs only to the exact License checkpoint, not to the lower ones
        // that share its title.
        HubPanelNotFound.Visibility =
            midFlow && reason == UnityHubCheckpoint.License ? Visibility.Visible : Visibility.Collapsed;
        HubPanelTrayTip.Text = _strings["CreateProject_HubTrayTip"];
        // The tip is shown unless both tray switches are verifiably on.
        HubPanelTrayTip.Visibility = _hubTraySettings.BothVerifiablyOn() ? Visibility.Collapsed : Visibility.Visible;
        HideAll();
        CreateHubTermsPanel.Visibility = Visibility.Visible;
        // Raised after the panel is visible, so handlers can rely on IsHubShowing.
        HubPanelShown?.Invoke(midFlow, reason);
    }

    /// <summary>
    /// Parks the pipeline on the Hub panel mid-setup. The returned task completes
    /// once the user continues from the panel, or is canceled with the token.
    /// </summary>
    public async Task WaitForHubSignInAsync(UnityHubCheckpoint reason, CancellationToken cancellationToken)
    {
        // RunContinuationsAsynchronously keeps the awaiting pipeline from resuming inline inside
        // the Continue click handler on the UI thread.
        var continuation = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _hubSignInContinue = continuation;
        // Disposing the registration when the wait ends stops a later cancellation from touching a
        // finished task; TrySetCanceled tolerates a race with TrySetResult.
        using var registration = cancellationToken.Register(() => continuation.TrySetCanceled(cancellationToken));
        // This may be called from a worker thread, so the panel is shown through the dispatcher
        // rather than directly.
        DispatcherQueue.TryEnqueue(() => ShowHub(midFlow: true, reason));
        try
        {
            // The continuation runs on a thread-pool thread (ConfigureAwait(false) and
            // RunContinuationsAsynchronously), so UI work after the await must go back through the
            // dispatcher; cancellation surfaces here as an exception and skips ShowProgress.
            await continuation.Task.ConfigureAwait(false);
        }
        finally
        {
            // Cleared in finally so a Continue click after completion or cancellation sees no
            // waiter and reports HubContinued(false).
            _hubSignInContinue = null;
        }
        DispatcherQueue.TryEnqueue(ShowProgress);
    }

    private void OnStartSetupClicked(object sender, RoutedEventArgs e)
    {
        StartSetupClicked?.Invoke(this, EventArgs.Empty);
    }

    private void OnOpenHubClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // When no Hub is found the click does nothing.
            var hub = _hubLocator.Locate();
            if (hub is not null)
            {
                ShellLauncher.TryStart(new ProcessStartInfo(hub) { UseShellExecute = true });
            }
        }
        catch (Exception exception)
        {
            // Logged only; the panel stays as it is.
            SetupLog.Write(_paths, $"opening Unity Hub failed{Environment.NewLine}{exception}");
        }
    }

    private void OnHubContinueClicked(object sender, RoutedEventArgs e)
    {
        // Acknowledgement is an explicit Continue, not a panel appearance.
        // Recorded before the waiter resumes.
        if (!_settings.Current.HubTermsNoticeSeen)
        {
            // Written before the waiter is released so the pipeline resuming sees the flag already
            // set.
            _settings.Update(s => s with { HubTermsNoticeSeen = true });
        }

        // Sampled once: the waiter clears the field as soon as it completes.
        var continuation = _hubSignInContinue;
        HubContinued?.Invoke(continuation is not null);
        // TrySetResult tolerates a task already canceled by its token.
        continuation?.TrySetResult();
    }
}
