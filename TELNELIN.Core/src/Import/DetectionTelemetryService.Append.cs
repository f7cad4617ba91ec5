using System.Text.Json;

namespace TELNELIN.Core.Import;

public sealed partial class DetectionTelemetryService
{
    /// <summary>
    /// Appends one record as one JSON line under the write gate. A failed write is dropped: the
    /// record is a diagnostic, and losing it must never cost the import it describes.
    /// </summary>
    private void Append<T>(string file, T record)
    {
        try
        {
            var line = JsonSerializer.Serialize(record, SerializerOptions) + Environment.NewLine;
            lock (_gate)
            {
                File.AppendAllText(file, line);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
