namespace TELNELIN.Core.Bridge;


/// <summary>
/// What a native dialog is saying and offering.
/// </summary>
/// <param name="Title">The dialog's title.</param>
/// <param name="Text">The dialog's static text.</param>
/// <param name="Buttons">Button labels in order, accelerators (<c>&amp;</c>) removed.</param>
public sealed record EditorDialogContent(
    string Title,
    string Text,
    IReadOnlyList<string> Buttons)
{
    /// <summary>An empty content.</summary>
    public static EditorDialogContent None { get; } = new(
        string.Empty, string.Empty, Array.Empty<string>());

    /// <summary>The button labels joined with slashes.</summary>
    public string ButtonLine => string.Join(" / ", Buttons);
}
