/*
 * Extends NumberBox so its Value does not stay NaN or infinite, and so Enter commits the typed
 * value by dropping focus.
 */
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace TELNELIN.App.Controls;

public sealed class SafeNumberBox : Microsoft.UI.Xaml.Controls.NumberBox
{
    public SafeNumberBox()
    {
        ValueChanged += (sender, args) =>
        {
            if (double.IsFinite(args.NewValue))
                return;

            // Falls back to the old value, or 0 when that is not finite either; the reassignment
            // re-enters this handler with a finite value and stops.
            sender.Value = double.IsFinite(args.OldValue) ? args.OldValue : 0;
        };

        // Enter drops focus so the typed value is committed.
        AddHandler(
            KeyUpEvent,
            new KeyEventHandler((sender, e) =>
            {
                if (e.Key == VirtualKey.Enter)
                    TELNELIN.App.Controls.VisualTree.DropFocus((SafeNumberBox)sender, false);
            }),
            true);
    }
}
