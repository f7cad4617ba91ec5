namespace TELNELIN.Core.Upload;

/// <summary>The units the camera height is shown in (<see cref="HeightUnits.DefaultFor"/>).</summary>
public enum HeightUnitSystem
{
    /// <summary>Centimetres.</summary>
    Metric,
    /// <summary>Feet and inches.</summary>
    Imperial,
}
