using TELNELIN.App.ViewModels;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.Services;

/// <summary>
/// Runs the studio rows' Hide / Remove actions on the abilities view model, one at a time, and
/// reports each outcome: <see cref="Completed"/> with the action's inverse where it has one,
/// <see cref="Faulted"/> with the exception that stopped it.
/// </summary>
public sealed class CustomizationActionService(AbilitiesViewModel abilities)
{
    /// <summary>Raised after an action went through.</summary>
    public event EventHandler<CustomizationActionCompletedEventArgs>? Completed;

    /// <summary>Raised when an action threw; the row is left as the view model left it.</summary>
    public event EventHandler<Exception>? Faulted;

    /// <summary>
    /// Hides a shipped ability. False when the row can't be hidden (it is not showing its Hide
    /// button); the Undo restores it.
    /// </summary>
    public bool TryHide(AbilityRowViewModel row)
    {
        if (row.HideVisibility != Microsoft.UI.Xaml.Visibility.Visible)
            return false;
        Run(CustomizationActionKind.Hide, row, () => abilities.HideShipped(row),
            new Undo(() => abilities.RestoreShipped(row), $"Restored {row.DisplayName}."));
        return true;
    }

    /// <summary>
    /// Removes a custom ability, leaving the pieces it hid as they are. False for a row that is
    /// not the user's own; a removal has no inverse.
    /// </summary>
    public bool TryRemove(AbilityRowViewModel row)
    {
        if (!row.IsCustom)
            return false;
        Run(CustomizationActionKind.Remove, row, () => abilities.RemoveToggle(row, RemovedPieceRest.KeepHidden), null);
        return true;
    }

    private void Run(CustomizationActionKind kind, AbilityRowViewModel row, Action action, ICustomizationUndo? undo)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Faulted?.Invoke(this, ex);
            return;
        }
        Completed?.Invoke(this, new CustomizationActionCompletedEventArgs(kind, row.DisplayName, undo));
    }

    private sealed record Undo(Action InverseApply, string InverseSuccessText) : ICustomizationUndo;
}
