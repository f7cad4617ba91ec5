namespace TELNELIN.Core.Setup;

internal sealed partial class EditorInstallWatch
{
    /// <summary>
    /// Reads one line of the Hub's install output. A status line moves the phase forward and the
    /// download percent up, never back, and the shared record across runs keeps both; a status
    /// text is announced once. Anything that moved is reported.
    /// </summary>
    public void OnHubLine(string line)
    {
        var (phase, percent, status) = ReadHubLine(line);
        if (status is null)
            return;

        bool moved;
        lock (_gate)
        {
            moved = _install.Statuses.Add(status);
            if (phase is { } next && Advance(next))
            {
                _install.Phase = next;
                moved = true;
            }
            if (percent is { } value && value > (_downloadPercent ?? -1))
            {
                _downloadPercent = value;
                _install.DownloadPercent = value;
                moved = true;
            }
        }

        Publish(moved);
    }
}
