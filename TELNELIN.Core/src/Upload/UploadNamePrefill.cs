namespace TELNELIN.Core.Upload;

/// <summary>
/// What a blueprint upload is announced as, and what the server is told the record is
/// called. Until someone enters an upload name, the blueprint uploads under its own name.
/// </summary>
public static class UploadNamePrefill
{
    public static string For(global::TELNELIN.Core.Domain.AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The upload name is used only for a project with a blueprint id and a non-empty upload
        // name. Every other project announces project.Name.
        return project is { BlueprintId.Length: > 0, UploadName: { Length: > 0 } named }
            ? named
            : project.Name;
    }

    /// <summary>
    /// What to send for a typed name. For a blueprint without an upload name, typed exactly
    /// as the prefill, it sends nothing. The announcement still gets the typed text — see
    /// <see cref="Send"/>.
    /// </summary>
    public static string? ToSend(global::TELNELIN.Core.Domain.AvatarProject project, string typed)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(typed);
        var trimmed = typed.Trim();
        // Both sides are trimmed, so surrounding whitespace does not matter. If the blueprint's
        // name is accepted as is, upload name stays null and the server is sent no name.
        return project is { BlueprintId.Length: > 0, UploadName: null }
               && trimmed == For(project).Trim()
            ? null
            : trimmed;
    }

    /// <summary>
    /// The whole decision as a value: what the server is told the record is named and what
    /// the local record is called.
    /// </summary>
    /// <param name="project">The project being published.</param>
    /// <param name="typed">The box as the operator left it.</param>
    public static UploadNames Send(global::TELNELIN.Core.Domain.AvatarProject project, string typed)
    {
        ArgumentNullException.ThrowIfNull(typed);
        // The local record always takes the trimmed typed text, even when Name is null.
        return new UploadNames(ToSend(project, typed), typed.Trim());
    }
}

/// <summary>
/// The two strings one publish commits to: <see cref="Name"/> is what the server is told
/// the record is called (null sends none) and <see cref="NewRecordName"/> is the trimmed
/// typed name.
/// </summary>
public readonly record struct UploadNames(string? Name, string NewRecordName);
