/*
 * Whether an embedded package was kept or stripped, and why.
 */
namespace TELNELIN.Core.Import;

public enum EmbeddedPackageOutcome
{
    Kept,

    StrippedUnresolvedReference,

    StrippedProjectSupplies
}
