namespace TELNELIN.Core.Bridge;

// Anything that makes the editor answer another request slowly enough to look stuck. Each implementer also names itself -
// this one does not, because the editor's own activity string is the better name for what it is doing and the caller who
// needs the name already has it.
public interface IEditorBusyTracker
{
    /// <summary>
    /// Reads true while any scope returned by Begin is still open.
    /// </summary>
    bool IsBusy { get; }

    /// <summary>
    /// Dispose the returned scope to end the busy span; a scope left undisposed leaves the tracker
    /// busy.
    /// </summary>
    IDisposable Begin();

}
