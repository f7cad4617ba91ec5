namespace TELNELIN.App.Services;

/// <summary>A customization action that finished: what it was, the row's name, and its inverse if it has one.</summary>
public sealed class CustomizationActionCompletedEventArgs(
    CustomizationActionKind kind, string? affectedName, ICustomizationUndo? undo) : EventArgs
{
    public CustomizationActionKind Kind { get; } = kind;

    /// <summary>The display name of the row the action ran on.</summary>
    public string? AffectedName { get; } = affectedName;

    /// <summary>The action's inverse; null when it has none.</summary>
    public ICustomizationUndo? Undo { get; } = undo;
}
