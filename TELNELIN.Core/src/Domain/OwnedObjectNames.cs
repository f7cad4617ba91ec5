using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// Anchor and socket NAMES share one child-name namespace on the avatar root — so the conflict tests, the dedup, and the scene fold-in all need
/// the same two answers: which scene children belong to the app, and which names are taken. They live here once, not per editor.
/// </summary>
public static class OwnedObjectNames
{
    /// <summary>Whether a scene path names an object the app owns — anchor markers and sockets.</summary>
    public static bool IsOwnedPath(string path) =>
        BridgeAnchorNames.IsAnchorPath(path) || BridgeSocketNames.IsSocketPath(path);

    /// <summary>
    /// Every model object name taken on the avatar root, optionally treating <paramref name="except"/> as absent —
    /// so a rename doesn't collide with the object's own current spelling.
    /// </summary>
    public static HashSet<string> Taken(AvatarProject project, object? except = null)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Ordinal comparison means "Tail" and "tail" are distinct names.
        HashSet<string> taken = new(StringComparer.Ordinal);
        foreach (Anchor anchor in project.Anchors)
            if (!ReferenceEquals(anchor, except))
                taken.Add(anchor.Name);
        foreach (Socket socket in project.Sockets)
            if (!ReferenceEquals(socket, except))
                taken.Add(socket.Name);
        return taken;
    }

    /// <summary>
    /// <paramref name="name"/> when untaken, else the first " 2", " 3", … variant free. ADDS the resolved name to
    /// <paramref name="taken"/>.
    /// </summary>
    public static string Unique(string name, HashSet<string> taken)
    {
        ArgumentNullException.ThrowIfNull(taken);

        // Add doubles as the membership test, so the plain name is reserved only when free.
        if (taken.Add(name))
            return name;
        int i = 2;
        // With "Ear" and "Ear 2" taken this reserves and returns "Ear 3"; the loop ends because
        // each failed Add leaves the set unchanged and names are finite.
        for (; !taken.Add($"{name} {i}"); i++)
        { }
        return $"{name} {i}";
    }

    /// <summary>
    /// The first unused " 1"/" 2"/… suffix — for names the domain auto-derives, where the count itself isn't the point ("Cylinder 1" is as good as
    /// "Cylinder 3"). ADDS the resolved name to <paramref name="taken"/>.
    /// </summary>
    public static string Numbered(string baseName, HashSet<string> taken)
    {
        ArgumentNullException.ThrowIfNull(taken);

        int i = 1;
        // Numbering starts at 1 and never returns the bare base name, even when it is free.
        for (; !taken.Add($"{baseName} {i}"); i++)
        { }
        return $"{baseName} {i}";
    }
}
