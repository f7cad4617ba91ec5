using System.Collections.Concurrent;
using System.Threading;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>Write lock shared by every writer of the importer's working copy.</summary>
public sealed class ImportRowGate
{
    /// <summary>
    /// A System.Threading.Lock, so holders take it with EnterScope or a lock statement and never
    /// across an await.
    /// </summary>
    public Lock Lock { get; } = new();
}
