using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// <summary>A failed transform-subtree read's meaning for the tab.</summary>
public enum TransformReadVerdict
{
    /// <summary>Draw what there is.</summary>
    Show,

    /// <summary>The root could not be resolved.</summary>
    AvatarNotInScene,

    /// <summary>Editor not ready — nothing to search.</summary>
    EditorNotReady,

    /// <summary>A dialog in the editor held the read.</summary>
    HeldByUnityWindow,

    /// <summary>The editor stayed busy — transient, retry.</summary>
    EditorBusy,

    /// <summary>The selected path no longer exists.</summary>
    SelectionGone,
}

/// <summary>What a busy read does next: keep waiting, or give up once the budget is spent.</summary>
public enum TransformBusyReadStep { KeepWaiting, GiveUp }

/// <summary>Typed reasons behind the Transform panel's failed reads.</summary>
public static class TransformReadFailures
{
    /// <summary>Reason token for a root that could not be resolved.</summary>
    public const string RootNotFoundReason = "rootNotFound";

    /// <summary>Whether the exception is a NotFound that carries no reason.</summary>
    public static bool IsPathMissing(BridgeException exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        return exception.Code == BridgeErrorCode.NotFound && exception.Reason is null;
    }

    /// <summary>Whether the exception is a NotFound whose reason is the root-not-found token.</summary>
    public static bool IsRootNotFound(BridgeException exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        return exception.Code == BridgeErrorCode.NotFound
            && string.Equals(exception.Reason, RootNotFoundReason, StringComparison.Ordinal);
    }

    /// <summary>The tab's decision table, checked in order:
    /// editor unavailable → not ready;
    /// dialog blocked → held;
    /// root not found → avatar not in scene;
    /// truncated connection loss → busy;
    /// not initialized or shut down → not ready;
    /// timeout → busy;
    /// a path missing on a selection → selection gone;
    /// anything else → show.</summary>
    public static TransformReadVerdict Classify(BridgeException exception, bool editorAvailable, bool onSelection)
    {
        ArgumentNullException.ThrowIfNull(exception);
        // An unavailable editor outranks every error code, since nothing can be read.
        if (!editorAvailable)
        {
            return TransformReadVerdict.EditorNotReady;
        }

        if (exception.Code == BridgeErrorCode.DialogBlocked)
        {
            return TransformReadVerdict.HeldByUnityWindow;
        }

        if (IsRootNotFound(exception))
        {
            return TransformReadVerdict.AvatarNotInScene;
        }

        // A truncated connection loss is taken as a busy editor to retry; any other connection
        // loss falls through to Show.
        if (exception.Code == BridgeErrorCode.ConnectionLost && exception.Reason == "truncated")
        {
            return TransformReadVerdict.EditorBusy;
        }

        // A missing path means the selection is gone only while something is selected; otherwise
        // what there is is drawn.
        return exception.Code is BridgeErrorCode.NotInitialized or BridgeErrorCode.ShutDown
            ? TransformReadVerdict.EditorNotReady
            : exception.Code == BridgeErrorCode.Timeout
                ? TransformReadVerdict.EditorBusy
                : !onSelection || !IsPathMissing(exception)
                    ? TransformReadVerdict.Show
                    : TransformReadVerdict.SelectionGone;
    }

    /// <summary>
    /// A wait equal to the budget already gives up; a zero budget gives up at once.
    /// </summary>
    public static TransformBusyReadStep DecideBusy(TimeSpan busyFor, TimeSpan budget)
        => busyFor >= budget ? TransformBusyReadStep.GiveUp : TransformBusyReadStep.KeepWaiting;

    /// <summary>Every path in a bone listing: the bones, the item bones and their non-empty
    /// item paths. The set is empty when there is no listing.</summary>
    public static IReadOnlySet<string> RigPaths(BridgeBoneList bones)
    {
        HashSet<string> paths = new HashSet<string>(StringComparer.Ordinal);
        if (bones is null)
        {
            return paths;
        }

        foreach (BridgeBone bone in bones.Bones)
        {
            paths.Add(bone.Path);
        }

        foreach (BridgeItemBone itemBone in bones.ItemBones)
        {
            paths.Add(itemBone.Path);
            // Empty item paths are skipped so the set never holds an empty path.
            if (itemBone.ItemPath.Length > 0)
            {
                paths.Add(itemBone.ItemPath);
            }
        }

        return paths;
    }

    /// <summary>Whether a path is gone. All must hold: the path is set; it was listed before;
    /// it is not listed now; it is not listed elsewhere.</summary>
    public static bool IsGone(string path, IReadOnlySet<string> listedBefore, IReadOnlySet<string> listedNow, IReadOnlySet<string> listedElsewhere)
    {
        ArgumentNullException.ThrowIfNull(listedBefore);
        ArgumentNullException.ThrowIfNull(listedNow);
        ArgumentNullException.ThrowIfNull(listedElsewhere);
        // An empty or null path is never gone.
        return path is { Length: > 0 } && listedBefore.Contains(path) && !listedNow.Contains(path) && !listedElsewhere.Contains(path);
    }
}
