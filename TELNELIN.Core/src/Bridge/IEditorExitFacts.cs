namespace TELNELIN.Core.Bridge;

// Crash reporter: its window is named for the product, not the editor, so the editor's window list cannot see it and
// the only sign it exists is the process.
// The memory line also exists: it is the one signal that distinguishes Unity's own out-of-memory watchdog - which kills
// cleanly and leaves every save behind it - from the editor vanishing mid-operation, and by the time the end-of-log
// record is being read the fact has stopped being reported anywhere else.
internal interface IEditorExitFacts
{
    /// <summary>
    /// Null means the crash-reporter question could not be answered, which is distinct from false,
    /// meaning no report was seen since the given time.
    /// </summary>
    bool? CrashReportSince(DateTimeOffset since, int processId);

    /// <summary>
    /// True when the machine's session is ending, so an editor exit at that moment is not read as a
    /// crash.
    /// </summary>
    bool SessionEnding();

    /// <summary>
    /// Null when the memory load cannot be read; otherwise a percentage.
    /// </summary>
    int? MemoryLoadPercent();

}
