namespace TELNELIN.Core.News;

/// <summary>One styled span inside a block's prose; <see cref="Link"/> is https, set after validation.</summary>
public sealed record NewsRun(string Text, bool Bold = false, bool Italic = false, Uri? Link = null);
