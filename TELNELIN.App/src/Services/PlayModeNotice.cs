using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;

namespace TELNELIN.App.Services;

/// <summary>
/// The play mode revert offer as the Test menu's caption draws it: whether it is open, its words, and
/// whether a stop is under way.
/// </summary>
internal sealed class PlayModeNotice(ILocalizedStrings strings)
{
    /// <summary>
    /// This holds the read counter taken when a stop left, and it is null when no stop has left.
    /// </summary>
    private long? _leftAtReads;

    public bool Open { get; private set; }

    public string Text { get; private set; } = string.Empty;

    public bool Stopping { get; private set; }

    /// <summary>The offer is about the editor window rather than a held play mode; the words follow it.</summary>
    public bool ForWindow { get; private set; }

    /// <param name="userPlayModeReads">The bridge's play mode read counter: the words reset once it has grown past the count taken when the stop left.</param>
    public void Follow(bool held, bool inTestSession, bool tryItStarting, long userPlayModeReads, bool forWindow = false)
    {
        // A test in progress and the Test button's own start offer no revert.
        var offered = held && !inTestSession && !tryItStarting;
        // While the offer is held and unchanged, the earlier words stay, so a stopping or failure
        // caption is not overwritten.
        if (held)
        {
            // The same offer stays: its words are kept until a read after the stop arrives or the surface changes.
            if (!offered || Open)
            {
                var readAfterStop = _leftAtReads is { } leftAt && userPlayModeReads > leftAt;
                // A change of surface, or a read after a stop that left, falls through and resets
                // to the plain words.
                if (!readAfterStop && forWindow == ForWindow)
                {
                    ForWindow = forWindow;
                    Open = offered;
                    return;
                }
            }
        }
        // Everything below is a full reset: the stop is over, no read mark is kept, and the
        // surface's plain words are shown.
        Stopping = false;
        _leftAtReads = null;
        Text = strings[forWindow ? "Studio_UnityWindowHeldMessage" : "Studio_PlayModeHeldMessage"];
        ForWindow = forWindow;
        Open = offered;
    }

    /// <summary>The plain words of the current surface, the fallback whenever a stop does not leave.</summary>
    private string PlainWords => strings[ForWindow ? "Studio_UnityWindowHeldMessage" : "Studio_PlayModeHeldMessage"];

    /// <summary>
    /// Leave play mode, with the caption keeping its words and a working button if the stop does not leave.
    /// </summary>
    /// <remarks>
    /// Returns false only when a stop is already under way, so the caller knows whether this click settled
    /// the outcome.
    /// </remarks>
    public async Task<bool> StopAsync(Func<Task<bool>> leave, Func<long> readsNow, Action changed)
    {
        ArgumentNullException.ThrowIfNull(leave);
        ArgumentNullException.ThrowIfNull(readsNow);
        ArgumentNullException.ThrowIfNull(changed);
        // A second click during a stop is ignored and returns false.
        if (Stopping) return false;
        Stopping = true;
        _leftAtReads = null;
        Text = strings["Studio_PlayModeStopping"];
        changed();
        var left = false;
        try
        {
            if (await leave())
            {
                left = true;
                // Recording the counter lets Follow reset the caption only once the bridge reports
                // a play-mode read after leaving.
                _leftAtReads = readsNow();
            }
            else Text = PlainWords;
        }
        catch (Exception exception) when (exception is AvatarTestException or BridgeException)
        {
            // A failed stop says so, except on window offers, which go back to their plain words.
            Text = ForWindow ? PlainWords : strings["Studio_PlayModeStopFailed"];
        }
        finally
        {
            // Stopping stays true after a stop that left, until Follow resets it.
            if (!left)
            {
                Stopping = false;
                // A stop that did not leave never keeps the stopping words.
                if (Text == strings["Studio_PlayModeStopping"]) Text = PlainWords;
            }
            changed();
        }
        return true;
    }
}
