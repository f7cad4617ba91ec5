/*
 * Runs the transform panel's sync pump and its busy-editor recheck loop. PumpSyncAsync claims the
 * _syncRunning flag, then takes the pending-edit and pending-save flags one batch at a time, sends
 * each to _customization.SyncTransformsAsync and refreshes the panel only if the same avatar is
 * still selected. Errors either put the batch back for a play-mode resume or show an error and
 * stop. RecheckBusyReadsAsync waits a fixed interval, then retries the rig or object read still
 * owed until the busy spell ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.ViewModels;

public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
{
    /// <summary>
    /// Drains the pending transform edits, one batch at a time, off the UI thread. A call made
    /// while a drain is already running returns at once; the running drain picks the new work up.
    /// </summary>
    private async Task PumpSyncAsync()
    {
        // The exchange sets the flag and returns its old value in one step; an old value of 1
        // means another drain owns the loop.
        if (Interlocked.Exchange(ref _syncRunning, 1) == 1) return;
        bool refreshed = false;
        bool reattached = false;
        IReadOnlyList<BlockedAnchor> blocked = Array.Empty<BlockedAnchor>();
        try
        {
            while (_syncPending && !_syncSuspended && _editorAvailable)
            {
                AvatarProject? project = SelectedAvatar;
                if (project == null) break;
                // Cleared before the await, so an edit queued during the sync sets it again and
                // the loop makes another pass.
                _syncPending = false;
                bool save = _savePending;
                _savePending = false;
                var projectId = project.Id;
                if (Services.UiLifetime.App.HasEnded)
                {
                    _journal?.Record(JournalEventKind.Warning, "SyncStartedAfterClose",
                        new Dictionary<string, string> { ["panel"] = "transform" });
                }
                try
                {
                    // The captured projectId keeps the lambda and the later checks fixed even if
                    // SelectedAvatar changes during the await.
                    TransformSyncResult result = await Task.Run(() => _customization.SyncTransformsAsync(projectId, save));
                    ErrorText = string.Empty;
                    IsErrorOpen = false;
                    blocked = result.BlockedAnchors;
                    reattached |= result.Reattached > 0;
                }
                catch (Exception ex) when (ex is CustomizationException || ex is BridgeException)
                {
                    // A refusal while sync is suspended puts the batch back as pending, keeping
                    // its save request, so resuming can run it again.
                    if (_syncSuspended && ForeignPlayMode.IsRefusal(ex))
                    {
                        _syncPending = true;
                        _savePending |= save;
                        return;
                    }
                    // When the play-mode hold accepts the error it calls ResumeAfterPlayMode
                    // later, so the batch is re-queued here.
                    if (_playModeHold?.TryHold(ex, "transform", ResumeAfterPlayMode, project.UnityProjectPath) ?? false)
                    {
                        _syncPending = true;
                        _savePending |= save;
                        return;
                    }
                    // On other errors the batch is not re-queued; only the save request is kept.
                    if (SelectedAvatar?.Id == projectId && !UiEnded("transformDrain"))
                        ShowError(ex, "drain");
                    _savePending |= save;
                    return;
                }
                // If another avatar was selected during the sync, its panel is left untouched by
                // this result.
                if (SelectedAvatar?.Id == projectId)
                {
                    RefreshSelectedFromStore();
                    UpdateAutoSyncStatus();
                    ReportBlockedAnchors(blocked);
                    refreshed = true;
                }
            }
        }
        finally
        {
            // Cleared in finally so an exception or early return cannot leave the pump locked.
            Volatile.Write(ref _syncRunning, 0);
        }

        if (refreshed && SelectedAvatar != null)
        {
            RefreshBonesAsync(false).FireAndForget("transform rig read", null);
            if (reattached)
            {
                RefreshAttachablesAsync().FireAndForget("transform attachables read", null);
                RefreshAttachment();
            }
        }
        // An edit queued after the loop's last check but before the flag was cleared would
        // otherwise wait; this starts a new drain.
        if (_syncPending && !_syncSuspended && _editorAvailable && SelectedAvatar != null)
            PumpSyncAsync().FireAndForget("transform sync pump", null);
    }

    /// <summary>
    /// While the editor is busy, re-reads whatever is still owed at a fixed interval until the
    /// busy spell ends, the panel or editor goes away, or <paramref name="lifetime"/> is cancelled.
    /// </summary>
    private async Task RecheckBusyReadsAsync(CancellationTokenSource lifetime)
    {
        CancellationToken token = lifetime.Token;
        try
        {
            while (true)
            {
                try
                {
                    await Task.Delay(BusyReadRecheckInterval, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                // A null _busyReadSince means the spell was ended elsewhere.
                if (token.IsCancellationRequested || !_busyReadSince.HasValue) return;
                if (!_editorAvailable || !_panelActive)
                {
                    EndBusyReadSpell();
                    return;
                }
                // Only one read runs per tick, and an owed rig read goes before an object read.
                if (_busyRigReadOwed)
                    await RefreshBonesAsync(true);
                else if (_busyObjectReadOwed && _selectedObjectPath != null)
                    await RefreshObjectRowAsync(true);
                else
                    NoteReadAnswered(false);
            }
        }
        finally
        {
            // Clears the field only if it still holds this loop's source, so a newer recheck is
            // not dropped.
            if (ReferenceEquals(_busyReadRecheck, lifetime))
                _busyReadRecheck = null;
            lifetime.Dispose();
        }
    }
}
