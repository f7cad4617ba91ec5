namespace TELNELIN.Core.Storage;

using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;

/// <summary>
/// Best-effort file and directory deletion: a held file gets one retry, and a
/// deletion that still fails is recorded in the session journal.
/// </summary>
internal static class BestEffortDelete
{
    // Invoked when a deletion is about to be retried, with the call site's name.
    internal static readonly AsyncLocal<Action<string>?> Retrying = new();

    public static bool File(string path, string site, ISessionJournal? journal) =>
        Run(() => System.IO.File.Delete(path), site, journal);

    public static bool Directory(string path, string site, ISessionJournal? journal) =>
        Run(() => System.IO.Directory.Delete(path, recursive: true), site, journal);

    /// <summary>
    /// A directory that is already gone counts as success, and a missing file does not throw from
    /// File.Delete, so deleting twice is harmless.
    /// </summary>
    private static bool Run(Action delete, string site, ISessionJournal? journal) =>
        HeldFileRetry.Try(
            io: () =>
            {
                try { delete(); }
                catch (DirectoryNotFoundException) { /* already gone */ }
            },
            retrying: () => Retrying.Value?.Invoke(site),
            retried: (failure, recovered) =>
            {
                // Only a failure that survived the retry is journalled; a deletion that recovered
                // on retry records nothing.
                if (!recovered)
                    journal?.Record(JournalEventKind.Milestone, "BestEffortDeleteFailed",
                        new Dictionary<string, string>
                        {
                            ["site"] = site,
                            ["error"] = failure.GetType().Name,
                            ["hresult"] = SetupIoCause.Hex(failure.HResult),
                        });
            });
}
