using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored import items: the intake queue's rows.</summary>
public interface IImportItemRepository
{
    /// <summary>Every stored item.</summary>
    IReadOnlyList<ImportItem> GetAll();

    /// <summary>The items not yet made into a library asset, newest first.</summary>
    IReadOnlyList<ImportItem> GetPending();

    /// <summary>The item with this id, or null when none is stored.</summary>
    ImportItem? Find(Guid id);

    /// <summary>Inserts the item or replaces the stored one with the same id.</summary>
    void Upsert(ImportItem item);

    /// <summary>Removes the item; false when none was stored.</summary>
    bool Delete(Guid id);
}
