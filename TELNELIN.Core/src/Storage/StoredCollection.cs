using LiteDB;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>
/// One LiteDB collection of <see cref="TelnelinDatabase"/>, keyed by the records' <c>Id</c>. The
/// repositories are thin names over it. A record that carries a format stamp is stamped with its
/// current format on every save.
/// </summary>
public abstract class StoredCollection<T> where T : class
{
    private readonly ILiteCollection<T> _collection;

    protected StoredCollection(TelnelinDatabase database, string name)
    {
        ArgumentNullException.ThrowIfNull(database);
        _collection = database.Inner.GetCollection<T>(name, BsonAutoId.Guid);
    }

    /// <summary>The LiteDB collection itself, for the queries one repository needs.</summary>
    protected ILiteCollection<T> Collection => _collection;

    /// <summary>Every stored record.</summary>
    public IReadOnlyList<T> GetAll() => _collection.FindAll().ToList();

    /// <summary>The record with this id, or null when none is stored.</summary>
    public T? Find(Guid id) => _collection.FindById(id);

    /// <summary>Inserts the record or replaces the stored one with the same id.</summary>
    public void Upsert(T record)
    {
        ArgumentNullException.ThrowIfNull(record);
        if (record is IFormatStamped stamped)
        {
            stamped.Format = stamped.CurrentFormat;
        }

        _collection.Upsert(record);
    }

    /// <summary>Removes the record; false when none was stored.</summary>
    public bool Delete(Guid id) => _collection.Delete(id);
}
