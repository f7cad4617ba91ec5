/*
 * Writes two editor-kill events to the session journal: a Degraded entry carrying the snapshot
 * error, and an Editor entry counting the spared processes. Numbers are formatted with the
 * invariant culture, so the journal text does not depend on the machine's locale.
 */
using System.ComponentModel;
using System.Globalization;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Writes the editor kill's fallbacks and spared processes to the session journal.
/// </summary>
public sealed class EditorKillReporter(ISessionJournal journal) : IEditorKillReporter
{
    /// <summary>
    /// Only the error's native code is journaled, not its message, keyed alongside the editor pid.
    /// </summary>
    public void TreeKillFallback(int editorProcessId, Win32Exception snapshotError) =>
        journal.Record(JournalEventKind.Degraded, "EditorTreeKillFallback", new Dictionary<string, string>
        {
            ["pid"] = editorProcessId.ToString(CultureInfo.InvariantCulture),
            ["error"] = snapshotError.NativeErrorCode.ToString(CultureInfo.InvariantCulture),
        });

    /// <summary>
    /// The self flag is written as the literal "true" or "false".
    /// </summary>
    public void StrangersSpared(int editorProcessId, int count, bool self) =>
        journal.Record(JournalEventKind.Editor, "EditorKillSparedStrangers", new Dictionary<string, string>
        {
            ["pid"] = editorProcessId.ToString(CultureInfo.InvariantCulture),
            ["count"] = count.ToString(CultureInfo.InvariantCulture),
            ["self"] = self ? "true" : "false",
        });
}
