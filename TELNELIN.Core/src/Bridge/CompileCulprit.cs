namespace TELNELIN.Core.Bridge;

/// <summary>
/// The most plausible upstream asset / mod that is poisoning a reverse-build compile.
/// Unreal's own error lines almost always name the *victim* (a base-game script whose
/// <c>/Game -&gt; /Base_Mod</c> import now fails), so the trouble-maker is never the path in
/// the error text — it has to be recovered from the mount collision index and from the
/// project's own <c>Installed/</c> staging folders.
/// </summary>
/// <param name="Kind">
/// <c>base_game</c> when the poisoner is the untouched SOMA content (usually a modder-asset
/// front mod and/or a hand restored with the MCMB Editor), <c>asset</c> when it is a specific
/// imported / MCMB asset, <c>mod</c> when it is an unrecognised <c>Installed/</c> package, and
/// <c>none</c> when nothing in the tree carries inward imports into the bundle.
/// </param>
/// <param name="AssetId">Catalog id, when <paramref name="Kind"/> is <c>asset</c>.</param>
/// <param name="Folder">Project-relative <c>Installed/</c> folder, when known.</param>
/// <param name="Roots">Bundle-rooted folders of the culprit (<c>/&lt;Project&gt;/Content</c> stripped).</param>
/// <param name="Entries">Concrete asset files inside those folders, capped for the chip tooltip.</param>
/// <param name="Removable">True when it can be taken off without touching any other mod.</param>
public sealed record CompileCulprit(
    string Kind,
    Guid? AssetId,
    string? AssetName,
    string? Folder,
    IReadOnlyList<string> Roots,
    IReadOnlyList<string> Entries,
    bool Removable)
{
    /// <summary>
    /// Context-menu action: take the folder out of the project so it redirects from the game content.
    /// </summary>
    public bool TakeOff { get; init; }

    /// <summary>
    /// Set only through an initializer; the constructor never sets it, and Nothing leaves it false.
    /// </summary>
    public bool IsBase { get; init; }

    /// <summary>The honest empty answer: nothing imports out of the bundle.</summary>
    public static CompileCulprit Nothing { get; } = new(
        "none", null, null, null, [], [], false);
}
