/*
 * Controls how the transform panel reacts when editor calls fail or lag. ScheduleCommit debounces
 * edits so that only the last one within CommitDebounce commits. HandleReadFailure classifies each
 * failed read and routes it. Busy reads are deferred by DeferBusyRead and counted off by
 * NoteReadAnswered until a time budget runs out. Reads held by a Unity window resume through
 * ResumeReadsAfterWindow, and a missing avatar starts a periodic recheck. A vanished selection is
 * cleared, and other failures are shown and journaled. The busy-read fields and the recheck token
 * sources are shared state, reset by EndBusyReadSpell and StopAvatarInSceneRecheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.ViewModels
{
    /// <summary>
    /// The commit debounce, error display, and the handling of failed, busy or unanswered reads.
    /// </summary>
    public sealed partial class TransformViewModel : BoundObject, IViewportPointerSink
    {
        /// <summary>
        /// Callback handed to PlayModeHold.TryHold. It does nothing once the UI has ended, and
        /// rereads the rig only while the editor is available.
        /// </summary>
        private void ResumeReadsAfterWindow()
        {
            if (UiEnded("playModeResume"))
            {
                return;
            }

            if (_editorAvailable)
            {
                FireAndForgetExtensions.FireAndForget(RefreshBonesAsync(true), "transform rig read after a Unity window");
            }
        }

        // ── 編集 ───────────────────────────────────────────

        private void ScheduleCommit()
        {
            // Cancelling the previous token ends its pending delay early, so a burst of edits
            // leaves only one live timer.
            _commitDebounce?.Cancel();
            CancellationTokenSource cts = new CancellationTokenSource();
            _commitDebounce = cts;
            FireAndForgetExtensions.FireAndForget(CommitAfterDelayAsync(cts.Token), "transform commit");
        }

        /// <summary>
        /// 連続する操作の最後にだけ適用する。
        /// </summary>
        private async Task CommitAfterDelayAsync(CancellationToken token)
        {
            try
            {
                // A cancel during the delay throws, and the call then returns without committing.
                await Task.Delay(CommitDebounce, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Checked again because a cancel that arrives just after the delay completes does not
            // throw.
            if (!token.IsCancellationRequested)
            {
                Commit();
            }
        }

        private void UpdateAutoSyncStatus()
        {
            AvatarProject? project = SelectedAvatar;
            // The queued text appears only when the project has unsynced transforms and the editor
            // is unavailable.
            AutoSyncStatusText = project != null && project.TransformsDirty && !_editorAvailable ? _strings["Transform_AutoSyncQueued"] : string.Empty;
            OnPropertyChanged(nameof(DirtyVisibility));
        }

        /// <summary>例外を表示して記録する。</summary>
        private void ShowError(Exception exception, string op)
        {
            // The message goes to the error popup. The journal records the error code and op name
            // together with the exception.
            ErrorText = DescribeError(exception);
            IsErrorOpen = true;
            _journal?.Record(JournalEventKind.Failure, "TransformSyncFailed", JournalError.WithReason(new Dictionary<string, string>
            {
                ["error"] = JournalError.Code(exception),
                ["op"] = op
            }, exception));
        }

        /// <summary>
        /// 表示データの読みの失敗を分類して扱う。
        /// </summary>
        private void HandleReadFailure(BridgeException exception, string op, bool onSelection, bool showErrors)
        {
            // The classification depends on whether the editor is available and whether the failed
            // read was for the current selection.
            TransformReadVerdict verdict = TransformReadFailures.Classify(exception, _editorAvailable, onSelection);
            if (verdict == TransformReadVerdict.EditorBusy)
            {
                // A busy read without error display is dropped silently. With display, it is
                // deferred until the wait budget runs out, then shown under the op that started
                // the wait.
                if (!showErrors)
                {
                    return;
                }

                string? demoted = DeferBusyRead(op);
                if (demoted == null)
                {
                    return;
                }

                verdict = TransformReadVerdict.Show;
                op = demoted;
            }

            // If there is no hold, or the hold declines, the failure is shown like any other.
            if (verdict == TransformReadVerdict.HeldByUnityWindow)
            {
                PlayModeHold? hold = _playModeHold;
                if (hold == null || !hold.TryHold(exception, "transformRead", ResumeReadsAfterWindow, SelectedAvatar?.UnityProjectPath))
                {
                    verdict = TransformReadVerdict.Show;
                }
            }

            switch (verdict)
            {
                case TransformReadVerdict.AvatarNotInScene:
                    ShowAvatarNotInScene(op);
                    break;
                case TransformReadVerdict.SelectionGone:
                    ClearSelection();
                    break;
                case TransformReadVerdict.EditorNotReady:
                // Not-ready and held reads show nothing. A held read resumes later through the
                // callback.
                case TransformReadVerdict.HeldByUnityWindow:
                    break;
                default:
                    if (showErrors)
                    {
                        ShowError(exception, op);
                    }
                    break;
            }
        }

        /// <summary>返ってこない読みを覚えておく。待ちが予算を超えたら、表に出す op を返す。</summary>
        private string? DeferBusyRead(string op)
        {
            // When _panelActive is false, nothing is tracked and null is returned.
            if (_panelActive == false)
            {
                return null;
            }

            long startedAt;
            // The first busy read of a spell starts the clock and names the op. Later busy reads
            // reuse both.
            if (_busyReadSince is { } since)
            {
                startedAt = since;
            }
            else
            {
                startedAt = System.Diagnostics.Stopwatch.GetTimestamp();
                _busyReadSince = startedAt;
                _busyReadOp = op;
                _journal?.Record(JournalEventKind.Route, "TransformReadDeferred", new Dictionary<string, string>
                {
                    ["op"] = op
                });
            }

            // Once the elapsed time passes BusyReadBudget as judged by DecideBusy, the spell ends.
            // The op that started it is then returned for display.
            if (TransformReadFailures.DecideBusy(System.Diagnostics.Stopwatch.GetElapsedTime(startedAt), BusyReadBudget) == TransformBusyReadStep.GiveUp)
            {
                string target = _busyReadOp ?? op;
                EndBusyReadSpell();
                return target;
            }

            // The owed flags record which kind of read still needs an answer. "objectRead" marks
            // the object read, and any other op marks the rig read.
            if (string.Equals(op, "objectRead", StringComparison.Ordinal))
            {
                _busyObjectReadOwed = true;
            }
            else
            {
                _busyRigReadOwed = true;
            }

            // Only one recheck loop runs per spell. EndBusyReadSpell cancels it.
            if (_busyReadRecheck == null)
            {
                CancellationTokenSource lifetime = new CancellationTokenSource();
                _busyReadRecheck = lifetime;
                FireAndForgetExtensions.FireAndForget(RecheckBusyReadsAsync(lifetime), "transform busy read recheck");
            }

            return null;
        }

        /// <summary>返ってきた読みを一本消す。返っていない読みが残っていなければ待ちを終える。</summary>
        private void NoteReadAnswered(bool rig)
        {
            // Outside a busy spell there is nothing to count off.
            if (_busyReadSince == null)
            {
                return;
            }

            if (rig)
            {
                _busyRigReadOwed = false;
            }
            else
            {
                _busyObjectReadOwed = false;
            }

            // The spell ends only when both kinds have answered. For example, if the rig has
            // answered but the object read is still owed, the spell keeps running.
            if (!_busyRigReadOwed && !_busyObjectReadOwed)
            {
                EndBusyReadSpell();
            }
        }

        private void EndBusyReadSpell()
        {
            _busyReadRecheck?.Cancel();
            _busyReadRecheck = null;
            _busyReadSince = null;
            _busyReadOp = null;
            _busyRigReadOwed = false;
            _busyObjectReadOwed = false;
        }

        private void ShowAvatarNotInScene(string op)
        {
            // The first op that hit this case is kept for the journal entry.
            _avatarNotInSceneOp ??= op;
            IsAvatarNotInScene = true;
            UpdateGates();
            // The recheck starts only while the panel is active and the editor is available, and
            // only one runs at a time.
            if (_panelActive && _editorAvailable && _avatarNotInSceneRecheck == null)
            {
                CancellationTokenSource lifetime = new CancellationTokenSource();
                _avatarNotInSceneRecheck = lifetime;
                FireAndForgetExtensions.FireAndForget(RecheckAvatarInSceneAsync(lifetime), "transform not-in-scene recheck");
            }
        }

        private async Task RecheckAvatarInSceneAsync(CancellationTokenSource lifetime)
        {
            CancellationToken token = lifetime.Token;
            try
            {
                while (true)
                {
                    try
                    {
                        await Task.Delay(AvatarNotInSceneRecheckInterval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }

                    // The loop stops once the avatar is back in the scene, the editor goes away or
                    // the panel closes.
                    if (token.IsCancellationRequested || !IsAvatarNotInScene || !_editorAvailable || !_panelActive)
                    {
                        return;
                    }

                    // The bone reread is the probe. If the flag is still set afterwards, the loop
                    // waits and tries again.
                    await RefreshBonesAsync(false);
                    if (token.IsCancellationRequested || !IsAvatarNotInScene)
                    {
                        return;
                    }

                    // Interlocked.Exchange on the static flag lets only the first caller that
                    // finds it 0 journal this failure, across all instances.
                    if (Interlocked.Exchange(ref s_avatarNotInSceneJournaled, 1) == 0)
                    {
                        _journal?.Record(JournalEventKind.Failure, "TransformAvatarNotInScene", new Dictionary<string, string>
                        {
                            ["op"] = _avatarNotInSceneOp ?? "rigRead"
                        });
                    }
                }
            }
            finally
            {
                // 自分の読み直しだけを片付け、後から立った新しいほうは巻き込まない。
                if (_avatarNotInSceneRecheck == lifetime)
                {
                    _avatarNotInSceneRecheck = null;
                }

                lifetime.Dispose();
            }
        }

        private void StopAvatarInSceneRecheck()
        {
            // Cancelling ends the loop's delay. The loop's finally then disposes its own source.
            _avatarNotInSceneRecheck?.Cancel();
            _avatarNotInSceneRecheck = null;
        }

        /// <summary>
        /// An edit entry counts as a selection even when no object path is set.
        /// </summary>
        private bool HasObjectSelection => _selectedObjectPath != null || _editEntryPath != null;

        // ── 取り付け物 ───────────

        /// <summary>
        /// 取り付け物のパス。まだ読めていなければ空を返す。
        /// </summary>
        private HashSet<string> CarrierPaths()
        {
            // Until the attachables are read, an empty set is returned. A new set is built on each
            // call.
            return !_attachablesRead
                ? new HashSet<string>(StringComparer.Ordinal)
                : [.. _attachables.Select(a => a.Path)];
        }

        /// <summary>
        /// 選択物がもう無いなら選択を外す。
        /// </summary>
        private void DropGoneSelection(IReadOnlySet<string> listedBefore, IReadOnlySet<string> listedNow, IReadOnlySet<string> listedElsewhere)
        {
            // If either the selected object or the edit entry is gone, the whole selection is
            // cleared. IsGone decides this from the three path sets.
            if (TransformReadFailures.IsGone(_selectedObjectPath, listedBefore, listedNow, listedElsewhere) ||
                TransformReadFailures.IsGone(_editEntryPath, listedBefore, listedNow, listedElsewhere))
            {
                ClearSelection();
            }
        }

        /// <summary>例外をユーザー向けの文言にする。</summary>
        public string DescribeError(Exception exception)
        {
            // Customization errors map to a string key built from "Customize_Error" plus the error
            // value. Bridge errors use the shared narration. Any other exception is shown through
            // a format string that includes its message.
            return exception switch
            {
                CustomizationException customizationException => _strings["Customize_Error" + customizationException.Error],
                BridgeException bridgeException => EditorNarrationStrings.DescribeBridgeError(_strings, bridgeException),
                _ => _strings.Format("Error_UnexpectedFormat", exception.Message)
            };
        }
    }
}
