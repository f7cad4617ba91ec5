/*
 * Supervises an editor process's windows by process id, returning an IDisposable that scopes the
 * supervision.
 */
namespace TELNELIN.Core.Bridge;

public interface IEditorWindowSupervisor
{
    IDisposable Supervise(int editorProcessId);

}
