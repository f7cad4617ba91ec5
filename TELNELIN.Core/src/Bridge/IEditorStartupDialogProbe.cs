namespace TELNELIN.Core.Bridge;

/// <summary>
/// Reads which editor-owned dialogs are live over a set of process ids and surfaces one.
/// An interface so the classification and the await loop can be tested without a real window;
/// the Windows implementation is <see cref="EditorStartupDialogProbe"/>.
/// </summary>
public interface IEditorStartupDialogProbe
{
    IReadOnlyList<EditorStartupDialog> Find(int editorProcessId);

    void Surface(EditorStartupDialog dialog);

    EditorDialogContent Describe(EditorStartupDialog dialog);

    bool Answer(EditorStartupDialog dialog, EditorDialogAnswer answer);

    /// <summary>
    /// Shows a dialog on its own. By default it is surfaced together with its owner.
    /// </summary>
    EditorDialogSurfacing SurfaceAlone(EditorStartupDialog dialog)
    {
        // The default cannot show a dialog alone, so it surfaces it normally and reports that the
        // owner came up as well.
        Surface(dialog);
        return EditorDialogSurfacing.WithOwner;
    }

    /// <summary>
    /// Minimises the editor's main window. Does nothing by default.
    /// </summary>
    void MinimizeEditor(int editorProcessId)
    {
    }
}
