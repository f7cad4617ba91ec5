/*
 * Runs a dialog that repairs a missing or broken Unity editor install. RunAsync reads BrokenEditor
 * to choose between an automatic repair offer and manual-only instructions, shows the dialog
 * through DialogGate, and returns the session's Repaired flag once it closes. Starting setup calls
 * RunSetupAsync, which removes the broken install first and then runs the bootstrapper with
 * progress reporting. A run ends by hiding the dialog, by showing a success note, or by showing an
 * error with a suggested fix. The shared UnityRepairSession holds the stage, in-flight and abandon
 * state that the close, abandon and pick handlers consult.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.App.Views;

/// <summary>奇怪的情形不只缺编译器:Unity 自己在位置上坏了(装到一半断电/装错根目录)。</summary>
public sealed partial class UnityRepairDialog : ContentDialog
{
    private readonly IEnvironmentBootstrapper _bootstrapper;
    private readonly IUnityInstaller _installer;
    private readonly ILocalizedStrings _strings;
    private readonly IAppSettingsService _settings;
    private readonly KnownGoodVersions _versions;
    private readonly ISessionJournal _journal;
    private readonly AppPaths _paths;

    /// <summary>
    /// Holds the XAML close-button text, so it can be restored after progress reports blank the
    /// button or other text replaces it.
    /// </summary>
    private readonly string _cancelText;
    private readonly UnityRepairSession _session = new();
    /// <summary>
    /// The fix behind the message bar's button. ShowMessage sets it and OnFixClicked reads it; None
    /// means the button is hidden and PickAsync does nothing.
    /// </summary>
    private SetupFailureCopy.Fix _pendingFix = SetupFailureCopy.Fix.None;
    /// <summary>
    /// Set when the broken install cannot be removed; OnOpened then hides the setup steps.
    /// </summary>
    private bool _manualOnly;
    /// <summary>
    /// Comma-joined module names, so modules A and B give "A, B". While it is non-null, a
    /// successful run stays open with an add-back note instead of hiding.
    /// </summary>
    private string? _modulesToAddBack;
    /// <summary>
    /// Filled from progress reports or from a failure's exception, and passed to
    /// SetupFailureCopy.LeftoverNote.
    /// </summary>
    private string? _leftoverMovedTo;

    public UnityRepairDialog()
    {
        _bootstrapper = App.Services.GetRequiredService<IEnvironmentBootstrapper>();
        _installer = App.Services.GetRequiredService<IUnityInstaller>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        _versions = App.Services.GetRequiredService<KnownGoodVersions>();
        _journal = App.Services.GetRequiredService<ISessionJournal>();
        _paths = App.Services.GetRequiredService<AppPaths>();
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
        // This must follow InitializeComponent, because the XAML supplies the initial
        // CloseButtonText.
        _cancelText = CloseButtonText;

        // Showing the Hub panel hides the repair offer and puts back the cancel text.
        SetupSteps.HubPanelShown = (_, _) => { RepairOfferPanel.Visibility = Visibility.Collapsed; CloseButtonText = _cancelText; };
    }

    /// <summary>调用方要修复的那份已损坏的编辑器安装;为 null 时表示 Unity 缺失。</summary>
    public UnityInstallation? BrokenEditor { get; set; }

    public async Task<bool> RunAsync()
    {
        _session.BrokenEditor = BrokenEditor;
        // Stays "missing" when BrokenEditor is null. The value is only journaled.
        var cause = "missing";
        if (BrokenEditor is { } broken)
        {
            Title = _strings["UnityRepair_BrokenTitle"];
            // The broken install is judged against the known-good version. Removable selects the
            // automatic repair path.
            var offer = UnityRepairSession.DescribeBroken(broken, _versions.Unity.Version);
            if (offer.Removable)
            {
                cause = "broken";
                RepairMessageText.Text = _strings["UnityRepair_BrokenMessage"];
                // An empty module list leaves _modulesToAddBack null, so no add-back note appears
                // after installing.
                if (offer.Modules.Count > 0)
                {
                    _modulesToAddBack = string.Join(", ", offer.Modules.Select(m => m.Name));
                    RepairModulesText.Text = _strings.Format("UnityRepair_BrokenModulesFormat", _modulesToAddBack);
                    RepairModulesText.Visibility = Visibility.Visible;
                }
            }
            else
            {
                cause = "brokenManual";
                RepairMessageText.Text = _strings.Format("UnityRepair_BrokenManualFormat", _versions.Unity.Version);
                _manualOnly = true;
            }
        }

        Journal("UnityRepairShown", new Dictionary<string, string> { ["cause"] = cause });
        // A null result from TryShowAsync counts as the dialog never being shown, and the session
        // records a refusal before the outcome is journaled.
        if (await DialogGate.TryShowAsync(this) is null)
        {
            _session.Refused();
        }
        Journal("UnityRepairClosed", new Dictionary<string, string> { ["outcome"] = _session.ClosedAs });
        return _session.Repaired;
    }

    public void Abandon()
    {
        // Abandon can arrive at any time. Only when the session returns Hide is the dialog hidden
        // now; otherwise OnOpened hides it once the session reports Abandoned.
        if (_session.Abandon() == UnityRepairSession.AbandonStep.Hide)
        {
            Hide();
        }
    }

    private void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        SetupSteps.ShowBrief();
        if (_manualOnly)
        {
            SetupSteps.Visibility = Visibility.Collapsed;
        }

        // Handles an Abandon that came in before the dialog had opened.
        if (_session.Abandoned)
        {
            Hide();
        }
    }

    private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // When the session's Closing returns true, the close is vetoed and the dialog stays open.
        if (_session.Closing())
        {
            args.Cancel = true;
        }
    }

    // ---------------------------------------------------------------------
    // 启动修复
    // ---------------------------------------------------------------------

    private async void OnStartSetupClicked(object? sender, EventArgs e)
    {
        try
        {
            // An async void handler has no caller to observe a failure, so every exception is
            // logged here.
            await RunSetupAsync(trigger: "brief");
        }
        catch (Exception ex)
        {
            LogFailure("starting the Unity repair", ex);
        }
    }

    private async Task RunSetupAsync(string trigger)
    {
        // Clears the previous message and offer so a retry starts from the progress view.
        RepairMessageBar.IsOpen = false;
        RepairOfferPanel.Visibility = Visibility.Collapsed;
        SetupSteps.ShowProgress();
        SetupSteps.ResetProgress();

        using var cts = new CancellationTokenSource();
        // The session gets the cancel delegate so its own abandon and close logic can stop this
        // run. The source is disposed when the method exits.
        _session.RunStarted(cts.Cancel);
        var started = Stopwatch.GetTimestamp();
        Journal("UnityRepairStarted", new Dictionary<string, string> { ["trigger"] = trigger });
        // Progress<T> created on the UI thread runs callbacks there, so controls can be touched. A
        // leftover path is only stored, Hub sign-in waits are skipped, and the close button goes
        // blank while the session hides cancel.
        var progress = new Progress<SetupProgress>(p =>
        {
            if (p.LeftoverMovedTo is { } leftover) { _leftoverMovedTo = leftover; return; }
            if (p.Stage == SetupStage.WaitingForUnityHubSignIn) { return; }
            _session.Stage = p.Stage;
            SetupSteps.Report(p);
            CloseButtonText = _session.CancelHidden ? "" : _cancelText;
        });

        try
        {
            // The broken install is removed before the bootstrapper runs, so the bootstrapper
            // works from a cleared location.
            await _session.RemoveBrokenFirstAsync(_installer, cts.Token);
            await _bootstrapper.EnsureReadyAsync(progress,
                SetupSteps.WaitForHubSignInAsync,
                cts.Token);
            _session.Installed();
            JournalRun("installed", started);
            var note = _modulesToAddBack is null
                ? null
                : _strings.Format("UnityRepair_ModulesAddBackFormat", _modulesToAddBack);
            var leftover = SetupFailureCopy.LeftoverNote(_leftoverMovedTo, _strings);
            // With either note present the dialog stays open with a Success message and a done
            // button; with neither it hides at once.
            if (note is not null || leftover is not null)
            {
                SetupSteps.Visibility = Visibility.Collapsed;
                RepairOfferPanel.Visibility = Visibility.Collapsed;
                ShowMessage(InfoBarSeverity.Success,
                    string.Join(" ", new[] { note, leftover }.OfType<string>()));
                CloseButtonText = _strings["UnityRepair_DoneButton"];
                return;
            }

            Hide();
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            _session.Cancelled();
            JournalRun("cancelled", started);
            Hide();
        }
        catch (Exception ex)
        {
            // When the session marks the failure as moot, the dialog hides without showing an
            // error.
            var moot = _session.Failed();
            LogFailure("Unity repair", ex);
            JournalRun("failed", started, ex);
            // A leftover path carried by the exception overrides one reported earlier through
            // progress.
            _leftoverMovedTo = SetupStepException.Find(ex)?.MovedLeftover ?? _leftoverMovedTo;
            if (moot)
            {
                Hide();
                return;
            }
            // The exception and last stage map to the message text and the fix offered on
            // RepairFixButton.
            var (text, fixKind) = SetupFailureCopy.Describe(ex, _session.Stage, _strings, _versions.Unity.Version);
            ShowMessage(InfoBarSeverity.Error, text, fixKind);
            RepairOfferPanel.Visibility = Visibility.Visible;
            SetupSteps.ShowBrief();
        }
        finally
        {
            // Puts back the cancel text, which progress reports may have blanked.
            CloseButtonText = _cancelText;
        }
    }

    // ---------------------------------------------------------------------
    // 手动选择 Unity / Hub
    // ---------------------------------------------------------------------

    private async void OnChooseUnityClicked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        try { await PickAsync(SetupFailureCopy.Fix.ChooseUnity); }
        catch (Exception ex) { LogFailure("choose Unity manually", ex); }
    }

    private async void OnFixClicked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Retries the fix offered by the most recent message.
        try { await PickAsync(_pendingFix); }
        catch (Exception ex) { LogFailure("choose Unity manually", ex); }
    }

    /// <summary>让用户手动选择可执行文件;选的是 Hub 时接着重新运行安装,否则记下选择并关闭对话框。</summary>
    private async Task PickAsync(SetupFailureCopy.Fix fix)
    {
        // Does nothing when there is no fix to apply or a setup run is already active.
        if (fix == SetupFailureCopy.Fix.None || _session.RunInFlight) { return; }

        try
        {
            var picked = Win32FileDialogs.PickFile(".exe");
            if (picked is null)
            {
                JournalPick(fix, "cancelled");
                return; // 放弃选择,留在原地继续选
            }

            // ApplyPick returns whether the pick was accepted, a note, and an outcome string for
            // the journal. A rejected pick shows a warning that keeps the same fix on offer.
            var (applied, note, outcome) = SetupFailureCopy.ApplyPick(fix, picked, _settings, _versions, _strings);
            JournalPick(fix, outcome);
            if (!applied)
            {
                ShowMessage(InfoBarSeverity.Warning, note ?? string.Empty, fix);
                return;
            }
        }
        catch (Exception ex)
        {
            LogFailure("choose Unity manually", ex);
            ShowMessage(InfoBarSeverity.Error, _strings["CreateProject_Failed"]);
            return;
        }

        // A Hub pick reruns setup outside the try block, because RunSetupAsync reports its own
        // failures.
        if (fix == SetupFailureCopy.Fix.ChooseHub)
        {
            await RunSetupAsync(trigger: "fix");
            return;
        }

        // Any other accepted pick is recorded on the session and closes the dialog.
        _session.Picked();
        Hide();
    }

    private void ShowMessage(InfoBarSeverity severity, string message, SetupFailureCopy.Fix fix = SetupFailureCopy.Fix.None)
    {
        RepairMessageBar.Severity = severity;
        RepairMessageBar.Message = message;
        RepairMessageBar.IsOpen = true;
        // Every message replaces the pending fix. The default None hides the fix button.
        _pendingFix = fix;
        RepairFixButton.Content = SetupFailureCopy.FixButtonText(fix, _strings);
        RepairFixButton.Visibility = fix == SetupFailureCopy.Fix.None ? Visibility.Collapsed : Visibility.Visible;
    }

    private void LogFailure(string context, Exception exception)
        => SetupLog.Write(_paths, $"{context} failed{Environment.NewLine}{exception}");

    private void Journal(string name, IReadOnlyDictionary<string, string>? data = null)
        => _journal.Record(JournalEventKind.Setup, name, data);

    private void JournalRun(string outcome, long startedTimestamp, Exception? failure = null)
    {
        // Records the stage reached and the elapsed milliseconds, truncated and formatted with the
        // invariant culture.
        var data = new Dictionary<string, string>
        {
            ["outcome"] = outcome,
            ["stage"] = _session.Stage.ToString(),
            ["elapsedMs"] = ((long)Stopwatch.GetElapsedTime(startedTimestamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
        };
        if (failure is not null)
        {
            // Failure details are added only for failed runs, using the tools directory as
            // context.
            JournalError.WithSetupFailure(data, failure, _paths.ToolsDirectory);
        }
        Journal("UnityRepairFinished", data);
    }

    private void JournalPick(SetupFailureCopy.Fix fix, string outcome)
        => Journal("UnityRepairFixPicked", new Dictionary<string, string> { ["fix"] = fix.ToString(), ["outcome"] = outcome });
}
