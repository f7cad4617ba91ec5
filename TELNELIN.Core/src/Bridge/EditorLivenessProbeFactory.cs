using System.Diagnostics;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Builds the watchdog's liveness probe for one editor process.
/// </summary>
public sealed class EditorLivenessProbeFactory : IEditorLivenessProbeFactory
{
    public IEditorLivenessProbe Create(int editorProcessId, string projectPath) => new ProcessorTimeProbe(editorProcessId);

    /// <summary>
    /// Reads the editor's processor time: a sample shows activity when the process is running and
    /// its processor time moved since the sample before.
    /// </summary>
    private sealed class ProcessorTimeProbe(int editorProcessId) : IEditorLivenessProbe
    {
        private Process? _process;
        private TimeSpan? _lastTime;

        public EditorLivenessReading LastReading { get; private set; } = EditorLivenessReading.None;

        public bool SampleShowsActivity()
        {
            try
            {
                _process ??= Process.GetProcessById(editorProcessId);
                _process.Refresh();
                if (_process.HasExited)
                {
                    LastReading = new EditorLivenessReading(false, _lastTime ?? TimeSpan.Zero, false);
                    return false;
                }
                var time = _process.TotalProcessorTime;
                var advanced = _lastTime is { } last && time > last;
                _lastTime = time;
                LastReading = new EditorLivenessReading(true, time, advanced);
                return advanced;
            }
            catch (Exception exception) when (exception is ArgumentException or InvalidOperationException
                                                  or System.ComponentModel.Win32Exception or NotSupportedException)
            {
                LastReading = new EditorLivenessReading(false, _lastTime ?? TimeSpan.Zero, false);
                return false;
            }
        }

        public void Dispose() => _process?.Dispose();
    }
}
