using TELNELIN.Core;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.Services;

/// <summary>
/// Journals the two facts from which "a user saw a failure but never sent a report" is derived.
/// </summary>
internal static class UploadFailureJournal
{
    public static void Shown(ISessionJournal journal, string step, Exception failure)
    {
        ArgumentNullException.ThrowIfNull(journal);
        // Shown and Unshown record the same data, so the two can be compared by step and error to
        // find failures that were seen but never reported.
        journal.Record(JournalEventKind.Note, "UploadFailedShown", Data(step, failure));
    }

    /// <param name="onUnshown">
    /// Run when the task faults, before UploadFailedUnshown is recorded.
    /// </param>
    public static void Observe(Task run, string operation, string step, ISessionJournal journal, Action? onUnshown = null)
    {
        ArgumentNullException.ThrowIfNull(journal);
        // Only a faulted task runs the callback; a task that completes or is cancelled records
        // nothing here.
        run.FireAndForget(operation, failure =>
        {
            // The caller's callback runs first, so its effects come before the journal entry.
            onUnshown?.Invoke();
            journal.Record(JournalEventKind.Note, "UploadFailedUnshown", Data(step, failure));
        });
    }

    public static Dictionary<string, string> Data(string step, Exception failure)
    {
        // Each With step adds its own keys to the same dictionary, starting from step and error,
        // so a key added later replaces an earlier one with the same name.
        var data = JournalError
            .WithBuildRefusal(JournalError.WithUploadCause(JournalError.WithBuildStage(JournalError.WithReason(new Dictionary<string, string>
            {
                ["step"] = step,
                ["error"] = JournalError.Code(failure),
            }, failure), failure), failure), failure);
        // The transfer facts are added in place on the finished dictionary, not wrapped like the
        // others.
        JournalError.WithTransferFacts(data, failure);
        return data;
    }
}
