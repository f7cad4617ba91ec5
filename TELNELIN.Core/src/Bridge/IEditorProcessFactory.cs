/*
 * Starts an editor process or attaches to one by process id, and returns the same handle type
 * either way.
 */
namespace TELNELIN.Core.Bridge;

public interface IEditorProcessFactory
{
    IEditorProcessHandle Launch(string editorExecutable, string projectPath, bool minimized, IReadOnlyList<string> extraArguments);

    IEditorProcessHandle FromProcessId(int processId, DateTimeOffset? recordedAt = null);

    bool IsAnyEditorRunning();

}
