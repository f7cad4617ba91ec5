namespace TELNELIN.Core.Domain;

// Value spellings carry the `.telnelin`/JSON settings wire contract.
public enum BuiltInPartOverrideKind
{
    /// <summary>
    /// Removed drops the part altogether; the two Rest values only set its resting visibility.
    /// </summary>
    Removed,
    RestHidden,
    RestShown
}
