namespace TELNELIN.App.ViewModels;

/// <summary>
/// The busy cover's stage line: what the avatar is doing right now, "Downloading" then "Applying",
/// instead of a plain "Busy…" for a download that can take minutes.
/// </summary>
public sealed class BusyStage
{
    /// <summary>Mirrors the window's busy flag; a fresh cover starts on a line of no stage.</summary>
    public bool Busy { get; private set; }

    /// <summary>The current stage's text.</summary>
    public string Text { get; private set; } = string.Empty;

    /// <summary>
    /// Moves to the next stage. The caller resolves the stage's localised text before handing it
    /// over; outside a busy period the line stays empty.
    /// </summary>
    /// <returns>Whether the displayed text changed, for raising its change notification once.</returns>
    public bool Report(string stage)
    {
        // A stage reported while not busy is discarded, so a late report after work ends cannot
        // show a stale line; a null stage is treated as empty.
        var next = Busy ? (stage?.Trim() ?? string.Empty) : string.Empty;
        // Returning false on no change lets the caller skip a redundant notification, e.g. the
        // same stage reported twice.
        if (next == Text) return false;
        Text = next;
        return true;
    }

    /// <summary>Drops the stage together with the flag, so a reopen starts on a clean line.</summary>
    public void SetBusy(bool busy)
    {
        // Text is cleared on both entering and leaving busy, and no notice is raised here, so the
        // caller must announce the change.
        Busy = busy;
        Text = string.Empty;
    }
}
