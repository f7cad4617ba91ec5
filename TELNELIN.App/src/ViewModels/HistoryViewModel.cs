using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.Core;
using TELNELIN.Core.Customization;
using TELNELIN.Core.History;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;
using TELNELIN.App.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>The Changes panel: the project's undo history as a list of the edits you can undo or redo, and Undo / Redo /
/// step-back-to commands that restore the project. While a restore runs, or while the shell's gate is shut, the
/// commands are off.
///
/// A restore takes a moment (a Jump may rewrite the uploaded avatar), so it is refused while an edit is in hand.</summary>
public sealed partial class HistoryViewModel : BoundObject
{
    private readonly IProjectHistories _histories;
    private readonly IProjectRestoreService _restore;
    private readonly ILocalizedStrings _strings;
    private readonly DispatcherQueue _dispatcher;

    private ProjectHistory? _history;
    private ReasonKey? _gate;
    private Func<bool>? _interactionLive;

    public event EventHandler<ProjectRestoredEventArgs>? Restored;

    /// <summary>The project whose history is showing, or null before the first Attach.</summary>
    public Guid? ProjectId => _history?.ProjectId;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    public partial bool CanUndo { get; private set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RedoCommand))]
    public partial bool CanRedo { get; private set; }

    /// <summary>Greys the buttons while a restore runs.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand), nameof(RedoCommand), nameof(JumpCommand))]
    public partial bool IsBusy { get; private set; }

    [ObservableProperty]
    public partial string UndoTip { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string RedoTip { get; private set; } = string.Empty;

    /// <summary>The list's placeholder, shown while there are no steps.</summary>
    [ObservableProperty]
    public partial Visibility EmptyVisibility { get; private set; } = Visibility.Visible;

    /// <summary>Set while a restore runs (rewriting and re-saving a project), cleared on every outcome.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ProgressVisibility))]
    public partial string ProgressText { get; private set; } = string.Empty;

    public Visibility ProgressVisibility =>
        ProgressText.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The outcome of the last restore, when it had something to say.</summary>
    [ObservableProperty]
    public partial string StatusText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool HasStatus { get; set; }

    [ObservableProperty]
    public partial bool CanJump { get; private set; }

    public BoundCollection<HistoryStepViewModel> Steps { get; } = new();

    // Why Undo, Redo and Jump say no, in the reader's language.
    [ObservableProperty]
    public partial string? UndoWhyNot { get; private set; }

    [ObservableProperty]
    public partial string? RedoWhyNot { get; private set; }

    [ObservableProperty]
    public partial string? JumpWhyNot { get; private set; }

    public HistoryViewModel(IProjectHistories histories, IProjectRestoreService restore, ILocalizedStrings strings)
    {
        _histories = histories;
        _restore = restore;
        _strings = strings;
        _dispatcher = DispatcherQueue.GetForCurrentThread();
    }

    /// <summary>Points the panel at a project's history (or none). Setting the same project again is a no-op.</summary>
    public void Attach(Guid? projectId)
    {
        // Comparing nullable Guids also makes Attach(null) with no history attached a no-op.
        if (_history?.ProjectId == projectId)
        {
            return;
        }
        if (_history != null)
        {
            // Unhooking first keeps a previous project's changes from rebuilding this list.
            _history.Changed -= OnHistoryChanged;
        }
        _history = projectId is { } id ? _histories.HistoryOf(id) : null;
        if (_history != null)
        {
            _history.Changed += OnHistoryChanged;
        }
        ClearStatus();
        Rebuild();
    }

    /// <summary>The shell's switch, with its reason: null to be open again; a value to be shut. Every tip, state and
    /// WhyNot is refreshed.</summary>
    public void SetGate(ReasonKey? closed)
    {
        if (_gate == closed)
        {
            return;
        }
        _gate = closed;
        RefreshAvailability();
    }

    /// <summary>The probe that says whether an edit is in hand; a restore is refused while it answers true.</summary>
    public void SetInteractionGuard(Func<bool> interactionLive) => _interactionLive = interactionLive;

    /// <summary>Clears the status line.</summary>
    public void ClearStatus()
    {
        StatusText = string.Empty;
        HasStatus = false;
    }

    private ReasonKey? UndoBlock => HistoryWhyNot.Undo(_history is not null, _history?.IsGrouping == true, CanUndo, IsBusy, _gate);

    private ReasonKey? RedoBlock => HistoryWhyNot.Redo(_history is not null, _history?.IsGrouping == true, CanRedo, IsBusy, _gate);

    private ReasonKey? JumpBlock => HistoryWhyNot.Jump(_history is not null, IsBusy, _gate, _history?.IsGrouping == true);

    private bool CanExecuteUndo() => UndoBlock is null;

    private bool CanExecuteRedo() => RedoBlock is null;

    private bool CanExecuteJump(HistoryStepViewModel? step) => step is not null && HistoryWhyNot.Row(JumpBlock, step.IsCurrent) is null;

    /// <summary>The Undo and Redo commands' entry point for keyboard accelerators: CanExecute-gated, and a no-op when
    /// this panel cannot take the request.</summary>
    public void RunGated(bool redo)
    {
        // Relay commands are always created by the toolkit's source generator, so both properties
        // are non-null here.
        IAsyncRelayCommand command = redo ? RedoCommand : UndoCommand;
        if (!command.CanExecute(null))
        {
            return;
        }
        // The task is not awaited; FireAndForget receives a tag naming the command.
        command.ExecuteAsync(null).FireAndForget(redo ? "HistoryRedo" : "HistoryUndo");
    }

    [RelayCommand(CanExecute = nameof(CanExecuteUndo))]
    public Task UndoAsync() => RunAsync((id, progress) => _restore.UndoAsync(id, progress));

    [RelayCommand(CanExecute = nameof(CanExecuteRedo))]
    public Task RedoAsync() => RunAsync((id, progress) => _restore.RedoAsync(id, progress));

    [RelayCommand(CanExecute = nameof(CanExecuteJump))]
    public Task JumpAsync(HistoryStepViewModel step) =>
        step is null
            ? Task.CompletedTask
            : RunAsync((id, progress) => _restore.RestoreAsync(id, step.Index, progress));

    private async Task RunAsync(Func<Guid, IProgress<WardrobeStage>, Task<RestoreResult>> restore)
    {
        // RunAsync works on this local copy, so an Attach to another project while the restore
        // awaits still reports and raises Restored for the project the restore began on.
        ProjectHistory? history = _history;
        // CanExecute gates the buttons but not the keyboard accelerators, so the block is checked again here.
        if (history is null || JumpBlock is not null)
        {
            return;
        }
        // A restore is refused while an edit is in hand.
        if (_interactionLive?.Invoke() == true)
        {
            StatusText = _strings["History_RestoreWhileEditingText"];
            HasStatus = true;
            return;
        }
        // IsBusy goes up before the first await, and its change handler refreshes every
        // CanExecute, so a second click or accelerator during the restore is refused by the
        // JumpBlock check above.
        IsBusy = true;
        // Clearing comes after the busy flag so a status left by an earlier failure or by the
        // editing refusal does not linger beside the new progress line.
        ClearStatus();
        ProgressText = _strings["History_RestoringText"];
        // Progress captures the synchronization context of the thread that builds it, so stage
        // reports land on the UI thread when the restore runs from the panel's commands.
        var progress = new Progress<WardrobeStage>(stage =>
        {
            // Each stage name is looked up as Wardrobe_Stage plus the enum's name, so a new
            // WardrobeStage value needs a matching string key.
            ProgressText = _strings[$"Wardrobe_Stage{stage}"];
        });
        try
        {
            RestoreResult? result = await restore(history.ProjectId, progress);
            // A null result means nothing to report, and UiEnded stops the outcome and the
            // Restored event once the UI is gone.
            if (result is not null && !UiEnded("historyRestore"))
            {
                ReportOutcome(result);
                Restored?.Invoke(this, new ProjectRestoredEventArgs(history.ProjectId, result));
            }
        }
        catch (Exception ex) when (ex is CustomizationException or ArgumentOutOfRangeException or InvalidOperationException)
        {
            StatusText = _strings.Format("History_RestoreFailedFormat", ex.Message);
            HasStatus = true;
        }
        finally
        {
            // The finally clears progress and busy on success, on a caught failure and on an
            // escaping exception alike, so the buttons never stay greyed.
            ProgressText = string.Empty;
            IsBusy = false;
        }
    }

    /// <summary>Puts a failed restore on the status line; a restore that succeeded needs no line.</summary>
    public void ReportOutcome(RestoreResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        // An error takes precedence: a result carrying one is reported through the wardrobe
        // error's description even if it also claims success.
        if (result.Error is { } error)
        {
            StatusText = _strings.Format("History_RestoreFailedFormat", EditorNarrationStrings.DescribeWardrobeError(_strings, error));
            HasStatus = true;
            return;
        }
        // Without an error, a result that did not succeed gets the generic scene-failed line;
        // success leaves the status as it was.
        if (!result.Succeeded)
        {
            StatusText = _strings["History_RestoreSceneFailedText"];
            HasStatus = true;
        }
    }

    partial void OnIsBusyChanged(bool value) => RefreshAvailability();

    private void OnHistoryChanged(object? sender, EventArgs e)
    {
        // Changed may be raised off the UI thread, and Steps is bound to the list, so Rebuild is
        // marshalled onto the dispatcher captured at construction.
        if (_dispatcher.HasThreadAccess)
        {
            Rebuild();
        }
        else
        {
            // If the queue refuses the item the list stays stale until the next change.
            _ = _dispatcher.TryEnqueue(Rebuild);
        }
    }

    private void Rebuild()
    {
        // The rows are rebuilt whole each time, so every row's index matches its position in
        // history.Steps.
        Steps.Clear();
        if (_history is { } history)
        {
            IReadOnlyList<HistoryStep> steps = history.Steps;
            int cursor = history.Cursor;
            for (int i = 0; i < steps.Count; i++)
            {
                // A row is current only where its index equals the cursor; a cursor of -1 marks no
                // row.
                Steps.Add(new HistoryStepViewModel(i, steps[i], LabelFor(steps[i]), TimeLabelFor(steps[i]), i == cursor));
            }
        }
        EmptyVisibility = Steps.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        RefreshAvailability();
    }

    /// <summary>Buttons, tips and every why-not that the current state, the busy flag and the gate decide, in one
    /// place.</summary>
    private void RefreshAvailability()
    {
        ProjectHistory? history = _history;
        // CanUndo and CanRedo are set before the block properties are read below, since UndoBlock
        // and RedoBlock depend on them.
        CanUndo = history?.CanUndo == true;
        CanRedo = history?.CanRedo == true;
        ReasonKey? jumpBlock = JumpBlock;
        CanJump = jumpBlock is null;
        UndoWhyNot = ReasonText.Of(UndoBlock, _strings);
        RedoWhyNot = ReasonText.Of(RedoBlock, _strings);
        JumpWhyNot = ReasonText.Of(jumpBlock, _strings);
        foreach (HistoryStepViewModel step in Steps)
        {
            // Each row's reason combines the shared jump block with whether that row is already
            // current.
            step.WhyNot = ReasonText.Of(HistoryWhyNot.Row(jumpBlock, step.IsCurrent), _strings);
        }
        // A missing history reads as cursor -1, so the undo tip falls back to the plain text.
        int cursor = history?.Cursor ?? -1;
        // The undo tip names the step at the cursor and the redo tip the one after it; with cursor
        // 2 and five steps, undo names step 2 and redo step 3.
        UndoTip = CanUndo && cursor >= 0 && cursor < Steps.Count
            ? _strings.Format("History_UndoTipFormat", Steps[cursor].Label)
            : _strings["History_UndoTip"];
        RedoTip = CanRedo && cursor + 1 < Steps.Count
            ? _strings.Format("History_RedoTipFormat", Steps[cursor + 1].Label)
            : _strings["History_RedoTip"];
        // The three are raised here as well, since Jump's availability and the row reasons change
        // without any attributed property changing.
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        JumpCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The step's time on the local clock, or empty for a step recorded without one.</summary>
    private static string TimeLabelFor(HistoryStep step) =>
        step.At == default
            ? string.Empty
            : step.At.ToLocalTime().ToString("t", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>The one place a kind word becomes words: the step's subject and detail filled in.</summary>
    internal string LabelFor(HistoryStep step)
    {
        string detail = step.Kind switch
        {
            HistoryStepKind.PartRest
                => _strings[step.Detail == "shown" ? "History_DetailShown" : "History_DetailHidden"],
            // Component carries the transform component's name.
            HistoryStepKind.TransformResetComponent => ComponentLabel(step.Detail),
            HistoryStepKind.PhysicsPresetSet => PresetLabel(step.Detail),
            HistoryStepKind.UploadBiasSet => FieldLabel(step.Detail),
            _ => step.Detail
        };
        string subject = step.Kind switch
        {
            HistoryStepKind.UploadOptionSet => FieldLabel(step.Subject),
            HistoryStepKind.GoGoLocoSet => GoGoLocoLabel(step.Subject),
            HistoryStepKind.MenuEdit or HistoryStepKind.MenuReset
                => MenuText.Display(step.Subject),
            _ => step.Subject,
        };
        // The format key is History_Step plus the kind's name, given the subject first and the
        // detail second.
        return _strings.Format($"History_Step{step.Kind}", subject, detail);
    }

    private string GoGoLocoLabel(string wire) => wire switch
    {
        "none" => _strings["AbilitiesPage_GoGoLocoNone/Content"],
        "all" => _strings["AbilitiesPage_GoGoLocoAll/Content"],
        "beyond" => _strings["AbilitiesPage_GoGoLocoBeyond/Content"],
        _ => wire,
    };

    private string ComponentLabel(string component) => component switch
    {
        nameof(TELNELIN.Core.Customization.TransformComponent.Position) => _strings["Transform_PositionHeader"],
        nameof(TELNELIN.Core.Customization.TransformComponent.Rotation) => _strings["Transform_RotationHeader"],
        nameof(TELNELIN.Core.Customization.TransformComponent.Scale) => _strings["Transform_SizeHeader"],
        _ => component,
    };

    /// <summary>The preset recorded against a PhysBone, in the reader's language, via the same Customize_Preset_ keys
    /// (dashes as underscores) the Customize page's Preset box uses.</summary>
    private string PresetLabel(string presetId) =>
        presetId.Length == 0 || (PhysBonePresetCatalog.Find(presetId) is null && presetId != "custom")
            ? presetId
            : _strings["Customize_Preset_" + presetId.Replace('-', '_')];

    /// <summary>The Optimization page field a customization step edited, in the reader's language; an unknown field
    /// stays as it is.</summary>
    private string FieldLabel(string field) => field switch
    {
        "OptimizeOnUpload"
            or "DecimationBiases"
            or "PhysBoneTrimOnUpload"
            or "SocketBudgetOnUpload"
            or "SkinnedMeshMergeOnUpload"
            or "AudioVariantTrimOnUpload"
            or "DormantPhysBonesOnUpload"
            or "CompressTexturesOnUpload"
            or "LegacyDpsLightsOnUpload"
            or "OffAtRestOnUpload"
            or "DecimationTargetTriangles"
            or "TargetHeightMeters"
            or "TextureBiases"
            or "SocketWeights"
            or "PhysBoneWeights" => _strings[$"History_Field{field}"],
        _ => field,
    };
}
