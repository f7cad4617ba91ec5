namespace TELNELIN.Core.Bridge;

// Everything a user could change mid-open - the project they opened or the one they are editing - is decided by the
// caller and by the recorded launch context, and the probe takes it by value rather than by reference to either, so a
// switch reaches the probe by seal-and-rebuild instead of by the probe noticing on its own.
public interface IEditorLivenessProbeFactory
{
    /// <summary>
    /// Process id and project path are taken by value; a project switch needs a new probe, and the
    /// old one does not follow the change.
    /// </summary>
    IEditorLivenessProbe Create(int editorProcessId, string projectPath);

}
