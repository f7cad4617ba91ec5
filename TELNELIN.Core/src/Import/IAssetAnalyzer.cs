using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// Reads an extracted asset and says what it is: its category, the base body it fits, its
/// prefabs and how much review the verdict needs.
/// </summary>
public interface IAssetAnalyzer
{
    /// <summary>
    /// Analyzes the file or folder that <paramref name="request"/> names. Reads only; nothing is
    /// stored.
    /// </summary>
    Task<DetectionResult> AnalyzeAsync(AnalysisRequest request, CancellationToken cancellationToken = default);
}
