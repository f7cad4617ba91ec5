/*
 * Wraps the Win32 common open and save dialogs and the shell folder browser behind static methods,
 * each owned by the app's main window when there is one. Open and SaveFile give the dialog a
 * 32K-character unmanaged buffer, copy it into a char array after the call and free it in a
 * finally block. Filter builds the double-NUL-terminated filter string, and ReadString cuts
 * NUL-terminated strings out of the copied buffer. PickFolder gets an item ID list from the
 * browser, turns it into a path, then frees the list with the COM task allocator.
 */
using System.Runtime.InteropServices;

namespace TELNELIN.App.Views;

/// <summary>
/// The system open, save and folder dialogs, shown modally over the main window. Each returns
/// null (or no paths) when the user cancels. An extension list limits what the open dialog
/// offers, like ".exe" or ".png".
/// </summary>
internal static class Win32FileDialogs
{
    /// <summary>
    /// Size in characters of every path buffer; with multi-select, the folder and all picked names
    /// must fit in this one buffer.
    /// </summary>
    private const int MaxPathChars = 32 * 1024;
    private const int OfnOverwritePrompt = 0x00000002;
    private const int OfnNoChangeDir = 0x00000008;
    private const int OfnAllowMultiSelect = 0x00000200;
    private const int OfnPathMustExist = 0x00000800;
    private const int OfnFileMustExist = 0x00001000;
    private const int OfnExplorer = 0x00080000;
    private const uint BifReturnOnlyFsDirs = 0x00000001;
    private const uint BifNewDialogStyle = 0x00000040;

    /// <summary>One existing file of the given types, or null.</summary>
    public static string? PickFile(params string[] extensions) => PickFile((IEnumerable<string>)extensions);

    /// <summary>One existing file of the given types, or null.</summary>
    public static string? PickFile(IEnumerable<string> extensions) =>
        Open(extensions, multiple: false) is [var path] ? path : null;

    /// <summary>Any number of existing files of the given types; empty when cancelled.</summary>
    public static IReadOnlyList<string> PickFiles(IEnumerable<string> extensions) => Open(extensions, multiple: true);

    /// <summary>A file to write, named <paramref name="suggestedName"/> with <paramref name="extension"/> by default, or null.</summary>
    public static string? SaveFile(string suggestedName, string extension)
    {
        var initial = (suggestedName + extension).ToCharArray();
        var native = Marshal.AllocHGlobal(MaxPathChars * sizeof(char));
        try
        {
            // Copies the suggested name, cut short to leave room for the NUL; for example "avatar"
            // + ".png" copies 10 characters, and the NUL goes at byte offset 20.
            Marshal.Copy(initial, 0, native, Math.Min(initial.Length, MaxPathChars - 1));
            Marshal.WriteInt16(native, Math.Min(initial.Length, MaxPathChars - 1) * sizeof(char), 0);
            var ofn = NewOpenFileName(Filter([extension]), native);
            // The dialog takes the default extension without its dot, so ".png" becomes "png",
            // which it appends when the typed name has none.
            ofn.lpstrDefExt = extension.TrimStart('.');
            // NoChangeDir keeps the process's current directory unchanged after the dialog closes;
            // OverwritePrompt asks before an existing file is replaced.
            ofn.Flags = OfnExplorer | OfnOverwritePrompt | OfnPathMustExist | OfnNoChangeDir;
            return GetSaveFileNameW(ref ofn) ? ReadString(Read(native), 0) : null;
        }
        finally
        {
            Marshal.FreeHGlobal(native);
        }
    }

    /// <summary>An existing folder, or null.</summary>
    public static string? PickFolder()
    {
        var info = new BrowseInfo
        {
            hwndOwner = OwnerWindow(),
            ulFlags = BifReturnOnlyFsDirs | BifNewDialogStyle,
        };
        var pidl = SHBrowseForFolderW(ref info);
        // A zero ID list means the user closed the browser without choosing.
        if (pidl == IntPtr.Zero)
        {
            return null;
        }

        try
        {
            var path = new char[MaxPathChars];
            return SHGetPathFromIDListEx(pidl, path, path.Length, 0) ? ReadString(path, 0) : null;
        }
        finally
        {
            // The ID list came from the shell, so it is freed with the COM allocator even when
            // path conversion fails.
            Marshal.FreeCoTaskMem(pidl);
        }
    }

