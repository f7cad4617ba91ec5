namespace TELNELIN.App.ViewModels;

/// <summary>Which of a lollipop's four colour regions a colour well edits.</summary>
public enum LollipopColorKind
{
    Base,
    Highlight,
    Shadow,
    Tip,
}
