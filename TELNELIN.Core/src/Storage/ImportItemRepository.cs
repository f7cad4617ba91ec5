using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored import items, in the <c>import_items</c> collection.</summary>
public sealed class ImportItemRepository(TelnelinDatabase database)
    : StoredCollection<ImportItem>(database, "import_items"), IImportItemRepository
{
    /// <inheritdoc />
    public IReadOnlyList<ImportItem> GetPending() =>
        [.. GetAll().Where(i => i.AssetId is null).OrderByDescending(i => i.CreatedAt)];
}