    private static IReadOnlyList<string> Open(IEnumerable<string> extensions, bool multiple)
    {
        var native = Marshal.AllocHGlobal(MaxPathChars * sizeof(char));
        char[] buffer;
        try
        {
            // A NUL in the first character makes the dialog open with an empty file name.
            Marshal.WriteInt16(native, 0);
            var ofn = NewOpenFileName(Filter(extensions), native);
            ofn.Flags = OfnExplorer | OfnFileMustExist | OfnPathMustExist | OfnNoChangeDir
                | (multiple ? OfnAllowMultiSelect : 0);
            if (!GetOpenFileNameW(ref ofn))
            {
                // Cancel yields an empty list, which PickFile turns into null.
                return [];
            }

            // The buffer is copied out here because the parse below runs after the finally block
            // has freed the native memory.
            buffer = Read(native);
        }
        finally
        {
            Marshal.FreeHGlobal(native);
        }

        // With several files picked the buffer holds the folder, then each name, each ending in a
        // NUL, and a second NUL at the end; with one file it holds the full path.
        var first = ReadString(buffer, 0);
        var names = new List<string>();
        // Example: "C:\a\0x.png\0y.png\0\0" gives first "C:\a"; names start at 5 and 11, and the
        // loop stops at index 17, which holds the closing NUL.
        for (var at = first.Length + 1; at < buffer.Length && buffer[at] != '\0';)
        {
            var name = ReadString(buffer, at);
            names.Add(Path.Combine(first, name));
            at += name.Length + 1;
        }

        // With one file, the character after the path is NUL, so no names are found and the full
        // path is returned as is.
        return names.Count == 0 ? [first] : names;
    }

    private static OpenFileName NewOpenFileName(string filter, IntPtr buffer) => new()
    {
        lStructSize = Marshal.SizeOf<OpenFileName>(),
        hwndOwner = OwnerWindow(),
        lpstrFilter = filter,
        lpstrFile = buffer,
        nMaxFile = MaxPathChars,
    };

    private static char[] Read(IntPtr native)
    {
        var buffer = new char[MaxPathChars];
        Marshal.Copy(native, buffer, 0, buffer.Length);
        return buffer;
    }

    // "Files (*.png;*.jpg)\0*.png;*.jpg\0\0"; no extension offers every file.
    private static string Filter(IEnumerable<string> extensions)
    {
        // "png" and ".png" both become "*.png", so callers can pass extensions with or without the
        // dot.
        var patterns = string.Join(";", extensions.Select(e => "*" + (e.StartsWith('.') ? e : "." + e)));
        if (patterns.Length == 0)
        {
            patterns = "*.*";
        }

        // The filter is a label and pattern pair, each ending in a NUL, plus one more NUL that
        // ends the list.
        return $"Files ({patterns})\0{patterns}\0\0";
    }

    private static string ReadString(char[] buffer, int start)
    {
        var end = Array.IndexOf(buffer, '\0', start);
        // With no NUL after start, the string runs to the end of the buffer.
        return new string(buffer, start, (end < 0 ? buffer.Length : end) - start);
    }

    /// <summary>
    /// With no main window, the handle is zero and the dialog has no owner.
    /// </summary>
    private static IntPtr OwnerWindow() =>
        App.MainWindow is { } window ? WinRT.Interop.WindowNative.GetWindowHandle(window) : IntPtr.Zero;

    /// <summary>
    /// Fields follow the order of the native OPENFILENAMEW layout; NewOpenFileName sets lStructSize
    /// from the marshalled size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int lStructSize;
        public IntPtr hwndOwner;
        public IntPtr hInstance;
        public string lpstrFilter;
        public IntPtr lpstrCustomFilter;
        public int nMaxCustFilter;
        public int nFilterIndex;
        public IntPtr lpstrFile;
        public int nMaxFile;
        public IntPtr lpstrFileTitle;
        public int nMaxFileTitle;
        public string? lpstrInitialDir;
        public string? lpstrTitle;
        public int Flags;
        public short nFileOffset;
        public short nFileExtension;
        public string? lpstrDefExt;
        public IntPtr lCustData;
        public IntPtr lpfnHook;
        public IntPtr lpTemplateName;
        public IntPtr pvReserved;
        public int dwReserved;
        public int FlagsEx;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct BrowseInfo
    {
        public IntPtr hwndOwner;
        public IntPtr pidlRoot;
        public IntPtr pszDisplayName;
        public string? lpszTitle;
        public uint ulFlags;
        public IntPtr lpfn;
        public IntPtr lParam;
        public int iImage;
    }

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetOpenFileNameW(ref OpenFileName ofn);

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetSaveFileNameW(ref OpenFileName ofn);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHBrowseForFolderW(ref BrowseInfo info);

    /// <summary>
    /// The path buffer is passed with its full length, and 0 asks for the default path form.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SHGetPathFromIDListEx(IntPtr pidl, [Out] char[] path, int length, int options);
}
