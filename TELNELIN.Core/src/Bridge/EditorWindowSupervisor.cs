using System.Diagnostics;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Keeps a supervised editor's window where the launcher put it: while supervision runs, each new
/// main window the editor shows (the splash, then the editor itself) is minimised once, so a window
/// the user brings up afterwards stays up. Looks once a second. Windows only; elsewhere supervision
/// does nothing.
/// </summary>
public sealed class EditorWindowSupervisor : IEditorWindowSupervisor
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

    public IDisposable Supervise(int editorProcessId)
    {
        var stop = new CancellationTokenSource();
        if (OperatingSystem.IsWindows())
            _ = WatchAsync(editorProcessId, stop.Token);
        return stop;
    }

    private static async Task WatchAsync(int editorProcessId, CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(Interval);
        nint minimized = 0;
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                using var process = TryGet(editorProcessId);
                if (process is null)
                    return;
                var window = process.MainWindowHandle;
                if (window != 0 && window != minimized && OperatingSystem.IsWindows())
                {
                    EditorWindowControl.Minimize(editorProcessId);
                    minimized = window;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Supervision ended.
        }
    }

    private static Process? TryGet(int processId)
    {
        try
        {
            var process = Process.GetProcessById(processId);
            if (!process.HasExited)
                return process;
            process.Dispose();
            return null;
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }
}
