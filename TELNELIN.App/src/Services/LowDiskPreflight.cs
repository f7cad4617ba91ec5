using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Storage;

namespace TELNELIN.App.Services;

/// <summary>
/// Asks before the editor opens a project whose drive has too little room left.
/// </summary>
/// <remarks>
/// <para>
/// The caller shows the prompt and records the journal entry; this class only decides, which keeps the
/// decision testable.
/// </para>
/// </remarks>
internal static class LowDiskPreflight
{
    public const string JournalEvent = "EditorLowDiskPreflight";

    /// <param name="projectPath">The project this decision is about.</param>
    /// <param name="editorRunning">Whether the editor is already running at the moment of the request.</param>
    /// <param name="freeSpace">Reads the free space of the project's drive.</param>
    /// <param name="ask">
    /// Shows the prompt and returns the answer. Called again after Try again only if the shortfall has not
    /// cleared.
    /// </param>
    /// <param name="journal">Records the outcome.</param>
    public static async Task<bool> ConfirmAsync(
        string? projectPath,
        bool editorRunning,
        IFreeSpaceReader freeSpace,
        Func<DiskShortfall, Task<EditorLowDiskAnswer>> ask,
        Action<string, IReadOnlyDictionary<string, string>> journal,
        string where)
    {
        // No project path or an editor that is already running means nothing to guard, so the open
        // goes ahead unasked.
        if (string.IsNullOrEmpty(projectPath) || editorRunning) return true;
        var neededBytes = EditorDiskCheck.NeededBytes(projectPath);
        // A null shortfall means the drive has room, or reports none, so there is no prompt.
        if (DriveSpace.Shortfall(freeSpace, projectPath, neededBytes) is not { } shortfall) return true;
        var tries = 0;
        while (true)
        {
            var answer = await ask(shortfall);
            if (answer == EditorLowDiskAnswer.TryAgain)
            {
                if (DriveSpace.Shortfall(freeSpace, projectPath, neededBytes) is not { } still)
                {
                    // The shortfall is gone; an unreadable drive counts as cleared too.
                    Log(freeSpace.FreeBytes(projectPath) is null ? "unreadable" : "freed", tries + 1);
                    return true;
                }
                // The prompt shows again with the fresh shortfall, and the log reports the numbers
                // from the latest check.
                shortfall = still;
                tries++;
                continue;
            }
            // Only Open anyway lets the open proceed; Cancelled and any other answer, such as
            // closing the prompt, refuse it.
            var result = answer == EditorLowDiskAnswer.OpenAnyway;
            Log(result ? "openAnyway" : answer == EditorLowDiskAnswer.Cancel ? "cancelled" : "closed", tries);
            return result;
        }

        // Sizes are logged in whole MiB, rounded down: 1,610,612,736 bytes logs as 1536. A needed
        // size of exactly 5 GiB is logged as a first open.
        void Log(string outcome, int tries) => journal(JournalEvent, new Dictionary<string, string>
        {
            ["where"] = where,
            ["outcome"] = outcome,
            ["tries"] = tries.ToString(CultureInfo.InvariantCulture),
            ["freeMb"] = (shortfall.FreeBytes / (1024 * 1024)).ToString(CultureInfo.InvariantCulture),
            ["neededMb"] = (shortfall.NeededBytes / (1024 * 1024)).ToString(CultureInfo.InvariantCulture),
            ["firstOpen"] = shortfall.NeededBytes == EditorDiskCheck.FirstOpenBytes ? "true" : "false",
        });
    }
}
