namespace TELNELIN.Core.Setup;

/// <summary>
/// Reads whether Unity Hub's own terms were accepted.
/// </summary>
public interface IUnityHubTerms
{
    /// <summary>Null when the Hub's settings cannot be read.</summary>
    bool? CheckAccepted();
}
