namespace TELNELIN.Core.Bridge;

// The measuring half of the watchdog, separated for the same reason the window supervisor's fleet is: a unit test can then
// count answered samples and watch a probe being disposed without ever launching an editor to find out.
// `SampleShowsActivity` is the active probe's reading of this tick, not "anything changed" - its result is consulted only
// after the editor has failed to answer twice.
public interface IEditorLivenessProbe : IDisposable
{
    /// <summary>
    /// Consulted only after two unanswered requests, so a false here is what turns silence into a
    /// stuck verdict.
    /// </summary>
    bool SampleShowsActivity();

    /// <summary>
    /// The reading behind the most recent sample, kept so the caller can report what the watchdog
    /// saw.
    /// </summary>
    EditorLivenessReading LastReading { get; }

}
