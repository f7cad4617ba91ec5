namespace TELNELIN.Core.Upload;

/// <summary>
/// The editor's test-residue refusal: a build refused because Gesture Manager objects that are not
/// TELNELIN's own test rig still sit in the scene. The refusal's text names them one per line.
/// </summary>
public static class TestResidueRefusal
{
    /// <summary>The Gesture Manager object paths named in <paramref name="text"/>, in order, without list markers; none for null text.</summary>
    public static IEnumerable<string> ForeignGestureManagerPaths(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            yield break;
        }

        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim().TrimStart('-', '*', '•').Trim();
            if (line.Length > 0 && !line.EndsWith(':') && line.Contains("GestureManager", StringComparison.OrdinalIgnoreCase))
            {
                yield return line;
            }
        }
    }
}
