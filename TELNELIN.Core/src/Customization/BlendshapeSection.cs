namespace TELNELIN.Core.Customization;

/// <summary>One headed group of blendshape names (<see cref="BlendshapeSections.Split(IReadOnlyList{string})"/>); the label is empty before the first header.</summary>
public sealed record BlendshapeNameSection(string Label, IReadOnlyList<string> Names);

/// <summary>One headed group of blendshape rows (<see cref="BlendshapeSections.Split(IReadOnlyList{BlendshapeView})"/>); the label is empty before the first header.</summary>
public sealed record BlendshapeSection(string Label, IReadOnlyList<BlendshapeView> Shapes);
