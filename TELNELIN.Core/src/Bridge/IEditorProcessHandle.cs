/*
 * An editor process's id, whether it is alive, a nullable exit code, and a kill call.
 */
namespace TELNELIN.Core.Bridge;

public interface IEditorProcessHandle
{
    int ProcessId { get; }

    bool IsAlive { get; }

    int? ExitCode { get; }

    void Kill();

}
