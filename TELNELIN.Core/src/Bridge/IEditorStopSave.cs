/*
 * One call to save a project before its editor stops, given the reason and whether the editor is
 * alive.
 */
namespace TELNELIN.Core.Bridge;

public interface IEditorStopSave
{
    void SaveBeforeStop(string projectPath, int processId, bool editorAlive, EditorStopReason reason);

}
