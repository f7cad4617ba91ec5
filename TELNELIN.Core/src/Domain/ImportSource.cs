namespace TELNELIN.Core.Domain;

// An archive waits in Downloads through a minutes-long external process; by the time it is read back the tab may have
// restarted, and the parent has no registry to join it back to. A row that said only "extracted" could not be told apart
// from one of this app's own, and whether to delete the archive afterwards is a decision a third party would otherwise
// have to be trusted with.
public enum ImportSource
{
    /// <summary>
    /// Recording the source lets an archive be traced back to how it arrived even after a restart,
    /// including whether this app may delete it.
    /// </summary>
    FolderWatch,
    BrowserDownload,
    Manual
}
