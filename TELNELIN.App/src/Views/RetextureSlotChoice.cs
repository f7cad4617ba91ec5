using TELNELIN.Core.Customization;

namespace TELNELIN.App.Views;

/// <summary>One line of the retexture dialog's slot picker: a slot option (null for the main
/// texture) and its label.</summary>
internal sealed record RetextureSlotChoice(RetextureSlotOption? Option, string Label)
{
    /// <summary>The picker shows the item itself, so it reads as the label.</summary>
    public override string ToString() => Label;
}
