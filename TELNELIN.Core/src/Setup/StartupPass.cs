using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Launch-time passes over the app's state: cancellation-ordinary, and recorded on failure. A pass that cannot
/// run defers to the next launch.
/// </summary>
public static class StartupPass
{
    /// <summary>Runs one pass. A thrown pass is recorded in the setup log and absorbed: the next launch runs it
    /// again.</summary>
    /// <remarks><paramref name="passName"/> is what the log names the pass by, so a reader can count by it.</remarks>
    public static async Task RunAsync(AppPaths paths, string passName, Func<Task> work)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentException.ThrowIfNullOrEmpty(passName);
        ArgumentNullException.ThrowIfNull(work);
        try
        {
            // A cancellation thrown from work is absorbed like a failure but not logged.
            await work();
        }
        catch (OperationCanceledException)
        {
            // A cancelled pass is not a failure.
        }
        catch (Exception failure)
        {
            // Logs the full exception text, stack trace included, under the pass name, and the
            // launch goes on.
            SetupLog.Write(paths, $"startup pass '{passName}' failed; it runs again next launch{Environment.NewLine}{failure}");
        }
    }
}
