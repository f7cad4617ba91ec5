namespace TELNELIN.Core.Setup;

/// <summary>
/// The one way this codebase removes a file it created and may have lost before finishing: an attempt whose
/// failure is swallowed, because a file held open or denied is not worth failing a step over.
/// </summary>
internal static class TransientFiles
{
    /// <summary>What the setup steps' in-flight files end in.</summary>
    internal static readonly string[] StagingSuffixes = [".tmp", ".part"];

    /// <summary>
    /// Only IOException and UnauthorizedAccessException are swallowed; any other exception still
    /// reaches the caller.
    /// </summary>
    internal static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
