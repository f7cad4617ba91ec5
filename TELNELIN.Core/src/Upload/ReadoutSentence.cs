namespace TELNELIN.Core.Upload;

/// <summary>
/// A readout line awaiting its locale: a translation key plus its arguments in their own shape — counts
/// stay numbers, names stay raw — so each adapter formats them through its own plural rules
/// (Unity's <c>_OneFormat</c> keys under the smallest-count rule, Unreal's gettext plurals) instead of
/// honoring pre-composed English fragments. Wire contract: docs/bridge/README.md
/// §"Readout values".
/// </summary>
public sealed record ReadoutSentence(string Key, IReadOnlyList<ReadoutArg> Args)
{
    public ReadoutSentence(string key, params ReadoutArg[] args) : this(key, (IReadOnlyList<ReadoutArg>)args) { }

    /// <summary>
    /// Compares args element by element, because the record's default equality would compare the
    /// list by reference.
    /// </summary>
    public bool Equals(ReadoutSentence? other) =>
        other is not null && Key == other.Key && Args.SequenceEqual(other.Args);

    /// <summary>
    /// Hashes only the key, which stays consistent with Equals since equal sentences always share a
    /// key.
    /// </summary>
    public override int GetHashCode() => Key.GetHashCode(StringComparison.Ordinal);
}
