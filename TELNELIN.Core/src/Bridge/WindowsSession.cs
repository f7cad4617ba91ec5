using System.Runtime.InteropServices;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Whether the machine's Windows session is ending (a shutdown, restart or sign-out is under way),
/// so that an exit seen at that moment is not read as a crash.
/// </summary>
public static partial class WindowsSession
{
    private const int SmShuttingDown = 0x2000;

    /// <summary>True while Windows reports the session as shutting down; always false off Windows.</summary>
    public static bool IsEnding() => OperatingSystem.IsWindows() && GetSystemMetrics(SmShuttingDown) != 0;

    [LibraryImport("user32.dll")]
    private static partial int GetSystemMetrics(int index);
}
