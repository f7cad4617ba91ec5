using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored textures of the texture library.</summary>
public interface ILibraryTextureRepository
{
    /// <summary>Every stored texture.</summary>
    IReadOnlyList<LibraryTexture> GetAll();

    /// <summary>The texture with this id, or null when none is stored.</summary>
    LibraryTexture? Find(Guid id);

    /// <summary>The texture whose bytes hash to this SHA-256, or null when none is stored.</summary>
    LibraryTexture? FindBySha(string sha256);

    /// <summary>Inserts the texture or replaces the stored one with the same id.</summary>
    void Upsert(LibraryTexture texture);

    /// <summary>Removes the texture; false when none was stored.</summary>
    bool Delete(Guid id);
}
