namespace TELNELIN.Core.Domain;

/// <summary>
/// A visibility/rename/move rule the user authored for one menu entry.
/// </summary>
public sealed class MenuOverride {
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Slash-joined entry path. Never null.
    /// </summary>
    public string Path { get => path; set => path = value ?? string.Empty; }

    public bool Hide { get; set; }

    /// <summary>
    /// Null means the entry stays in place.
    /// </summary>
    public string MoveTo { get; set; }

    public string IconSourcePath { get; set; }

    /// <summary>
    /// Assigning null resets to an empty list, so readers never see null.
    /// </summary>
    public List<string> OutfitSwitchParts { get => outfitSwitchParts; set => outfitSwitchParts = value ?? new List<string>(); }

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    private string path = string.Empty;
    private List<string> outfitSwitchParts = new List<string>();
}
