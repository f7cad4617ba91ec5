using System.IO;

namespace TELNELIN.Core.Storage;

/// <summary>
///  Reserves a file name at a human-named path without ever overwriting an existing file.
/// </summary>
public static class UniqueFile
{
    /// <summary>
    /// Bounds the search at "stem (10000)"; past it the collision exception reaches the caller.
    /// </summary>
    private const int MaxAttempts = 10_000;

    /// <summary>
    ///  Opens a brand-new file at <c>stem + extension</c> in the directory — falling
    ///  back to <c>stem (2)</c>, <c>stem (3)</c>, ... until the name is unused —
    ///  atomically: existence is decided by <see cref="FileMode.CreateNew"/> in the
    ///  same syscall that creates the file, so there is no window in which another
    ///  process (or a concurrent import in this one) can take the name we chose.
    ///  The caller owns the returned stream and the final <paramref name="path"/>.
    /// </summary>
    public static FileStream CreateNew(string directory, string stem, string extension, out string path)
    {
        // Extension may be empty but not null; directory and stem must be non-empty.
        ArgumentException.ThrowIfNullOrEmpty(directory);
        ArgumentException.ThrowIfNullOrEmpty(stem);
        ArgumentNullException.ThrowIfNull(extension);

        int n = 1;
        while (true)
        {
            // The first candidate carries no number: "a.png", then "a (2).png", "a (3).png".
            path = Path.Combine(directory, n == 1 ? stem + extension : $"{stem} ({n}){extension}");
            try
            {
                // FileShare.None keeps other openers out until the caller disposes the stream.
                return new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (n < MaxAttempts && File.Exists(path))
            {
                // Name taken (File.Exists narrows IOException to collision-vs-other-failure):
                // try the next numbered candidate; past MaxAttempts the exception propagates.
                n++;
            }
        }
    }
}
