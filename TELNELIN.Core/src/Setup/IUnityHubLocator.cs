namespace TELNELIN.Core.Setup;

/// <summary>
/// Finds Unity Hub.
/// </summary>
public interface IUnityHubLocator
{
    /// <summary>The Hub's executable, or null when it is not installed.</summary>
    string? Locate();
}
