namespace TELNELIN.Core.Toggles;

/// <summary>The way a layer's parameter pushes the pieces it toggles (<see cref="SwitchPolarity.Direction"/>).</summary>
public enum SwitchDirection
{
    /// <summary>Couldn't tell.</summary>
    Unknown,
    /// <summary>Turning the parameter on shows the pieces.</summary>
    Forward,
    /// <summary>Turning the parameter on hides the pieces, provably so.</summary>
    Inverse,
    /// <summary>The layer is wired the wrong way, but an inverse cannot be proven.</summary>
    Wrong,
}
