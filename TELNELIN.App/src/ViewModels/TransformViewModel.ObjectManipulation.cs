/*
 * Tracks which scene object is selected outside the bone tree and reads its transform from the
 * editor. SetSelectedObjectPath swaps the path, drops the old read, bumps _objectReadToken and
 * starts RefreshObjectRowAsync. That read takes its own token and discards its answer if a newer
 * read started, or if the path or avatar changed while it awaited. SelectedRow combines the
 * selected bone, the object path and the latest read into the current row.
 */
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
namespace TELNELIN.App.ViewModels;

/// <summary>
/// 選んだ置物の選択と読み。
/// </summary>
public sealed partial class TransformViewModel
{
    /// <summary>
    /// A selected bone's path takes precedence over an object path.
    /// </summary>
    private string? SelectedPath => SelectedBone?.Path ?? _selectedObjectPath;

    /// <summary>今選んでいる行。</summary>
    private BridgeBone? SelectedRow()
    {
        return TransformRowValues.RowFor(SelectedBone?.Bone, _selectedObjectPath, _objectRead);
    }

    private bool IsStillSelected(BoneNodeViewModel node, string objectPath)
    {
        return SelectedBone == node && string.Equals(_selectedObjectPath, objectPath, StringComparison.Ordinal);
    }

    private void SetSelectedObjectPath(string? path)
    {
        if (string.Equals(path, _selectedObjectPath, StringComparison.Ordinal))
        {
            return;
        }

        _selectedObjectPath = path;
        // An edit entry queued before the change carries over only when a new path is set.
        // Clearing the path clears the entry as well.
        _editEntryPath = path == null ? null : _pendingEditEntry;
        _pendingEditEntry = null;
        _objectRead = null;
        // Bumping the token invalidates any read still in flight for the old path.
        _objectReadToken++;
        RaiseObjectRowsChanged();
        // With no bone selected, the plug section follows the object selection.
        if (SelectedBone is null)
        {
            LoadPlugSection();
        }

        if (path is not null)
        {
            FireAndForgetExtensions.FireAndForget(RefreshObjectRowAsync(reloadRows: true), "transform object read");
        }
    }

    /// <summary>選んでいる置物の値をエディタから読む。</summary>
    private async Task RefreshObjectRowAsync(bool reloadRows)
    {
        // Each call takes a fresh token. For example, a call holding 5 gives up once a later call
        // moves the token to 6.
        int token = ++_objectReadToken;
        string? path = _selectedObjectPath;
        if (path is not null && _editorAvailable && SelectedAvatar is { } project && project.BaseInstanceName is { } baseInstanceName)
        {
            BridgeTransformInfo info;
            try
            {
                info = await _bridge.GetTransformAsync(baseInstanceName, path).ConfigureAwait(true);
            }
            catch (BridgeException ex)
            {
                if (token == _objectReadToken)
                {
                    // Only the latest read reports an error. onSelection tells the classifier
                    // whether the failed path is still the selected one.
                    HandleReadFailure(ex, "objectRead", onSelection: string.Equals(_selectedObjectPath, path, StringComparison.Ordinal), showErrors: true);
                }

                return;
            }

            if (UiEnded("transformObjectRow"))
            {
                return;
            }

            // The read is counted as answered even if its result is then discarded, because the
            // editor did reply.
            NoteReadAnswered(rig: false);
            if (token != _objectReadToken || !string.Equals(_selectedObjectPath, path, StringComparison.Ordinal)
                || SelectedAvatar?.Id != project.Id)
            {
                return;
            }

            // Row visibility is raised only on the first read for this path. Rows reload on that
            // first read or when the caller asks for it.
            bool wasNull = _objectRead is null;
            _objectRead = info;
            if (wasNull)
            {
                RaiseObjectRowsChanged();
            }


            if (wasNull || reloadRows)
            {
                LoadRows();
            }
        }
    }

    private void RaiseObjectRowsChanged()
    {
        OnPropertyChanged(nameof(RowsVisibility));
        OnPropertyChanged(nameof(NoBoneHintVisibility));

        RaiseSelectionSections();
        OnPropertyChanged(nameof(ResetAllVisibility));
    }
}
