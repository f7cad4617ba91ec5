/*
 * Sends a file or folder to the Windows recycle bin, showing only error dialogs; a path that is
 * neither is ignored.
 */
using System.Runtime.Versioning;
using Microsoft.VisualBasic.FileIO;

namespace TELNELIN.Core.Storage;

/// <summary>The Windows recycle bin, through the shell's own file operation.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsRecycleBin : IRecycleBin
{
    /// <inheritdoc />
    public void MoveToRecycleBin(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            else if (File.Exists(path))
            {
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
        }
        catch (IOException e) when (Setup.SetupIoCause.IsFileInUse(e))
        {
            // Only an in-use failure is wrapped, carrying the path so callers can tell it apart;
            // other exceptions pass through unchanged.
            throw new RecycleBinInUseException(path, e);
        }
    }
}
