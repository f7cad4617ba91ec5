namespace TELNELIN.App.Services;

/// <summary>The inverse of a finished customization action, offered as Undo after it.</summary>
public interface ICustomizationUndo
{
    /// <summary>Applies the inverse of the action.</summary>
    Action InverseApply { get; }

    /// <summary>What is shown once the inverse has been applied.</summary>
    string InverseSuccessText { get; }
}
