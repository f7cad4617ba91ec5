using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The host's window calls the editor chain makes: listing the top-level windows of a set of
/// processes, reading and pressing a dialog's buttons, bringing a dialog up and putting the editor
/// away.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class EditorWindowControl
{
    /// <summary>Every top-level window whose process <paramref name="owned"/> accepts, in z-order.</summary>
    public static IReadOnlyList<TopLevelWindow> TopLevelWindows(Func<int, bool> owned)
    {
        var windows = new List<TopLevelWindow>();
        EnumWindows((handle, _) =>
        {
            GetWindowThreadProcessId(handle, out var processId);
            if (!owned((int)processId))
                return true;
            var owner = GetWindow(handle, GwOwner);
            windows.Add(new TopLevelWindow(
                handle, (int)processId, ClassName(handle), Text(handle),
                IsWindowVisible(handle), IsIconic(handle), IsWindowEnabled(handle),
                owner, GetAncestor(handle, GaRootOwner),
                owner != 0 && !IsWindowEnabled(owner)));
            return true;
        }, 0);
        return windows;
    }

    /// <summary>How many visible buttons a native dialog carries.</summary>
    public static int CountButtons(nint dialog) => Buttons(dialog).Count;

    /// <summary>Brings the dialog's owner up and the dialog to the front.</summary>
    public static void SurfaceDialog(nint dialog)
    {
        var owner = GetAncestor(dialog, GaRootOwner);
        if (owner != 0 && owner != dialog && IsIconic(owner))
            ShowWindow(owner, SwRestore);
        ShowWindow(dialog, SwShow);
        SetForegroundWindow(dialog);
    }

    /// <summary>Brings only the dialog to the front; when that is refused, the owner comes up with it.</summary>
    public static EditorDialogSurfacing SurfaceDialogAlone(nint dialog)
    {
        ShowWindow(dialog, SwShow);
        if (SetForegroundWindow(dialog))
            return EditorDialogSurfacing.Alone;
        SurfaceDialog(dialog);
        return EditorDialogSurfacing.WithOwner;
    }

    /// <summary>The dialog's title, its static text and its button labels.</summary>
    public static EditorDialogContent ReadDialogContent(nint dialog)
    {
        var text = new List<string>();
        EnumChildWindows(dialog, (child, _) =>
        {
            if (IsWindowVisible(child) && ClassName(child) == "Static" && Text(child) is { Length: > 0 } line)
                text.Add(line);
            return true;
        }, 0);
        return new EditorDialogContent(Text(dialog), string.Join("\n", text), [.. Buttons(dialog).Select(b => Label(b.Text))]);
    }

    /// <summary>
    /// Presses the button at <paramref name="position"/> (1-based) when the dialog still offers
    /// <paramref name="buttonCount"/> buttons and that one reads <paramref name="label"/>.
    /// </summary>
    public static bool PressButton(nint dialog, string label, int position, int buttonCount)
    {
        var buttons = Buttons(dialog);
        if (buttons.Count != buttonCount || position < 1 || position > buttons.Count
            || !string.Equals(Label(buttons[position - 1].Text), label, StringComparison.OrdinalIgnoreCase))
            return false;
        SendMessage(buttons[position - 1].Handle, BmClick, 0, 0);
        return true;
    }

    /// <summary>Restores the process's main window and brings it to the front.</summary>
    public static void Reveal(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            if (process.MainWindowHandle == 0)
                return;
            ShowWindow(process.MainWindowHandle, SwRestore);
            SetForegroundWindow(process.MainWindowHandle);
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException)
        {
            // Gone already.
        }
    }

    /// <summary>Minimises the process's main window, when it has one.</summary>
    public static void Minimize(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            if (process.MainWindowHandle != 0)
                ShowWindow(process.MainWindowHandle, SwMinimize);
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException)
        {
            // Gone already.
        }
    }

    private static List<(nint Handle, string Text)> Buttons(nint dialog)
    {
        var buttons = new List<(nint, string)>();
        EnumChildWindows(dialog, (child, _) =>
        {
            if (IsWindowVisible(child) && ClassName(child) == "Button")
                buttons.Add((child, Text(child)));
            return true;
        }, 0);
        return buttons;
    }

    /// <summary>A button's text without its keyboard-accelerator ampersand.</summary>
    private static string Label(string text) => text.Replace("&", string.Empty, StringComparison.Ordinal);

    private static string ClassName(nint handle)
    {
        var name = new StringBuilder(256);
        return GetClassName(handle, name, name.Capacity) > 0 ? name.ToString() : string.Empty;
    }

    private static string Text(nint handle)
    {
        var length = GetWindowTextLength(handle);
        if (length <= 0)
            return string.Empty;
        var text = new StringBuilder(length + 1);
        GetWindowText(handle, text, text.Capacity);
        return text.ToString();
    }

    private const uint GwOwner = 4;
    private const uint GaRootOwner = 3;
    private const int SwMinimize = 6;
    private const int SwShow = 5;
    private const int SwRestore = 9;
    private const uint BmClick = 0x00F5;

    private delegate bool EnumWindowsProc(nint handle, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(nint parent, EnumWindowsProc callback, nint parameter);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint handle, out uint processId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(nint handle, StringBuilder name, int capacity);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(nint handle, StringBuilder text, int capacity);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextLength(nint handle);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint handle);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint handle);

    [DllImport("user32.dll")]
    private static extern bool IsWindowEnabled(nint handle);

    [DllImport("user32.dll")]
    private static extern nint GetWindow(nint handle, uint command);

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint handle, uint flags);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint handle, int command);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint handle);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint SendMessage(nint handle, uint message, nint wParam, nint lParam);
}
