using TELNELIN.Core.Bridge;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.AvatarTest;

/// <summary>
/// Holds work the editor refused because it is in Play Mode, or because a Unity window has it
/// blocked, and runs it again once the editor is free. While held, the editor is polled; Play Mode
/// ending (or, for a window, a status read that goes through) releases the hold and each resume
/// action runs once.
/// </summary>
public sealed class PlayModeHold(IUnityBridgeClient bridge, BridgeClientOptions? options = null, TimeProvider? time = null, ISessionJournal? journal = null)
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, Action> _resumes = new(StringComparer.Ordinal);
    private readonly BridgeClientOptions _options = options ?? new BridgeClientOptions();
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private Task? _watch;

    /// <summary>Raised when the hold starts, ends or learns more about the session.</summary>
    public event EventHandler? Changed;

    /// <summary>Whether work is waiting for the editor to leave Play Mode or drop its window.</summary>
    public bool IsHeld { get; private set; }

    /// <summary>Whether the hold is for a Unity window rather than for Play Mode.</summary>
    public bool ForWindow { get; private set; }

    /// <summary>Whether the Play Mode holding things up is TELNELIN's own avatar test.</summary>
    public bool InTestSession { get; private set; }

    /// <summary>How many reads the user's own Play Mode refused while held.</summary>
    public int UserPlayModeReads { get; private set; }

    /// <summary>The project the held work belongs to.</summary>
    public string? ProjectPath { get; private set; }

    /// <summary>
    /// Holds <paramref name="resume"/> when <paramref name="blocked"/> is a Play Mode or blocking-window
    /// refusal; false for any other failure, which the caller handles itself. A surface holds one
    /// resume at a time, the latest.
    /// </summary>
    public bool TryHold(Exception blocked, string surface, Action resume, string? projectPath)
    {
        ArgumentNullException.ThrowIfNull(blocked);
        ArgumentNullException.ThrowIfNull(resume);
        var forWindow = ForeignWindow.IsRefusal(blocked);
        if (!forWindow && !ForeignPlayMode.IsRefusal(blocked))
            return false;

        lock (_gate)
        {
            _resumes[surface] = resume;
            IsHeld = true;
            ForWindow = forWindow;
            ProjectPath = projectPath;
            if (!forWindow)
                UserPlayModeReads++;
            if (_watch is null || _watch.IsCompleted)
                _watch = WatchAsync();
        }
        journal?.Record(JournalEventKind.Decision, "PlayModeHeld", new Dictionary<string, string>
        {
            ["surface"] = surface,
            ["for"] = forWindow ? "window" : "playMode",
        });
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    private async Task WatchAsync()
    {
        while (true)
        {
            await Task.Delay(_options.PollInterval, _time).ConfigureAwait(false);
            BridgeTestStatus status;
            try
            {
                status = await bridge.GetAvatarTestStatusAsync().ConfigureAwait(false);
            }
            catch (BridgeException e) when (ForeignWindow.IsRefusal(e) || e.Code is BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
            {
                continue;
            }
            catch (BridgeException)
            {
                // No editor: nothing will come back to run the work on, so the hold ends without it.
                Release(run: false);
                return;
            }

            if (!status.PlayMode)
            {
                Release(run: true);
                return;
            }
            var own = !ForeignPlayMode.IsForeign(status);
            if (own != InTestSession)
            {
                InTestSession = own;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void Release(bool run)
    {
        List<Action> resumes;
        lock (_gate)
        {
            resumes = [.. _resumes.Values];
            _resumes.Clear();
            IsHeld = false;
            ForWindow = false;
            InTestSession = false;
        }
        Changed?.Invoke(this, EventArgs.Empty);
        if (!run)
            return;
        foreach (var resume in resumes)
        {
            try
            {
                resume();
            }
            catch (Exception e)
            {
                journal?.Record(JournalEventKind.Error, "PlayModeResumeFailed", new Dictionary<string, string> { ["error"] = e.GetType().Name });
            }
        }
    }
}
