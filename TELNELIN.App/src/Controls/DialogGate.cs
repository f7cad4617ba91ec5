using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TELNELIN.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Controls;

/// <summary>
/// Shows content dialogs one at a time per window: WinUI throws when a second dialog opens over a
/// first. A dialog that cannot be shown (another is open, the window has no root, or the app's UI
/// lifetime has ended) gives <c>null</c> instead of a result. Used on the UI thread only.
/// </summary>
public static class DialogGate
{
    private static readonly Dictionary<XamlRoot, ContentDialog> Open = new();
    private static readonly ConditionalWeakTable<ContentDialog, TaskCompletionSource> Closed = new();

    /// <summary>Whether a dialog shown through the gate is open on <paramref name="root"/>.</summary>
    public static bool IsOpen(XamlRoot root) => Open.ContainsKey(root);

    /// <summary>Shows <paramref name="dialog"/> and returns its result, or <c>null</c> when it could not be shown.</summary>
    public static async Task<ContentDialogResult?> TryShowAsync(ContentDialog dialog, string? site = null)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        if (UiLifetime.App.Ended(site ?? "dialog") || dialog.XamlRoot is not { } root || Open.ContainsKey(root))
            return null;
        Open[root] = dialog;
        var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Closed.AddOrUpdate(dialog, closed);
        try
        {
            return await dialog.ShowAsync();
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException)
        {
            // Another dialog opened outside the gate, or the window is going away.
            return null;
        }
        finally
        {
            Open.Remove(root);
            closed.TrySetResult();
        }
    }

    /// <summary>Hides a dialog shown through the gate and waits until it has closed.</summary>
    public static async Task HideAsync(ContentDialog dialog)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        if (!Closed.TryGetValue(dialog, out var closed)) return;
        dialog.Hide();
        await closed.Task;
    }
}
