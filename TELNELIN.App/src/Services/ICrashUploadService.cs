namespace TELNELIN.App.Services;

/// <summary>
/// Crash upload: sends crash reports to the crash server while the person allows it.
/// </summary>
public interface ICrashUploadService
{
    /// <summary>
    /// Reads the privacy settings again: starts sending (and sends what an earlier run queued
    /// while offline) when crash reporting and upload are on, and stops it when they are off.
    /// </summary>
    void Refresh();
}
