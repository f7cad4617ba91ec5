using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>A readout argument carrying a list of names; equal when the names match in order.</summary>
public sealed record ReadoutNames(IReadOnlyList<string> Names) : ReadoutArg
{
    /// <summary>Element-wise equality over <see cref="Names"/>.</summary>
    public bool Equals(ReadoutNames other) => other is not null && Names.SequenceEqual(other.Names);

    /// <inheritdoc />
    public override int GetHashCode() => Names.Count;
}

/// <summary>A readout argument carrying a list of rank pins; equal when the pins match in order.</summary>
public sealed record ReadoutPins(IReadOnlyList<BridgeRankPin> Pins) : ReadoutArg
{
    /// <summary>Element-wise equality over <see cref="Pins"/>.</summary>
    public bool Equals(ReadoutPins other) => other is not null && Pins.SequenceEqual(other.Pins);

    /// <inheritdoc />
    public override int GetHashCode() => Pins.Count;
}
