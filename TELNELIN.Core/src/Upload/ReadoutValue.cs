namespace TELNELIN.Core.Upload;

/// <summary>
/// One typed substitution inside a <see cref="ReadoutSentence"/>. Adapters fold each into the
/// translated template at their own plural rule (Unity's <c>_OneFormat</c> split, Unreal's gettext plural
/// forms) — so a count crosses as a number, never as a pre-pluralized English fragment, and a locale that
/// inflects around a name keeps that freedom.
/// </summary>
public abstract record ReadoutArg;

/// <summary>A bare count (triangles, pins, slots) substituted for its template placeholder as its invariant decimal text.</summary>
public sealed record ReadoutCount(long Value) : ReadoutArg;

/// <summary>A raw name substituted verbatim — clamped node names, removed-feature names, resource names.</summary>
public sealed record ReadoutText(string Value) : ReadoutArg;
