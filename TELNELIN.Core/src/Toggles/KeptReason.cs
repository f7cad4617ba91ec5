namespace TELNELIN.Core.Toggles;

/// <summary>Why a built-in parameter is kept rather than freed (<see cref="KeptParameter"/>).</summary>
public enum KeptReason
{
    Unknown,
    NotReadable,
    NoParameter,
    BuildTimeRow,
    BuildTimeName,
    OtherDriven,
    FaceTracking,
    SharedWithVisible,
}
