/*
 * Runs the user-facing flow that makes a lighter copy of an avatar project at a chosen rank.
 * RunAsync estimates the copy off the UI thread, checks that it fits on disk, asks for
 * confirmation, then keeps a cancellable progress dialog open while the editor saves its scene and
 * the lite service builds the copy. Each exit writes a journal event, and errors are also written
 * to the setup log and shown in a notice dialog. Every dialog goes through DialogGate, which may
 * decline to show one. The result is the new project's id, or null on refusal, cancellation or
 * failure.
 */
using System.Diagnostics;
using System.Globalization;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Upload;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

internal sealed class LiteVersionFlow
{
    private readonly XamlRoot _xamlRoot;
    private readonly ILocalizedStrings _strings;
    private readonly IAvatarProjectImporter _importer;
    private readonly ILiteVersionService _lite;
    private readonly IUnityBridgeClient _bridge;
    private readonly IEditorBusyTracker _busy;
    private readonly ISessionJournal _journal;
    private readonly AppPaths _paths;

    public LiteVersionFlow(
        XamlRoot xamlRoot,
        ILocalizedStrings strings,
        IAvatarProjectImporter importer,
        ILiteVersionService lite,
        IUnityBridgeClient bridge,
        IEditorBusyTracker busy,
        ISessionJournal journal,
        AppPaths paths)
    {
        _xamlRoot = xamlRoot;
        _strings = strings;
        _importer = importer;
        _lite = lite;
        _bridge = bridge;
        _busy = busy;
        _journal = journal;
        _paths = paths;
    }

