/*
 * Runs a caller-supplied browser start and reduces its outcome to Started, Withdrawn or Failed.
 * Each Failed outcome is written to the setup log under the surface label. The withdrawal check
 * runs before any failure is reported, so a start abandoned part-way comes back as Withdrawn
 * rather than as a logged failure.
 */
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Browser;

public static class EmbeddedBrowserStartup
{
    public static async Task<EmbeddedBrowserStart> TryStartAsync(
        AppPaths paths,
        string surface,
        Func<Task> start,
        Func<bool> isWithdrawn,
        Func<string?> missingBrowser)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentException.ThrowIfNullOrEmpty(surface);
        ArgumentNullException.ThrowIfNull(start);
        ArgumentNullException.ThrowIfNull(isWithdrawn);
        ArgumentNullException.ThrowIfNull(missingBrowser);

        try
        {
            await start();
            if (isWithdrawn())
            {
                return EmbeddedBrowserStart.Withdrawn;
            }

            // A start that completed without a usable browser still fails.
            var missing = missingBrowser();
            if (missing is not null)
            {
                SetupLog.Write(paths, $"embedded browser '{surface}' started without a browser{Environment.NewLine}{missing}");
                return EmbeddedBrowserStart.Failed;
            }

            return EmbeddedBrowserStart.Started;
        }
        catch (OperationCanceledException)
        {
            return EmbeddedBrowserStart.Withdrawn;
        }
        catch (Exception failure)
        {
            // This catch also receives exceptions thrown by isWithdrawn or missingBrowser inside
            // the try block. In that case isWithdrawn is called a second time here.
            if (WithdrawnSafely(isWithdrawn))
            {
                return EmbeddedBrowserStart.Withdrawn;
            }

            SetupLog.Write(paths, $"embedded browser '{surface}' failed to start{Environment.NewLine}{failure}");
            return EmbeddedBrowserStart.Failed;
        }
    }

    /// <summary>
    /// A withdrawal check that throws counts as not withdrawn, so the original start failure is
    /// still logged instead of being replaced by the predicate's exception.
    /// </summary>
    private static bool WithdrawnSafely(Func<bool> isWithdrawn)
    {
        try
        {
            return isWithdrawn();
        }
        catch (Exception)
        {
            return false;
        }
    }
}
