namespace TELNELIN.Core.Bridge;

/// <summary>
/// One PhysBone count whose measured stat disagreed with the trimming prediction by more than
/// <see cref="PhysBoneTrimMeasurement.Tolerance"/>.
/// </summary>
public sealed record PhysBoneTrimMiss(string Category, int Predicted, int Measured, int Limit)
{
    /// <summary>The measured stat sits below the prediction: trimming removed more than predicted.</summary>
    public bool OverTrimmed => Measured < Predicted;

    /// <summary>How far the measured stat fell below the prediction (negative = it ended above).</summary>
    public int Surplus => Predicted - Measured;
}

/// <summary>
/// Compares a trim summary's predicted PhysBone counts against the final measured stats.
/// </summary>
public static class PhysBoneTrimMeasurement
{
    /// <summary>
    /// Fraction of the limit counted as measurement noise; <see cref="Tolerance"/> floors it at one count.
    /// </summary>
    public const double PredictionTolerance = 0.05;

    /// <summary>
    /// The noise allowance is 5% of the limit, rounded down, but at least 1: a limit of 256 allows
    /// 12, a limit of 8 allows 1, and a limit of 0 still allows 1.
    /// </summary>
    public static int Tolerance(int limit) => Math.Max(1, (int)Math.Floor(limit * PredictionTolerance));

    /// <summary>
    /// Categories whose measured stat missed the predicted count by more than
    /// <see cref="Tolerance"/>, in summary order. Categories without a measured stat are skipped.
    /// </summary>
    public static IReadOnlyList<PhysBoneTrimMiss> Missed(BridgePhysBoneTrimSummary trim)
    {
        // Holds at most three entries, one per checked category.
        var misses = new List<PhysBoneTrimMiss>(3);
        void Check(string category, int predicted, int? measured, int limit)
        {
            // A null measured count means there is no stat, so it is skipped rather than counted
            // as a miss. A difference exactly equal to the tolerance does not count as a miss.
            if (measured is int m && Math.Abs(m - predicted) > Tolerance(limit))
            {
                misses.Add(new PhysBoneTrimMiss(category, predicted, m, limit));
            }
        }

        // This call order sets the order of the returned misses.
        Check("PhysBoneComponentCount", trim.ComponentsAfter, trim.FinalComponents, trim.ComponentLimit);
        Check("PhysBoneTransformCount", trim.TransformsAfter, trim.FinalTransforms, trim.TransformLimit);
        Check("PhysBoneCollisionCheckCount", trim.CollisionChecksAfter, trim.FinalCollisionChecks, trim.CollisionCheckLimit);
        return misses;
    }

    /// <summary>The misses where the measured stat fell below the prediction.</summary>
    public static IReadOnlyList<PhysBoneTrimMiss> OverTrimmed(BridgePhysBoneTrimSummary trim)
    {
        var over = new List<PhysBoneTrimMiss>();
        // OverTrimmed and Undercounted split the misses with no overlap; a miss never has Measured
        // equal to Predicted, because the tolerance is at least one.
        over.AddRange(Missed(trim).Where(miss => miss.OverTrimmed));
        return over;
    }

    /// <summary>The misses where the measured stat ended above the prediction.</summary>
    public static IReadOnlyList<PhysBoneTrimMiss> Undercounted(BridgePhysBoneTrimSummary trim)
    {
        var under = new List<PhysBoneTrimMiss>();
        under.AddRange(Missed(trim).Where(miss => !miss.OverTrimmed));
        return under;
    }
}
