using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// What the editor launch in progress is doing, for the shell to show: the narration of its steps,
/// its progress, and the Unity dialog that holds it up, if any.
/// </summary>
public sealed class EditorStartupStatus
{
    private readonly Lock _gate = new();
    private EditorStartupDialog? _dialog;
    private IEditorStartupDialogProbe? _probe;

    /// <summary>Raised with each narration step a launch reports.</summary>
    public event EventHandler<EditorStartupNarration>? MessageReported;

    /// <summary>Raised with each progress reading; null when a launch ends.</summary>
    public event EventHandler<EditorStartupProgress?>? ProgressChanged;

    /// <summary>Raised when the blocking dialog appears, changes or goes.</summary>
    public event EventHandler<string?>? DialogChanged;

    /// <summary>The classifier's token for the dialog holding the launch up, or null.</summary>
    public string? DialogToken { get { lock (_gate) return _dialog?.Token; } }

    /// <summary>What that dialog says, when it was read.</summary>
    public EditorDialogContent? DialogContent { get; private set; }

    /// <summary>How short the disk is, when the dialog is about disk space and the shortfall is known.</summary>
    public DiskShortfall? LowDisk { get; private set; }

    public void ReportMessage(EditorStartupNarration narration) => MessageReported?.Invoke(this, narration);

    public void ReportProgress(EditorStartupProgress? progress) => ProgressChanged?.Invoke(this, progress);

    /// <summary>Records the dialog holding the launch up (null when none does) and who can surface it.</summary>
    public void ReportDialog(EditorStartupDialog? dialog, IEditorStartupDialogProbe? probe, EditorDialogContent? content = null, DiskShortfall? lowDisk = null)
    {
        lock (_gate)
        {
            if (dialog?.Handle == _dialog?.Handle && dialog?.Token == _dialog?.Token)
                return;
            _dialog = dialog;
            _probe = dialog is null ? null : probe;
            DialogContent = dialog is null ? null : content;
            LowDisk = dialog is null ? null : lowDisk;
        }
        DialogChanged?.Invoke(this, dialog?.Token);
    }

    /// <summary>Brings the blocking dialog to the front; false when there is none.</summary>
    public bool SurfaceDialog()
    {
        EditorStartupDialog? dialog;
        IEditorStartupDialogProbe? probe;
        lock (_gate)
        {
            dialog = _dialog;
            probe = _probe;
        }
        if (dialog is null || probe is null)
            return false;
        probe.Surface(dialog);
        return true;
    }
}
