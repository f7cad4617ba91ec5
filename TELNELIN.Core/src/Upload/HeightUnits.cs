using System.Globalization;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Camera-height presentation units and their conversions.
/// Centimetres are the canonical editable fields; these are the
/// presentation choice and the preview/round-trip arithmetic.
/// </summary>
public static class HeightUnits
{
    /// <summary>
    /// The total-basis literal, kept in one constant so every ledger
    /// that records the height basis spells it the same way.
    /// </summary>
    public const string TotalBasis = "total";

    /// <summary>Metres per inch (International).</summary>
    public const double MetresPerInch = 0.0254;

    /// <summary>The imperial split point.</summary>
    public const int InchesPerFoot = 12;

    /// <summary>
    /// The lower bound of the eye-height range inside which the
    /// action menu is meaningful.
    /// </summary>
    public const double ActionMenuMinEyeMetres = 0.2;

    /// <summary>The action-menu range's upper bound.</summary>
    public const double ActionMenuMaxEyeMetres = 5d;

    /// <summary>The numeric field's lower bound: 10 cm.</summary>
    public const double MinMetres = 0.1d;

    /// <summary>The numeric field's upper bound (see <see cref="MinMetres"/>).</summary>
    public const double MaxMetres = 10d;

    /// <summary>
    /// The unit choice for culture-only surfaces ahead of a live
    /// project: <c>RegionInfo.IsMetric</c>.
    /// Imperial when the region reads non-metric; invariant or
    /// unrecognized culture falls back to Metric.
    /// </summary>
    public static HeightUnitSystem DefaultFor(CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);

        try
        {
            // RegionInfo needs a culture name with a region; the invariant culture's empty name
            // makes it throw, which lands in the fallback.
            return new RegionInfo(culture.Name).IsMetric
                ? HeightUnitSystem.Metric
                : HeightUnitSystem.Imperial;
        }
        catch (ArgumentException)
        {
            // Invariant/unknown culture names have no region.
            return HeightUnitSystem.Metric;
        }
    }

    /// <summary>
    /// The round-trip inverse of <see cref="FromFeetInches"/>
    /// at the field's display precision: the nearest total inches,
    /// split on the 12 boundary (the display quantum is the inch).
    /// </summary>
    public static (int Feet, int Inches) ToFeetInches(double metres)
    {
        // 1.80 m is 70.866 in, rounding to 71, which splits into 5 ft 11 in; a value rounding to
        // 12 in reads 1 ft 0 in, never 0 ft 12 in.
        int totalInches = (int)Math.Round(
            metres / MetresPerInch,
            MidpointRounding.AwayFromZero);

        // Integer division and remainder truncate toward zero, so a negative height gives a
        // negative foot and inch pair.
        return (totalInches / InchesPerFoot, totalInches % InchesPerFoot);
    }

    /// <summary>
    /// Feet and inches convert to total inches, then to metres at
    /// 25.4 mm each.
    /// </summary>
    public static double FromFeetInches(int feet, int inches)
    {
        // Inches above 11 are not normalised; 5 ft 14 in converts as 74 in, the same as 6 ft 2 in.
        return ((feet * InchesPerFoot) + inches) * MetresPerInch;
    }

    /// <summary>
    /// Whole centimetres with round-half-away-from-zero (.NET's
    /// <c>MidpointRounding.AwayFromZero</c>). Camera heights are
    /// non-negative (the field's 10–1000 bounds); the midpoint rule
    /// keeps the formatter deterministic on the same inputs.
    /// </summary>
    public static int ToCentimetres(double metres)
    {
        // 1.725 m yields 172.5 before rounding only if the double product is exact; the midpoint
        // rule settles true halves upward.
        return (int)Math.Round(metres * 100d, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The exact round-trip inverse of <see cref="ToCentimetres"/>
    /// projected onto metres.
    /// </summary>
    public static double FromCentimetres(double centimetres)
    {
        return centimetres / 100d;
    }

    /// <summary>
    /// The eye estimate the preview prints against a target total
    /// height: the eye scales linearly with the total. Null on a
    /// non-positive current total and on an absent or non-positive
    /// prior eye, so the preview prints "—".
    /// Presentation scratch, not project data: never written or logged.
    /// </summary>
    public static double? PredictEyeHeight(
        double currentTotalMetres,
        double? currentEyeMetres,
        double targetTotalMetres)
    {
        // The current total is the divisor, so zero or less has to return null before the ratio;
        // the target total is not checked and can yield a zero or negative estimate.
        if (currentTotalMetres <= 0d || currentEyeMetres is not double eye || eye <= 0d)
        {
            return null;
        }

        // 1.60 m eye at 1.75 m total, aimed at 1.80 m total, predicts 1.60 × 1.80 / 1.75 ≈ 1.646
        // m.
        return eye * (targetTotalMetres / currentTotalMetres);
    }

    /// <summary>
    /// Whether an eye height (estimated or as launched) sits inside
    /// the range <c>[0.2, 5]</c> in which the action menu stays usable.
    /// </summary>
    public static bool IsWithinActionMenuRange(double eyeMetres)
    {
        // Both bounds are inclusive, so exactly 0.2 and exactly 5 are inside; NaN fails both
        // comparisons and reads as outside.
        return eyeMetres >= ActionMenuMinEyeMetres && eyeMetres <= ActionMenuMaxEyeMetres;
    }
}
