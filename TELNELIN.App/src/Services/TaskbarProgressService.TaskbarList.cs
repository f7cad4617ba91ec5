using System.Runtime.InteropServices;

namespace TELNELIN.App.Services;

public sealed partial class TaskbarProgressService
{
    /// <summary>The shell's TaskbarList object (CLSID_TaskbarList), created through COM.</summary>
    [ComImport]
    [Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface(ClassInterfaceType.None)]
    private class TaskbarListComObject
    {
    }
}
