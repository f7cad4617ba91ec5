namespace TELNELIN.Core.Storage;

/// <summary>
/// Runs a file operation once and, if it fails with an IO or access error,
/// waits briefly and tries exactly once more.
/// </summary>
internal static class HeldFileRetry
{
    internal static bool Try(
        Action io,
        Action? retrying = null,
        Action<Exception, bool>? retried = null)
    {
        // Only IO and access errors are retried; any other exception propagates on the first
        // attempt.
        try
        {
            io();
            return true;
        }
        catch (Exception first) when (first is IOException or UnauthorizedAccessException)
        {
            retrying?.Invoke();
            // Blocks the calling thread for the delay, including when called from async code.
            Thread.Sleep(Delay);
            try
            {
                io();
                // Passes the first exception with true, so observers can tell what the recovered
                // problem was.
                retried?.Invoke(first, true);
                return true;
            }
            catch (Exception second) when (second is IOException or UnauthorizedAccessException)
            {
                // After a failed retry the second exception is reported and false is returned;
                // there is no third attempt.
                retried?.Invoke(second, false);
                return false;
            }
        }
    }

    internal static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(100);
}
