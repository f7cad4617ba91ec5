namespace TELNELIN.Core.Bridge;

// The keys the fixed H-note fires its axis and number chords from: the three axes, the ten digits, and the three
// keys that shape a number into an expression. Named, because a fixed enum here types what is actually bindable where
// a raw platform letter would be a foot-gun the first time someone "simplifies" it into a string knowing nothing about
// hosts.
public enum ViewportModalKey
{
    /// <summary>
    /// Declaration order puts the axes first, then the digits in order, then the editing keys.
    /// </summary>
    AxisX,

    AxisY,

    AxisZ,

    /// <summary>
    /// The digits run in sequence, so Digit0 + n gives digit n.
    /// </summary>
    Digit0,

    Digit1,

    Digit2,

    Digit3,

    Digit4,

    Digit5,

    Digit6,

    Digit7,

    Digit8,

    Digit9,

    Minus,

    Period,

    Backspace,

    Enter,

    Escape

}
