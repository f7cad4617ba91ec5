namespace TELNELIN.App.Services;

/// <summary>The onboarding tour's steps, in the order <see cref="OnboardingTourController"/> walks them.</summary>
public enum OnboardingTourStep
{
    CreateProject,
    ApplyBase,
    WearOutfit,
    StyleTweak,
    AutoSave,
    TryIt,
    TryGesture,
    TryToggle,
    CameraTour,
    ExitTest,
    GoLive,
    Finish,
    LibraryNext,
    GoHome,
}
