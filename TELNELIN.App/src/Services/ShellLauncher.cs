using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

namespace TELNELIN.App.Services;

/// <summary>
/// One chokepoint for shell-opened processes. URLs and filesystem paths are data; every
/// pathologic input must be an honest refusal, never an unhandled exception, and the failure
/// logging lives once, not at each call site.
/// </summary>
internal static class ShellLauncher
{
    /// <summary>
    /// Start a shell-opened process; false (and a setup-log line) when Windows refuses — a missing
    /// verb, blocked executable, or cancelled Open With prompt. Caught failures are exactly
    /// <see cref="Win32Exception"/>, <see cref="InvalidOperationException"/>, and an IO
    /// error; anything else escapes.
    /// </summary>
    public static bool TryStart(ProcessStartInfo info)
    {
        // Process.Start may return null when no new process is started; that still counts as
        // success.
        try
        {
            Process.Start(info);
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or IOException)
        {
            // Logging is centralised here so callers only see true or false.
            Log(info, e);
            return false;
        }
    }

    public static bool TryOpenUrl(string url)
        => TryStart(new ProcessStartInfo(url) { UseShellExecute = true });

    /// <summary>
    /// Whether <paramref name="scheme"/> has a URL protocol handler: a registered key with a
    /// <c>URL Protocol</c> value. An unreadable registry reads as unregistered.
    /// </summary>
    public static bool IsSchemeRegistered(string scheme)
    {
        try
        {
            using RegistryKey? key = Registry.ClassesRoot.OpenSubKey(scheme);
            // The key has to exist and carry the URL Protocol value; a bare key still counts as
            // unregistered.
            return key?.GetValue("URL Protocol") is not null;
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // An unreadable registry counts as unregistered instead of failing.
            return false;
        }
    }

    /// <summary>
    /// Quoting keeps a folder path with spaces as one argument.
    /// </summary>
    public static bool TryOpenFolder(string folder)
        => TryStart(new ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });

    /// <summary>
    /// Select <paramref name="path"/> inside its folder, falling back to opening the folder
    /// when explorer.exe won't spawn (TryStart logged the failure).
    /// </summary>
    public static bool TryRevealInExplorer(string path)
    {
        // In the /select switch the comma must come straight before the quoted path.
        if (TryStart(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true }))
        {
            return true;
        }
        string? folder = Path.GetDirectoryName(path);
        // A bare root or file name has no folder part, so this returns false without a second
        // launch.
        return folder is { Length: > 0 } && TryOpenFolder(folder);
    }

    private static void Log(ProcessStartInfo info, Exception exception)
    {
        try
        {
            // Resolving services inside the try keeps a missing container from escaping the
            // logger.
            AppPaths paths = App.Services.GetRequiredService<AppPaths>();
            SetupLog.Write(paths, $"shell launch failed: {info.FileName} {info.Arguments}{Environment.NewLine}{exception}");
        }
        catch (Exception)
        {
            // The log is best-effort: never raise from the path that's already reporting failure.
        }
    }
}
