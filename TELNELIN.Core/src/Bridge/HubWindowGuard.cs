using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

/// <summary>How a running Unity Hub is best ended.</summary>
public enum HubCloseAction
{
    /// <summary>Closing its window quits it, so that is tried first.</summary>
    CloseWindow,

    /// <summary>Closing its window would only send it to the tray, or its settings cannot be read.</summary>
    Kill
}

/// <summary>
/// Closes the Unity Hub windows an editor launch brought up, and only those: the Hub processes
/// running when the editor was launched are noted, and a sweep closes the main window of a Hub
/// process that started after it. The Hub keeps running in the tray. Windows only; elsewhere
/// nothing is closed.
/// </summary>
public sealed class HubWindowGuard : IHubWindowGuard
{
    private readonly ConcurrentDictionary<int, HashSet<int>> _hubsBeforeLaunch = new();

    public void OnEditorLaunched(int editorProcessId) =>
        _hubsBeforeLaunch[editorProcessId] = HubProcessIds();

    public void SweepEditorSpawnedHubWindows(int editorProcessId)
    {
        if (!OperatingSystem.IsWindows() || !_hubsBeforeLaunch.TryRemove(editorProcessId, out var before))
            return;
        foreach (var process in HubProcesses())
        {
            using (process)
            {
                try
                {
                    if (!before.Contains(process.Id) && process.MainWindowHandle != 0)
                        process.CloseMainWindow();
                }
                catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
                {
                    // Gone already, or not ours to touch.
                }
            }
        }
    }

    private static HashSet<int> HubProcessIds()
    {
        var ids = new HashSet<int>();
        foreach (var process in HubProcesses())
        {
            using (process)
                ids.Add(process.Id);
        }
        return ids;
    }

    private static Process[] HubProcesses()
    {
        try
        {
            return Process.GetProcessesByName("Unity Hub");
        }
        catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// The way to end the Hub its user settings (the JSON of its user-settings.json, null when
    /// unreadable) allow: its window close quits it unless it minimises to the tray.
    /// </summary>
    public static HubCloseAction ChooseAction(string? hubUserSettings)
    {
        if (hubUserSettings is null)
            return HubCloseAction.Kill;
        try
        {
            using var document = JsonDocument.Parse(hubUserSettings);
            return document.RootElement.ValueKind == JsonValueKind.Object
                   && document.RootElement.TryGetProperty("minimizeToTray", out var tray)
                   && tray.ValueKind == JsonValueKind.True
                ? HubCloseAction.Kill
                : HubCloseAction.CloseWindow;
        }
        catch (JsonException)
        {
            return HubCloseAction.Kill;
        }
    }

    /// <summary>The first visible, unowned top-level window of the given processes, or zero.</summary>
    [SupportedOSPlatform("windows")]
    public static nint FindVisibleTopLevelWindow(IReadOnlySet<int> processIds) =>
        EditorWindowControl.TopLevelWindows(processIds.Contains)
            .FirstOrDefault(w => w.Visible && w.Owner == 0).Handle;

    /// <summary>Asks the window to close, as its close button would.</summary>
    [SupportedOSPlatform("windows")]
    public static void PostClose(nint window) => PostMessage(window, WmClose, 0, 0);

    private const uint WmClose = 0x0010;

    [DllImport("user32.dll")]
    private static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);
}
