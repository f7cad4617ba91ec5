using TELNELIN.Core.Customization;
using TELNELIN.App.Localization;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>One material offered for replacement, with whether it is locked and whether it is
/// the current one.</summary>
internal sealed record MaterialReplaceChoice(string Path, string Name, string TexturePath, bool Locked, bool Current);

/// <summary>One section of the material picker's flyout: a header over its materials.</summary>
internal sealed record MaterialReplaceGroup(string Header, IReadOnlyList<MaterialReplaceChoice> Choices);

/// <summary>One preset line of a chain's preset picker; shows its label.</summary>
public sealed record ChainPresetOption(string PresetId, string Label)
{
    /// <summary>
    /// Overridden so a control showing the option directly displays the label rather than the
    /// record text.
    /// </summary>
    public override string ToString() => Label;
}
