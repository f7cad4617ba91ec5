/*
 * Reacts to an editor launch and sweeps the Hub windows that editor spawned, both keyed by process
 * id.
 */
namespace TELNELIN.Core.Bridge;

public interface IHubWindowGuard
{
    void OnEditorLaunched(int editorProcessId);

    void SweepEditorSpawnedHubWindows(int editorProcessId);

}
