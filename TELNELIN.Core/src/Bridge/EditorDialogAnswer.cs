namespace TELNELIN.Core.Bridge;

/// <summary>
/// A button press the caller has decided to send. A button is named by both label and position
/// because labels need not be distinct.
/// </summary>
/// <param name="Token">The dialog token whose decision this belongs to.</param>
/// <param name="Label">The button to press.</param>
/// <param name="Position">Its position among the dialog's buttons, 1-based.</param>
/// <param name="ButtonCount">How many buttons the dialog offers when it was read.</param>
public sealed record EditorDialogAnswer(
    string Token,
    string Label,
    int Position,
    int ButtonCount)
{
    /// <summary>
    /// <c>Ignore</c>, one of safe mode's three buttons.
    /// </summary>
    public static EditorDialogAnswer SafeModeIgnore { get; } = new("safeMode", "Ignore", 1, 3);

    /// <summary>
    /// The answer a kind is safe to resolve alone, or null when a decision belongs to a person. Only
    /// a safe mode dialog raised by the editor's own process qualifies.
    /// </summary>
    public static EditorDialogAnswer? For(EditorStartupDialog dialog, int editorProcessId) =>
        dialog.Token == "safeMode" && dialog.ProcessId == editorProcessId
            ? SafeModeIgnore
            : null;
}
