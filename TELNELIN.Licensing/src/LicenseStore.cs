using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELNELIN.Licensing;

/// <summary>
/// Keeps the device's license in one JSON file under the licensing directory. A missing,
/// unreadable or invalid file loads as null, which the service reads as no license.
/// </summary>
public sealed class LicenseStore : ILicenseStore
{
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() },
    };

    private const string FileName = "license.json";

    private readonly string _directory;

    public LicenseStore(string directory)
    {
        _directory = directory;
    }

    private string FilePath => Path.Combine(_directory, FileName);

    public StoredLicense? Load()
    {
        try
        {
            StoredLicense? state = JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(FilePath), Json);
            // A record without its activation's key and id could neither be validated nor
            // released, so it is treated as absent.
            return state?.Activation is { Key.Length: > 0, ActivationId.Length: > 0 } ? state : null;
        }
        catch (Exception exception) when (exception is IOException or
            UnauthorizedAccessException or
            JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// I/O failures propagate: the service decides whether a failed save matters.
    /// </summary>
    public void Save(StoredLicense state)
    {
        Directory.CreateDirectory(_directory);
        // Writing to a sibling temp file then moving it over the target means a reader sees
        // either the old license or the whole new one.
        string temporaryPath = FilePath + ".tmp";
        File.WriteAllText(temporaryPath, JsonSerializer.Serialize(state, Json));
        File.Move(temporaryPath, FilePath, overwrite: true);
    }

    public void Clear()
    {
        File.Delete(FilePath);
    }
}
