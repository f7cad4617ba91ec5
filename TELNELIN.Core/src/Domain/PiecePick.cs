namespace TELNELIN.Core.Domain;

/// <summary>
/// An outfit's piece selection: a base template and the piece templates to wear with it.
/// </summary>
public sealed class PiecePick
{
    /// <summary>
    /// The piece templates.
    /// </summary>
    public IList<string> Pieces { get; set; } = new List<string>();

    /// <summary>
    /// The base template, if any.
    /// </summary>
    public string? Base { get; set; }
}
