/*
 * Stores a DisplayPrices record as camel-cased JSON in a fixed file inside the directory given to
 * the constructor. Load reads and parses that file, and returns null if reading or parsing fails
 * or the content does not pass its checks, so callers never get a half-valid price set. Save
 * creates the directory if needed, writes the JSON to a sibling temporary file and then moves it
 * over the real file. A Save that fails with an I/O or access error is silently dropped.
 */
using System.IO;
using System.Text.Json;

namespace TELNELIN.Licensing;

public sealed class DisplayPricesStore : IDisplayPricesStore
{
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private const string FileName = "display-prices.json";

    private readonly string _directory;

    public DisplayPricesStore(string directory)
    {
        _directory = directory;
    }

    private string FilePath => Path.Combine(_directory, FileName);

    public DisplayPrices? Load()
    {
        try
        {
            string json = File.ReadAllText(FilePath);
            DisplayPrices? prices = JsonSerializer.Deserialize<DisplayPrices>(json, Json);
            // A price set is rejected whole, not repaired: it needs a non-empty currency, both a
            // Pro and a Commercial entry, and no negative month or year amount. Zero passes, so a
            // free price is allowed.
            if (prices is null
                || string.IsNullOrEmpty(prices.Currency)
                || prices.Pro is null
                || prices.Commercial is null
                || prices.Pro.Month < 0
                || prices.Pro.Year < 0
                || prices.Commercial.Month < 0
                || prices.Commercial.Year < 0)
            {
                return null;
            }

            return prices;
        }
        catch (Exception exception) when (exception is IOException or
            UnauthorizedAccessException or
            JsonException)
        {
            return null;
        }
    }

    public void Save(DisplayPrices prices)
    {
        try
        {
            Directory.CreateDirectory(_directory);
            string temporaryPath = FilePath + ".tmp";
            File.WriteAllText(temporaryPath, JsonSerializer.Serialize(prices, Json));
            // The move with overwrite replaces the target in one step, so Load finds either the
            // old file or the complete new one.
            File.Move(temporaryPath, FilePath, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Advisory cache only: a failed write is ignored.
        }
    }
}
