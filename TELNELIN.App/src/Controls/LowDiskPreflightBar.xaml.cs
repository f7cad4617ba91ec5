/*
 * Turns a disk shortfall into a user answer: ConfirmAsync hands LowDiskPreflight.ConfirmAsync a
 * callback into AskAsync, which shows the bar and waits on _answer until a button, Dismiss, the
 * token or a newer prompt completes it. AskingChanged is raised when the bar appears or hides, and
 * ConfirmAsync calls Hide when it ends, whether it returns or throws.
 */
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.App.Controls;

public sealed partial class LowDiskPreflightBar : UserControl
{
    /// <summary>
    /// Null while nothing is asked; Hide clears it without completing it.
    /// </summary>
    private TaskCompletionSource<EditorLowDiskAnswer>? _answer;

    public LowDiskPreflightBar()
    {
        InitializeComponent();
        DesignSystem.ThemeSettings.AttachSkin(Resources);
    }

    public bool IsAsking => _answer is not null;

    public event EventHandler? AskingChanged;

    public async Task<EditorLowDiskAnswer> AskAsync(DiskShortfall shortfall, CancellationToken cancellationToken)
    {
        // A prompt still waiting is dismissed before this one takes its place.
        _answer?.TrySetResult(EditorLowDiskAnswer.Dismissed);

        // Asynchronous continuations keep a click handler's TrySetResult from resuming the
        // awaiting code inline.
        var answer = new TaskCompletionSource<EditorLowDiskAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
        _answer = answer;
        LowDiskPreflightInfo.Message = EditorNarrationStrings.DescribeLowDiskPreflight(App.Services.GetRequiredService<ILocalizedStrings>(), shortfall);
        Visibility = Visibility.Visible;
        AskingChanged?.Invoke(this, EventArgs.Empty);

        // Cancelling the token dismisses the prompt; the registration is disposed when the method
        // returns.
        using var _ = cancellationToken.Register(() => answer.TrySetResult(EditorLowDiskAnswer.Dismissed));
        // A TryAgain answer leaves the bar shown and _answer still set.
        var value = await answer.Task;

        // A newer prompt may have replaced ours; do not close its surface.
        if (ReferenceEquals(_answer, answer) && value != EditorLowDiskAnswer.TryAgain)
            Hide();
        return value;
    }

    // Probes the arriving project and answers with this bar or not at all.
    public async Task<bool> ConfirmAsync(string? projectPath, string where, CancellationToken cancellationToken)
    {
        var host = App.Services.GetRequiredService<IUnityEditorHost>();
        var journal = App.Services.GetRequiredService<ISessionJournal>();
        try
        {
            // The editor-alive check runs only for a non-empty path, and diagnostics go to the
            // session journal.
            return await LowDiskPreflight.ConfirmAsync(
                projectPath,
                projectPath is { Length: > 0 } && host.IsTrackedEditorAlive(projectPath),
                DriveSpace.Default,
                shortfall => AskAsync(shortfall, cancellationToken),
                (name, data) => journal.Record(JournalEventKind.Diagnostic, name, data),
                where);
        }
        finally
        {
            Hide();
        }
    }

    // Dismiss, do not proceed.
    public void Dismiss() => _answer?.TrySetResult(EditorLowDiskAnswer.Dismissed);

    private void Hide()
    {
        if (UiLifetime.App.Ended("lowDiskBar"))
            return;

        // With nothing shown and nothing pending, returning avoids a needless AskingChanged.
        if (_answer is null && Visibility == Visibility.Collapsed)
            return;

        _answer = null;
        Visibility = Visibility.Collapsed;
        AskingChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// TrySetResult makes later clicks no-ops once an answer is set, and with no prompt a click
    /// does nothing.
    /// </summary>
    private void OnTryAgainClick(object sender, RoutedEventArgs e) => _answer?.TrySetResult(EditorLowDiskAnswer.TryAgain);

    private void OnOpenAnywayClick(object sender, RoutedEventArgs e) => _answer?.TrySetResult(EditorLowDiskAnswer.OpenAnyway);

    private void OnCancelClick(object sender, RoutedEventArgs e) => _answer?.TrySetResult(EditorLowDiskAnswer.Cancel);
}
