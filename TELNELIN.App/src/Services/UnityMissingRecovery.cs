using System.Threading.Tasks;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.App.Views;
using Microsoft.Extensions.DependencyInjection;
using UiWindow = Microsoft.UI.Xaml.Window;

namespace TELNELIN.App.Services;

/// <summary>
/// The editor's side of recovery: offering the player a repair, allowed to say no. This opens
/// the repair dialog for the <see cref="IUnityMissingRecovery"/> contract.
/// </summary>
internal sealed class UnityMissingRecovery : IUnityMissingRecovery
{
    /// <summary>
    /// No broken editor is passed, so the dialog offers a fresh install only.
    /// </summary>
    public Task<bool> TryReinstallAsync(CancellationToken cancellationToken) =>
        OfferAsync(broken: null, cancellationToken);

    /// <summary>
    /// missingPart is not used; only the editor is handed to the dialog.
    /// </summary>
    public Task<bool> TryRepairBrokenAsync(
        UnityInstallation editor,
        string missingPart,
        CancellationToken cancellationToken) =>
        OfferAsync(editor, cancellationToken);

    private static Task<bool> OfferAsync(UnityInstallation? broken, CancellationToken cancellationToken)
    {
        // Returns false without queuing anything when the offer is already cancelled, the app is
        // closing or no main window exists.
        if (cancellationToken.IsCancellationRequested || App.IsClosing || App.MainWindow is not { } window)
        {
            return Task.FromResult(false);
        }

        // Continuations run asynchronously so the awaiting caller never resumes inline on the UI
        // thread inside the dialog's callback.
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        UnityRepairDialog? dialog = null;
        // Read and written only on the UI thread, through the dispatcher, so no lock is needed.
        var abandoned = false;
        if (!window.DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // Checked again on the UI thread because the caller may have abandoned or the app
                // ended between queuing and running.
                if (abandoned || UiLifetime.App.Ended("unityRepairPrompt") ||
                    window.Content?.XamlRoot is not { } xamlRoot)
                {
                    // TrySetResult keeps a later abandon or a second completion from throwing.
                    answer.TrySetResult(false);
                    return;
                }

                dialog = new UnityRepairDialog { XamlRoot = xamlRoot };
                dialog.BrokenEditor = broken;
                answer.TrySetResult(await dialog.RunAsync());
            }
            // A dialog that cannot be shown is logged, then treated as an offer not made.
            catch (Exception exception)
            {
                TELNELIN.Core.Setup.SetupLog.Write(
                    App.Services.GetRequiredService<AppPaths>(),
                    $"Unity repair offer failed{Environment.NewLine}{exception}");
                answer.TrySetResult(false);
            }
        }))
        {
            // Already shutting down.
            return Task.FromResult(false);
        }

        return CancellableAnswer.RaceAsync(answer.Task, Abandon, cancellationToken);

        void Abandon()
        {
            // The dialog is created on the UI thread, which the caller may not be on, so the
            // abandon is queued there too.
            window.DispatcherQueue.TryEnqueue(() => { abandoned = true; if (!UiLifetime.App.Ended("unityRepairPrompt")) dialog?.Abandon(); });
        }
    }
}
