namespace TELNELIN.Licensing;

/// <summary>
/// Last known tier prices, so a launch that cannot reach the Worker still shows real values
/// instead of the paywall's hardcoded numbers.
/// </summary>
public interface IDisplayPricesStore
{
    /// <summary>
    /// Null when no prices have been saved yet.
    /// </summary>
    DisplayPrices? Load();
    void Save(DisplayPrices prices);
}
