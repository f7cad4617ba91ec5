/*
 * Receives two kill reports for an editor process: a fallback after a snapshot error, and a count
 * of spared strangers.
 */
using System.ComponentModel;

namespace TELNELIN.Core.Bridge;

public interface IEditorKillReporter
{
    void TreeKillFallback(int editorProcessId, Win32Exception snapshotError);

    void StrangersSpared(int editorProcessId, int count, bool self);

}
