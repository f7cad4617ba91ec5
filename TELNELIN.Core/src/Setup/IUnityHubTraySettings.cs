namespace TELNELIN.Core.Setup;

/// <summary>
/// Reads Unity Hub's own window settings.
/// </summary>
public interface IUnityHubTraySettings
{
    /// <summary>Whether the Hub both minimises to the tray and hides when an editor opens, as far as its settings show.</summary>
    bool BothVerifiablyOn();
}
