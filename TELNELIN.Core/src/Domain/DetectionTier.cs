/*
 * Detection tiers after Unknown: happy path, heuristic, then manual fallback.
 */
namespace TELNELIN.Core.Domain;

public enum DetectionTier
{
    Unknown,
    T1HappyPath,
    T2Heuristic,
    T3ManualFallback
}
