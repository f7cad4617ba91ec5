namespace TELNELIN.Core.Setup;

/// <summary>
/// How a failed setup step reads as a whole, decided from the exception chain alone.
/// </summary>
public static class SetupFailures
{
    /// <summary>
    /// Whether trying again later can succeed without anything changing on the machine: a download
    /// the network dropped or that stalled, a file another program held, or a Hub or vrc-get run that
    /// failed on the network. A full disk, a refusal or a missing tool is not transient.
    /// </summary>
    public static bool IsTransient(Exception failure)
    {
        ArgumentNullException.ThrowIfNull(failure);
        for (var cursor = failure; cursor is not null; cursor = cursor.InnerException)
        {
            if (SetupIoCause.IsDiskFull(cursor))
                return false;
            switch (cursor)
            {
                case SetupStepException { VrcGet: { } vrcGet }:
                    return vrcGet.Cause == VrcGetCause.Network || vrcGet.IsHeldFile;
                case SetupStepException { HubInstall: { } hub }:
                    return hub.Cause == HubCause.Network;
                case HttpRequestException or TimeoutException:
                    return true;
            }
            if (SetupIoCause.IsHeldFile(cursor))
                return true;
        }
        return false;
    }
}
