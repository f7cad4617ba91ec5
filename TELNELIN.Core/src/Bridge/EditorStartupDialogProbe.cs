/*
 * Finds the dialogs blocking a running editor and acts on them through the window-control helpers.
 * Find gathers the editor's process tree, or only the editor's own process when the snapshot
 * throws Win32Exception. It lists the top-level windows those processes own and keeps the
 * classifier's dialogs, tagging each with a token and, for native dialogs only, a button count.
 * The other methods pass a found dialog's handle to the matching helper.
 */
namespace TELNELIN.Core.Bridge;

using System.ComponentModel;

/// <summary>
/// Production implementation of <see cref="IEditorStartupDialogProbe"/> over the host's real
/// window and process queries.
/// </summary>
public sealed class EditorStartupDialogProbe : IEditorStartupDialogProbe
{
    public IReadOnlyList<EditorStartupDialog> Find(int editorProcessId)
    {
        HashSet<int> tree;
        try
        {
            tree = new HashSet<int>(EditorProcessTree.WholeTree(
                EditorProcessTree.SnapshotProcesses(),
                editorProcessId));
        }
        catch (Win32Exception)
        {
            // No parent-pid map available on this host; keep to the editor's own process.
            tree = new HashSet<int> { editorProcessId };
        }

        List<EditorStartupDialog> dialogs = [];
        IReadOnlyList<TopLevelWindow> owned = EditorWindowControl.TopLevelWindows(tree.Contains);
        // Dialogs returns its result already ordered, and that order is kept, so visible dialogs
        // lead the returned list.
        foreach (TopLevelWindow window in EditorDialogClassifier.Dialogs(owned))
        {
            dialogs.Add(new EditorStartupDialog(
                window.Handle,
                EditorDialogClassifier.TokenForTitle(window.Title),
                window.ClassName == EditorDialogClassifier.NativeDialogClass
                    ? EditorWindowControl.CountButtons(window.Handle)
                    : null,
                window.ProcessId,
                window.Title));
        }

        return dialogs;
    }

    public void Surface(EditorStartupDialog dialog) =>
        EditorWindowControl.SurfaceDialog(dialog.Handle);

    public EditorDialogContent Describe(EditorStartupDialog dialog) =>
        EditorWindowControl.ReadDialogContent(dialog.Handle);

    /// <summary>
    /// Answer returns false without pressing anything when Buttons is null. Find sets Buttons to
    /// null for every non-native frame dialog, so only native dialogs can be answered.
    /// </summary>
    public bool Answer(EditorStartupDialog dialog, EditorDialogAnswer answer) =>
        dialog.Buttons is not null
        && EditorWindowControl.PressButton(
            dialog.Handle, answer.Label, answer.Position, answer.ButtonCount);

    public EditorDialogSurfacing SurfaceAlone(EditorStartupDialog dialog) =>
        EditorWindowControl.SurfaceDialogAlone(dialog.Handle);

    public void MinimizeEditor(int editorProcessId) =>
        EditorWindowControl.Minimize(editorProcessId);
}
