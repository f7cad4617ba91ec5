using System.Formats.Tar;
using System.IO.Compression;
using TELNELIN.Core.Import;
using LiteDB;

namespace TELNELIN.Core.Wardrobe;

/// <summary>One package's import receipt.</summary>
/// <param name="PackagePath">The package's path as recorded.</param>
/// <param name="AssetId">The GUID, when known.</param>
/// <param name="Created">Project-relative paths this import created.</param>
/// <param name="Entries">The package's entries.</param>
/// <param name="EntriesUnknown">True when <paramref name="Entries"/> could not be read.</param>
public sealed record ImportLedgerRecord(
    string PackagePath,
    Guid? AssetId,
    IReadOnlyList<string> Created,
    IReadOnlyList<string> Entries,
    bool EntriesUnknown = false);
