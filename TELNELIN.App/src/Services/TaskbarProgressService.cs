using System.Runtime.InteropServices;
using TELNELIN.Core.Bridge;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace TELNELIN.App.Services;

/// <summary>
/// Mirrors the editor-download progress onto the taskbar button so the whole job reads from
/// across the desktop, not just from the window. COM is on purpose: the WinUI desktop model has
/// no managed binding for <c>ITaskbarList3</c>.
///
/// A failure here is cosmetic, so it is never surfaced.
/// </summary>
public sealed partial class TaskbarProgressService
{
    // `total` only sets the scale of `completed`; fixing it keeps the fraction exact.
    private const ulong ProgressScale = 1000UL;

    /// <summary>
    /// Zero until Attach runs; Apply treats zero as no window and does nothing.
    /// </summary>
    private nint _hwnd;
    private DispatcherQueue? _dispatcher;
    private ITaskbarList3? _taskbar;

    public TaskbarProgressService(EditorStartupStatus startupStatus)
    {
        // Progress raised before Attach is dropped, because the dispatcher is still null and
        // nothing is queued.
        startupStatus.ProgressChanged += (_, progress) =>
            _dispatcher?.TryEnqueue(() => Apply(progress));
    }

    public void Attach(Window window)
    {
        _hwnd = WindowNative.GetWindowHandle(window);
        _dispatcher = window.DispatcherQueue;
    }

    private void Apply(EditorStartupProgress? progress)
    {
        var hwnd = _hwnd;
        if (hwnd == 0)
        {
            return;
        }

        try
        {
            // Created lazily on the UI thread and reused; reset to null after a COM failure so the
            // next update tries again.
            _taskbar ??= CreateTaskbarList();

            // Cleared whenever progress ends, so a button can never be left reading as busy.
            if (progress is null)
            {
                _taskbar.SetProgressState(hwnd, TaskbarProgressState.NoProgress);
            }
            else if (progress.Fraction is { } fraction)
            {
                _taskbar.SetProgressState(hwnd, TaskbarProgressState.Normal);
                // Scales the fraction to parts per thousand and clamps it, so 0.4567 becomes 456
                // of 1000 and a value outside 0 to 1 cannot overflow the bar.
                _taskbar.SetProgressValue(
                    hwnd,
                    (ulong)Math.Clamp(fraction * ProgressScale, 0, ProgressScale),
                    ProgressScale);
            }
            else
            {
                // A progress with no fraction still shows the button as busy, just without a
                // measured amount.
                _taskbar.SetProgressState(hwnd, TaskbarProgressState.Indeterminate);
            }
        }
        catch (COMException)
        {
            // COM may be unavailable (e.g. no interactive window station). Progress just
            // stays in the window; never worth failing setup over.
            _taskbar = null;
        }
    }

    private static ITaskbarList3 CreateTaskbarList()
    {
        var list = (ITaskbarList3)new TaskbarListComObject();
        // HrInit must precede any other call on the list.
        list.HrInit();
        return list;
    }

    /// <summary>
    /// Values are passed straight to the shell, so they must keep these numbers.
    /// </summary>
    private enum TaskbarProgressState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
    }

    // ITaskbarList3, in vtable order up to the progress members.
    [ComImport]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList3
    {
        /// <summary>
        /// Order here is the vtable order; inserting, removing or reordering a member calls the
        /// wrong slot.
        /// </summary>
        void HrInit();
        void AddTab(nint hwnd);
        void DeleteTab(nint hwnd);
        void ActivateTab(nint hwnd);
        void SetActiveAlt(nint hwnd);
        void MarkFullscreenWindow(
            nint hwnd,
            [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
        void SetProgressValue(nint hwnd, ulong completed, ulong total);
        void SetProgressState(nint hwnd, TaskbarProgressState state);
    }
}