    /// <summary>
    /// Returns null on every path except a completed copy that yields a project, so callers only
    /// have to check for null.
    /// </summary>
    public async Task<Guid?> RunAsync(LiteVersionRequest request)
    {
        // Recorded before any work, so even an estimate that throws leaves a start event to pair
        // with its failure.
        Journal("LiteStarted", new Dictionary<string, string> { ["targetRank"] = LiteVersionPlan.WireRank(request.Rank) });
        string name = _strings.Format("Studio_LiteNameFormat", request.SourceName);

        AvatarCopyEstimate estimate;
        try
        {
            // The estimate runs on a pool thread and uses the same formatted name that CreateAsync
            // later receives.
            estimate = await Task.Run(() => _importer.EstimateCopy(request.SourceId, name));
        }
        catch (AvatarCopyException ex)
        {
            // AvatarCopyException is caught before the general handler, so it gets the
            // "binaryScene" outcome and its own message rather than a generic error.
            SetupLog.Write(_paths, $"lighter version estimate failed{Environment.NewLine}{ex}");
            Journal("LiteFailed", new Dictionary<string, string> { ["outcome"] = "binaryScene" });
            await ShowNoticeAsync(_strings["Home_CopyBinarySceneMessage"]);
            return null;
        }
        catch (Exception ex)
        {
            SetupLog.Write(_paths, $"lighter version estimate failed{Environment.NewLine}{ex}");
            Journal("LiteFailed", new Dictionary<string, string> { ["outcome"] = "error", ["errorType"] = ex.GetType().Name });
            await ShowNoticeAsync(_strings["Studio_LiteFailedMessage"]);
            return null;
        }

        // Stops before the confirm dialog and reports NeededBytes both in the journal and,
        // formatted by ByteSizeText, in the notice.
        if (!estimate.FitsOnDisk)
        {
            Journal("LiteFailed", new Dictionary<string, string>
            {
                ["outcome"] = "noSpace",
                ["bytes"] = estimate.NeededBytes.ToString(CultureInfo.InvariantCulture),
            });
            await ShowNoticeAsync(_strings.Format("Studio_LiteNoSpaceMessageFormat", ByteSizeText.Format(estimate.NeededBytes)));
            return null;
        }

        var confirm = new ContentDialog
        {
            Tag = "StudioLiteConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = _xamlRoot,
            Title = _strings["Studio_LiteConfirmTitle"],
            Content = new TextBlock
            {
                Text = _strings.Format(
                    "Studio_LiteConfirmMessageFormat",
                    name,
                    request.SourceName,
                    _strings[RankKey(request.Rank)],
                    ByteSizeText.Format(estimate.Bytes),
                    ByteSizeText.Format(estimate.RebuildBytes)),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = _strings["Studio_LiteConfirmButton"],
            CloseButtonText = _strings["Studio_LiteCancel"],
            DefaultButton = ContentDialogButton.Primary,
        };

        // A null result means the gate refused the dialog, which is a different case from the user
        // closing it.
        ContentDialogResult? choice = await DialogGate.TryShowAsync(confirm);
        if (!choice.HasValue)
        {
            SetupLog.Write(_paths, "lighter version: the confirm dialog was refused, another dialog holds the window");
            Journal("LiteConfirmRefused");
            return null;
        }
        if (choice.Value != ContentDialogResult.Primary)
        {
            Journal("LiteCancelled", new Dictionary<string, string> { ["stage"] = "confirm" });
            return null;
        }

        Journal("LiteConfirmed", new Dictionary<string, string>
        {
            ["bytes"] = estimate.Bytes.ToString(CultureInfo.InvariantCulture),
            ["files"] = estimate.FileCount.ToString(CultureInfo.InvariantCulture),
            ["rebuildBytes"] = estimate.RebuildBytes.ToString(CultureInfo.InvariantCulture),
        });

        // Taken before the save, so elapsedMs covers both the scene save and the copy.
        long started = Stopwatch.GetTimestamp();
        var bar = new ProgressBar { IsIndeterminate = true };
        var panel = new StackPanel { Spacing = 12, MinWidth = 320 };
        panel.Children.Add(bar);
        panel.Children.Add(new TextBlock
        {
            Text = _strings["Studio_LiteCopyingCaption"],
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.7,
        });

        // The token is shared by the save and the copy, and the progress dialog's close button
        // cancels it. The using declaration disposes it when the method returns.
        using var cancellation = new CancellationTokenSource();
        var progressDialog = new ContentDialog
        {
            Tag = "StudioLiteProgress",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = _xamlRoot,
            Title = _strings.Format("Studio_LiteCopyingTitleFormat", name),
            Content = panel,
            CloseButtonText = _strings["Studio_LiteCancel"],
        };
        progressDialog.CloseButtonClick += (_, _) => cancellation.Cancel();
        // Not awaited here: the dialog stays open while the work runs and is awaited only after
        // Hide.
        Task<ContentDialogResult?> showing = DialogGate.TryShowAsync(progressDialog);

        AvatarImportResult? result = null;
        string? failure = null;
        // Tells AvatarCopyFailures.Classify whether the exception came from the scene save. It is
        // cleared only after the save succeeds, so a throw from SaveSceneAsync, or the
        // BridgeException below, is classified with saving true.
        bool saving = false;
        try
        {
            saving = true;
            // The busy scope covers only the scene save, not the copy.
            using (_busy.Begin())
            {
                if (!(await _bridge.SaveSceneAsync(cancellation.Token)).Saved)
                    throw new BridgeException(BridgeErrorCode.CommandFailed, "the editor did not save the scene", method: "saveScene");
            }
            saving = false;

            var progress = new Progress<AvatarImportProgress>(p =>
            {
                // Throttles UI updates to every 25th item plus the last one. For example, with
                // Total 60 the bar moves at 25, 50 and 60. The first update switches the bar from
                // indeterminate to determinate.
                if (p.Done % 25 == 0 || p.Done == p.Total)
                {
                    bar.IsIndeterminate = false;
                    bar.Maximum = p.Total;
                    bar.Value = p.Done;
                }
            });
            result = await _lite.CreateAsync(request.SourceId, name, request.Rank, request.SourceRank, progress, cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation leaves failure null, so the method skips the notice and returns null
            // through the result check below.
            Journal("LiteCancelled", new Dictionary<string, string> { ["stage"] = "copy" });
        }
        catch (Exception ex)
        {
            SetupLog.Write(_paths, $"lighter version copy failed{Environment.NewLine}{ex}");
            AvatarCopyFailureKind kind = AvatarCopyFailures.Classify(ex, saving);
            // The classified kind chooses the message key, with Studio_LiteFailedMessage given as
            // the fallback key.
            failure = CopyFailureCopy.MessageKey(kind, "Studio_LiteFailedMessage");
            Journal("LiteFailed", JournalError.WithReason(new Dictionary<string, string>
            {
                ["outcome"] = AvatarCopyFailures.Outcome(kind),
                ["errorType"] = ex.GetType().Name,
            }, ex));
        }

        // The progress dialog is closed and its task awaited before any notice, so the notice is
        // not shown while this dialog still holds the window.
        progressDialog.Hide();
        await showing;

        if (failure is not null)
        {
            await ShowNoticeAsync(_strings[failure]);
            return null;
        }

        // Reached with a null result after cancellation, or when the service returns no project.
        // Both return null without a notice.
        if (result?.Project is not AvatarProject project)
            return null;

        // SourceRank is journaled as "unknown" when the request has none, and ids use the
        // hyphen-free "N" format.
        Journal("LiteLanded", new Dictionary<string, string>
        {
            ["projectId"] = project.Id.ToString("N"),
            ["sourceId"] = request.SourceId.ToString("N"),
            ["targetRank"] = LiteVersionPlan.WireRank(request.Rank),
            ["sourceRank"] = request.SourceRank ?? "unknown",
            ["elapsedMs"] = ((long)Stopwatch.GetElapsedTime(started).TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
        });
        return project.Id;
    }

    /// <summary>
    /// Any rank other than Good falls back to the medium label.
    /// </summary>
    private static string RankKey(LiteRank rank)
        => rank == LiteRank.Good ? "Upload_PerfRankGood" : "Upload_PerfRankMedium";

    /// <summary>
    /// Shows a single-button failure notice. If the gate refuses the dialog, the message is dropped
    /// silently.
    /// </summary>
    private async Task ShowNoticeAsync(string message)
    {
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "StudioLiteNotice",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = _xamlRoot,
            Title = _strings["Studio_LiteFailedTitle"],
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = _strings["Studio_LiteClose"],
        });
    }

    /// <summary>
    /// Every event from this flow is recorded with the Action kind.
    /// </summary>
    private void Journal(string name, IReadOnlyDictionary<string, string>? data = null)
        => _journal.Record(JournalEventKind.Action, name, data);
}

/// <summary>
/// SourceRank is optional and is passed unchanged to the lite service.
/// </summary>
internal sealed record LiteVersionRequest(Guid SourceId, string SourceName, LiteRank Rank, string? SourceRank);
