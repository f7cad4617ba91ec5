namespace TELNELIN.Core.Setup;

/// <summary>
/// Policy built on <see cref="IUnityLicenseProbe.HasLicense"/>, kept out of the
/// interface so every implementation gets it for free.
/// </summary>
public static class UnityLicenseProbeExtensions
{
    /// <summary>
    /// Whether start-up should pause: only when no Unity Editor is running and
    /// the probe is sure that no license is on file. An unreadable license
    /// folder does not pause.
    /// </summary>
    public static bool PausesColdStart(this IUnityLicenseProbe probe, bool editorRunning)
    {
        ArgumentNullException.ThrowIfNull(probe);

        // Compared with false rather than negated so that a null result, an unreadable folder,
        // does not pause start-up.
        return !editorRunning && probe.HasLicense() == false;
    }
}
