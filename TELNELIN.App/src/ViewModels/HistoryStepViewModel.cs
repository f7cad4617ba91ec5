using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.History;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>One row of the undo timeline: a numbered step plus its age, "Now" marker and why-not.</summary>
public sealed partial class HistoryStepViewModel : BoundObject
{
    /// <summary>
    /// Index, Step, Label and TimeLabel are fixed once built. Only IsCurrent and WhyNot can change
    /// afterwards.
    /// </summary>
    internal HistoryStepViewModel(int index, HistoryStep step, string label, string timeLabel, bool current)
    {
        Index = index;
        Step = step;
        Label = label;
        TimeLabel = timeLabel;
        // Goes through the generated setter, so the change hooks run here too, before any binding
        // can listen.
        IsCurrent = current;
    }

    /// <summary>The step's position on the timeline.</summary>
    public int Index { get; }

    /// <summary>The recorded step this row stands for.</summary>
    public HistoryStep Step { get; }

    /// <summary>The step's display name.</summary>
    public string Label { get; }

    /// <summary>The step's age.</summary>
    public string TimeLabel { get; }

    /// <summary>True on the step the timeline is on right now.</summary>
    [ObservableProperty]
    public partial bool IsCurrent { get; set; }

    /// <summary>Why this jump is off, or null when it's available.</summary>
    [ObservableProperty]
    public partial string? WhyNot { get; internal set; }

    /// <summary>The "Now" marker's visibility.</summary>
    public Visibility CurrentVisibility => IsCurrent ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// CurrentVisibility is computed rather than stored, so it must be announced whenever IsCurrent
    /// flips. Without this, the "Now" marker stays on the previous step.
    /// </summary>
    partial void OnIsCurrentChanged(bool value) => OnPropertyChanged(nameof(CurrentVisibility));
}
