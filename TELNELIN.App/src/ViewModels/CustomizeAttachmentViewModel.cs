/*
 * Shows a list of attachment choices and turns a pick into an AttachRequested event carrying both
 * the selected target and the picked one. Until Load has run, Pick and Reload do nothing.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

public sealed class CustomizeAttachmentViewModel : BoundObject
{
    internal sealed record AttachRequest(AttachmentTarget Previous, AttachmentTarget Target);

    private int _attachIndex = -1;
    private AttachChoiceList? _choices;

    public CustomizeAttachmentViewModel(string path, string header)
    {
        Path = path;
        Header = header;
        AttachOptions = new BoundCollection<string>();
    }

    public string Path { get; }

    public string Header { get; }

    public BoundCollection<string> AttachOptions { get; }

    public int AttachIndex
    {
        get => _attachIndex;
        private set => SetProperty(ref _attachIndex, value);
    }

    internal event EventHandler<AttachRequest>? AttachRequested;

    /// <summary>
    /// Pick does not change AttachIndex; only Load sets it. An out-of-range index is ignored, and
    /// Previous falls back to AttachmentTarget.None when nothing is selected, for example when
    /// AttachIndex is -1.
    /// </summary>
    public void Pick(int index)
    {
        if (TargetAt(index) is not { } target)
        {
            return;
        }

        AttachRequested?.Invoke(this, new AttachRequest(TargetAt(_attachIndex) ?? AttachmentTarget.None, target));
    }

    internal void Load(AttachChoiceList choices, AttachmentTarget current)
    {
        ArgumentNullException.ThrowIfNull(choices);

        _choices = choices;
        // AttachIndex is reset before the options are cleared and refilled, so it never points at
        // a row of a list being rebuilt.
        AttachIndex = -1;
        var selected = choices.EnsureRow(current);
        AttachOptions.Clear();

        foreach (var label in choices.Labels)
        {
            AttachOptions.Add(label);
        }

        AttachIndex = selected;
    }

    internal void Reload(AttachmentTarget current)
    {
        if (_choices is not null)
        {
            Load(_choices, current);
        }
    }

    private AttachmentTarget? TargetAt(int index)
    {
        var choices = _choices;
        return choices is not null && index >= 0 && index < choices.Targets.Count
            ? choices.Targets[index]
            : null;
    }
}
