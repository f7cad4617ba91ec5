/*
 * Asks the user, in a modal ContentDialog on the main window's dispatcher, whether to clear space
 * and try again, open anyway without recording, or cancel, and returns the choice as a task that
 * callers on any thread can await. AskAsync queues the dialog build onto the UI thread and fills a
 * TaskCompletionSource from the dialog result or from a failure. That task is then raced against
 * the cancellation token. On cancellation, a second queued callback marks the request abandoned
 * and hides the dialog if it is already showing.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Services;

/// <summary>
/// The app's <see cref="IEditorLowDiskPrompt"/>: the out-of-space question, raised on the
/// UI thread. Bridges call from worker threads, so the dialog is marshalled to the dispatcher and
/// the answer handed back through a completion source.
/// </summary>
internal sealed class EditorLowDiskPrompt : IEditorLowDiskPrompt
{
    public Task<EditorLowDiskAnswer> AskAsync(DiskShortfall shortfall, CancellationToken cancellationToken)
    {
        // Every early exit answers CancelOperation without touching the UI, so a closing app or a
        // missing window does not leave a worker waiting on a prompt.
        if (cancellationToken.IsCancellationRequested || App.IsClosing || App.MainWindow is not { } window)
            return Task.FromResult(EditorLowDiskAnswer.CancelOperation);

        // RunContinuationsAsynchronously keeps the awaiting caller's continuation from running
        // inline on the UI thread when the dispatcher callback sets the result.
        var answer = new TaskCompletionSource<EditorLowDiskAnswer>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // The dialog and the abandoned flag are shared by the show callback and the cancel
        // callback. Both callbacks are queued to the same dispatcher, so these values are only
        // touched on that thread.
        ContentDialog? dialog = null;
        var abandoned = false;

        var queued = window.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, async () =>
        {
            try
            {
                // This is rechecked on the UI thread because the cancel callback may have run
                // first, or the app may have ended between queuing and running.
                if (abandoned || UiLifetime.App.Ended("lowDiskPrompt") || window.Content?.XamlRoot is not { } root)
                {
                    answer.TrySetResult(EditorLowDiskAnswer.CancelOperation);
                    return;
                }

                var strings = App.Services.GetRequiredService<ILocalizedStrings>();
                dialog = new ContentDialog
                {
                    Tag = nameof(EditorLowDiskPrompt),
                    RequestedTheme = ThemeSettings.EffectiveElementTheme,
                    XamlRoot = root,
                    Title = strings["LowDisk_Title"],
                    Content = new TextBlock
                    {
                        Text = EditorNarrationStrings.DescribeLowDiskPrompt(strings, shortfall),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    PrimaryButtonText = strings["LowDisk_TryAgain"],
                    SecondaryButtonText = strings["LowDisk_OpenAnyway"],
                    CloseButtonText = strings["LowDisk_Cancel"],
                    DefaultButton = ContentDialogButton.Primary,
                };
                // A null from DialogGate.TryShowAsync means no answer came from the dialog and
                // maps to CancelOperation. Any result other than the primary or secondary button,
                // such as the close button's None, maps to Dismissed.
                answer.TrySetResult(await DialogGate.TryShowAsync(dialog, nameof(AskAsync))
                    is { } choice
                        ? choice switch
                        {
                            ContentDialogResult.Primary => EditorLowDiskAnswer.ClearAndContinue,
                            ContentDialogResult.Secondary => EditorLowDiskAnswer.ContinueWithoutRecording,
                            _ => EditorLowDiskAnswer.Dismissed,
                        }
                        : EditorLowDiskAnswer.CancelOperation);
            }
            catch (Exception ex)
            {
                // A failure is logged and still answered, so the awaiting caller always gets a
                // result.
                SetupLog.Write(App.Services.GetRequiredService<AppPaths>(), $"Low disk prompt failed{Environment.NewLine}{ex}");
                answer.TrySetResult(EditorLowDiskAnswer.CancelOperation);
            }
        });
        // If the dispatcher refuses the work item, nothing would ever set the completion source,
        // so the method answers at once.
        if (!queued)
            return Task.FromResult(EditorLowDiskAnswer.CancelOperation);

        // RaceAsync gets CancelOperation as the fallback answer, plus a callback that queues the
        // abandon step onto the dispatcher.
        return CancellableAnswer.RaceAsync(answer.Task, EditorLowDiskAnswer.CancelOperation, () =>
        {
            window.DispatcherQueue.TryEnqueue(() =>
            {
                // Setting abandoned stops a show callback that has not run yet from opening the
                // dialog. Hide closes a dialog that is already open.
                abandoned = true;
                if (!UiLifetime.App.Ended("lowDiskPrompt"))
                    dialog?.Hide();
            });
        }, cancellationToken);
    }
}
